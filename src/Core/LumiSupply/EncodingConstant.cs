namespace GarraRex.Core.LumiSupply
{
    /// <summary>
    /// Windows code page numbers, each member named after its encoding name with punctuation
    /// removed so it forms a valid identifier. The values can be passed to
    /// Encoding.GetEncoding(int). Hex and decimal literals are mixed but mean the same kind of
    /// value, e.g. 0x1b5 is 437 and 0xfde9 is 65001.
    /// </summary>
    public enum EncodingConstant
    {


            IBM037 = 37,


            IBM437 = 0x1b5,


            IBM500 = 500,


            ASMO708 = 0x2c4,


            DOS720 = 720,


            /// <summary>
            /// Casing differs between members, so parsing a name back to a member needs a
            /// case-insensitive Enum.Parse.
            /// </summary>
            ibm737 = 0x2e1,


            ibm775 = 0x307,


            ibm850 = 850,


            ibm852 = 0x354,


            IBM855 = 0x357,


            ibm857 = 0x359,


            IBM00858 = 858,


            IBM860 = 860,


            ibm861 = 0x35d,


            DOS862 = 0x35e,


            IBM863 = 0x35f,


            IBM864 = 0x360,


            IBM865 = 0x361,


            cp866 = 0x362,


            ibm869 = 0x365,


            IBM870 = 870,


            windows874 = 0x36a,


            cp875 = 0x36b,


            shiftjis = 0x3a4,


            gb2312 = 0x3a8,


            ksc56011987 = 0x3b5,


            big5 = 950,


            IBM1026 = 0x402,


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


            /// <summary>
            /// 1200 is little-endian UTF-16; 1201 (unicodeFFFE) is the big-endian form.
            /// </summary>
            utf16 = 0x4b0,


            unicodeFFFE = 0x4b1,


            windows1250 = 0x4e2,


            windows1251 = 0x4e3,



            Windows1252 = 0x4e4,


            windows1253 = 0x4e5,


            windows1254 = 0x4e6,


            windows1255 = 0x4e7,


            windows1256 = 0x4e8,


            windows1257 = 0x4e9,


            windows1258 = 0x4ea,


            Johab = 0x551,


            macintosh = 0x2710,


            xmacjapanese = 0x2711,


            xmacchinesetrad = 0x2712,


            xmackorean = 0x2713,


            xmacarabic = 0x2714,


            xmachebrew = 0x2715,


            xmacgreek = 0x2716,


            xmaccyrillic = 0x2717,


            xmacchinesesimp = 0x2718,


            xmacromanian = 0x271a,


            xmacukrainian = 0x2721,


            xmacthai = 0x2725,


            xmacce = 0x272d,


            xmacicelandic = 10079,


            xmacturkish = 10081,


            xmaccroatian = 10082,


            utf32 = 0x2ee0,


            utf32BE = 0x2ee1,


            xChineseCNS = 0x4e20,


            xcp20001 = 20001,


            xChineseEten = 0x4e22,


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


            iso88591 = 0x6faf,


            iso88592 = 0x6fb0,


            iso88593 = 0x6fb1,


            iso88594 = 0x6fb2,


            iso88595 = 0x6fb3,


            iso88596 = 0x6fb4,



            iso88597 = 0x6fb5,


            iso88598 = 0x6fb6,


            iso88599 = 0x6fb7,


            iso885913 = 0x6fbb,


            iso885915 = 0x6fbd,


            xEuropa = 0x7149,


            iso88598i = 38598,


            csISO2022JP = 50221,


            iso2022jp = 50222,


            iso2022kr = 50225,


            xcp50227 = 50227,


            /// <summary>
            /// Both eucjp (0xcadc = 51932) and EUCJP (20932) exist; the names differ only by case
            /// and the values differ, so a case-insensitive name lookup cannot tell them apart.
            /// </summary>
            eucjp = 0xcadc,


            EUCCN = 0xcae0,


            euckr = 0xcaed,


            hzgb2312 = 52936,


            GB18030 = 54936,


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


            utf7 = 0xfde8,


            utf8 = 0xfde9,
    }
}
