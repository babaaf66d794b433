/*
 * Decodes uuencoded text. Lines are skipped until one starts with "begin ", and then every four
 * characters of a data line become three output bytes. Decoding stops at "end", an empty line, a
 * zero count or the input's end. The output is flushed, and neither stream is closed.
 */
using System.IO;
using System.Text;

namespace GarraRex.Core.Common
{
    public static class UUEncoding
    {
        /// <summary>
        /// Decodes the uuencoded text of input ("begin mode name" ... "end") into output.
        /// </summary>
        public static void UUDecode(Stream input, Stream output)
        {
            StreamReader reader = new StreamReader(input, Encoding.ASCII);
            string line;
            bool begun = false;
            while ((line = reader.ReadLine()) != null)
            {
                if (!begun)
                {
                    begun = line.StartsWith("begin ");
                    continue;
                }
                if (line == "end" || line.Length == 0) break;
                // E.g. 'M' (77) gives 77 − 32 = 45 bytes, and '`' (96) gives 64 & 63 = 0, which
                // ends the data.
                int count = (line[0] - 32) & 63;
                if (count == 0) break;
                for (int i = 1; count > 0; i += 4)
                {
                    int c0 = Sixbits(line, i), c1 = Sixbits(line, i + 1), c2 = Sixbits(line, i + 2), c3 = Sixbits(line, i + 3);
                    byte[] b = { (byte)(c0 << 2 | c1 >> 4), (byte)(c1 << 4 | c2 >> 2), (byte)(c2 << 6 | c3) };
                    // A last group short of three counted bytes writes only the one or two bytes
                    // left.
                    output.Write(b, 0, count < 3 ? count : 3);
                    count -= 3;
                }
            }
            output.Flush();
        }

        static int Sixbits(string line, int i)
        {
            return i < line.Length ? (line[i] - 32) & 63 : 0;
        }
    }
}
