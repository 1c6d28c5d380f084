using System;
using System.IO;
using System.Text;

namespace vmBoot
{
    /// <summary>
    /// The firmware file that Load File reads, as the form sends it.
    /// </summary>
    public static class global
    {
        /// <summary>
        /// Pages in the order of their 128-row slots in bootload, as getBlockIndex maps them.
        /// </summary>
        private static readonly int[] pages = { 0xfc, 0xfd, 0xfe, 0xff, 0xe0, 0xfb };

        public static byte[,] bootload = zBlank();      // 6 pages of 128 rows of 128 bytes
        public static string unit_type = "Unit";        // S0 header text
        public static int checksum = 0;                 // low 16 bits of the sum of bootload
        public static int bootVersion = 0;              // version word, in hundredths

        /// <summary>
        /// Read a banked S-record file: S0 header, S2 data at page and 0x8000-0xbfff
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>false, with nothing changed, for anything else</returns>
        public static bool zGetS19(string fileName)
        {
            byte[,] img = zBlank();
            string typ = null;

            foreach (string line in File.ReadAllLines(fileName))
            {
                string ln = line.Trim();
                if (ln.Length == 0) continue;
                byte[] rec = zRecord(ln);
                if (rec == null) return false;
                int end = rec.Length - 1;                       // checksum index
                switch (ln[1])
                {
                    case '0':
                        if (end < 3) return false;
                        typ = Encoding.ASCII.GetString(rec, 3, end - 3).TrimEnd('\0', ' ');
                        break;
                    case '2':
                        if (end < 4) return false;
                        int slot = Array.IndexOf(pages, (int)rec[1]);
                        int ad = (rec[2] << 8) | rec[3];
                        for (int i = 4; i < end; i++, ad++)
                        {
                            if (slot < 0 || ad < 0x8000 || ad > 0xbfff) return false;
                            img[(slot * 128) + ((ad - 0x8000) >> 7), ad & 0x7f] = rec[i];
                        }
                        break;
                    case '5':
                    case '7':
                    case '8':
                    case '9':
                        break;                                  // count and start records
                    default:
                        return false;
                }
            }
            if (typ == null) return false;                      // no header

            int sum = 0;
            foreach (byte b in img) sum += b;
            bootload = img;
            unit_type = typ;
            checksum = sum & 0xffff;
            bootVersion = (img[0, 0] << 8) | img[0, 1];         // page 0xfc at 0x8000
            return true;
        }

        /// <summary>
        /// Bytes of one record from its length byte on, or null when the line is no record
        /// </summary>
        private static byte[] zRecord(string ln)
        {
            if (ln.Length < 4 || ln[0] != 'S' || ln.Length % 2 != 0) return null;
            var rec = new byte[(ln.Length - 2) / 2];
            int sum = 0;
            for (int i = 0; i < rec.Length; i++)
            {
                if (!Uri.IsHexDigit(ln[2 + 2 * i]) || !Uri.IsHexDigit(ln[3 + 2 * i])) return null;
                rec[i] = Convert.ToByte(ln.Substring(2 + 2 * i, 2), 16);
                sum += rec[i];
            }
            if (rec[0] != rec.Length - 1) return null;          // length byte
            if ((sum & 0xff) != 0xff) return null;              // record checksum
            return rec;
        }

        private static byte[,] zBlank()
        {
            var img = new byte[768, 128];
            for (int r = 0; r < 768; r++)
                for (int c = 0; c < 128; c++) img[r, c] = 0xff;
            return img;
        }
    }
}
