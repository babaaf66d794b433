/*
 * Gives named integers for text encodings, so callers write EncodingConstant.utf8 instead of a
 * bare number; (int)EncodingConstant.utf8 yields 65001. Values are sparse, so test an arbitrary
 * number with Enum.IsDefined rather than a range check. ToString on a defined value returns the
 * member name, and on an undefined one returns its digits.
 */
namespace GarraRex.Core.LumiSupply
{
    /// <summary>
    /// Windows code page numbers, each member named after its encoding name with punctuation
    /// removed so it forms a valid identifier. The values can be passed to
    /// Encoding.GetEncoding(int).
    /// </summary>
    public enum EncodingConstant
    {


            /// <summary>
            /// Members use no single casing style (IBM037, ibm737, cp866, Windows1252), so
            /// Enum.Parse by name must match each spelling exactly or pass ignoreCase; the eucjp
            /// note shows where ignoring case goes wrong.
            /// </summary>
            IBM037 = 37,


            IBM437 = 437,


            IBM500 = 500,


            ASMO708 = 708,


            DOS720 = 720,


            ibm737 = 737,


            ibm775 = 775,


            ibm850 = 850,


            ibm852 = 852,


            IBM855 = 855,


            ibm857 = 857,


            IBM00858 = 858,


            IBM860 = 860,


            ibm861 = 861,


            DOS862 = 862,


            IBM863 = 863,


            IBM864 = 864,


            IBM865 = 865,


            cp866 = 866,


            ibm869 = 869,


            IBM870 = 870,


            windows874 = 874,


            cp875 = 875,


            shiftjis = 932,


            gb2312 = 936,


            ksc56011987 = 949,


            big5 = 950,


            IBM1026 = 1026,


            IBM01047 = 1047,


            IBM01140 = 1140,


            IBM01141 = 1141,


            IBM01142 = 1142,


            IBM01143 = 1143,


            IBM01144 = 1144,


            IBM01145 = 1145,


            IBM01146 = 1146,


            IBM01147 = 1147,


            IBM01148 = 1148,


            IBM01149 = 1149,


            utf16 = 1200,


            unicodeFFFE = 1201,


            windows1250 = 1250,


            windows1251 = 1251,



            /// <summary>
            /// Windows1252 is the only windows member with a capital W, so a case-sensitive lookup
            /// of "windows1252" fails.
            /// </summary>
            Windows1252 = 1252,


            windows1253 = 1253,


            windows1254 = 1254,


            windows1255 = 1255,


            windows1256 = 1256,


            windows1257 = 1257,


            windows1258 = 1258,


            Johab = 1361,


            macintosh = 10000,


            xmacjapanese = 10001,


            xmacchinesetrad = 10002,


            xmackorean = 10003,


            xmacarabic = 10004,


            xmachebrew = 10005,


            xmacgreek = 10006,


            xmaccyrillic = 10007,


            xmacchinesesimp = 10008,


            xmacromanian = 10010,


            xmacukrainian = 10017,


            xmacthai = 10021,


            xmacce = 10029,


            xmacicelandic = 10079,


            xmacturkish = 10081,


            xmaccroatian = 10082,


            /// <summary>
            /// The BE suffix names the partner one value above, 12000 and 12001.
            /// </summary>
            utf32 = 12000,


            utf32BE = 12001,


            xChineseCNS = 20000,


            xcp20001 = 20001,


            xChineseEten = 20002,


            xcp20003 = 20003,


            xcp20004 = 20004,


            xcp20005 = 20005,


            xIA5 = 20105,


            xIA5German = 20106,


            xIA5Swedish = 20107,


            xIA5Norwegian = 20108,


            usascii = 20127,


            xcp20261 = 20261,


            xcp20269 = 20269,


            /// <summary>
            /// From here the digits in a name no longer equal its value: IBM273 is 20273, not 273,
            /// so a value cannot be rebuilt from the number in a member name.
            /// </summary>
            IBM273 = 20273,


            IBM277 = 20277,


            IBM278 = 20278,


            IBM280 = 20280,


            IBM284 = 20284,


            IBM285 = 20285,


            IBM290 = 20290,


            IBM297 = 20297,


            IBM420 = 20420,


            IBM423 = 20423,


            IBM424 = 20424,


            xEBCDICKoreanExtended = 20833,


            IBMThai = 20838,


            koi8r = 20866,


            IBM871 = 20871,


            IBM880 = 20880,


            IBM905 = 20905,


            IBM00924 = 20924,


            EUCJP = 20932,


            xcp20936 = 20936,


            xcp20949 = 20949,


            cp1025 = 21025,


            koi8u = 21866,


            /// <summary>
            /// The ISO members follow value = 28590 + part number, e.g. iso88595 = 28595 and
            /// iso885913 = 28603; iso88598i at 38598 falls outside this rule.
            /// </summary>
            iso88591 = 28591,


            iso88592 = 28592,


            iso88593 = 28593,


            iso88594 = 28594,


            iso88595 = 28595,


            iso88596 = 28596,



            iso88597 = 28597,


            iso88598 = 28598,


            iso88599 = 28599,


            iso885913 = 28603,


            iso885915 = 28605,


            xEuropa = 29001,


            iso88598i = 38598,


            /// <summary>
            /// csISO2022JP and iso2022jp are distinct members, 50221 and 50222, so each value maps
            /// back to its own name.
            /// </summary>
            csISO2022JP = 50221,


            iso2022jp = 50222,


            iso2022kr = 50225,


            xcp50227 = 50227,


            /// <summary>
            /// Both eucjp (51932) and EUCJP (20932) exist; the names differ only by case
            /// and the values differ, so a case-insensitive name lookup cannot tell them apart.
            /// </summary>
            eucjp = 51932,


            EUCCN = 51936,


            euckr = 51949,


            hzgb2312 = 52936,


            GB18030 = 54936,


            /// <summary>
            /// The xiscii members are ten consecutive values, 57002 through 57011, the only run
            /// here with no gaps.
            /// </summary>
            xisciide = 57002,


            xisciibe = 57003,


            xisciita = 57004,


            xisciite = 57005,


            xisciias = 57006,


            xisciior = 57007,


            xisciika = 57008,


            xisciima = 57009,


            xisciigu = 57010,


            xisciipa = 57011,


            utf7 = 65000,


            /// <summary>
            /// utf8 holds the largest value, 65001.
            /// </summary>
            utf8 = 65001,
    }
}
