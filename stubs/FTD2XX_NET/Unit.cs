// STAND-IN for the unit on the cable and its boot loader: a plain device that answers what
// vmBoot's frmBoot sends, from its own flash and mode. Not the unit's firmware.
using System;
using System.Text;

namespace FTD2XX_NET
{
    internal class Unit
    {
        private static readonly int[] pages = { 0xfc, 0xfd, 0xfe, 0xff, 0xe0, 0xfb };
        private readonly byte[][] flash = new byte[6][];   // 16 KiB at 0x8000-0xbfff a page
        private bool loader = false;                        // boot loader mode, else normal mode
        private bool resetAsked = false;                    // a reset was answered, 'y' awaited
        internal int badPage = -1;                          // a page whose writes are lost; only a test sets it

        public Unit()
        {
            for (int i = 0; i < 6; i++) flash[i] = new byte[0x4000];
            Erase();
        }

        private void Erase()
        {
            foreach (byte[] f in flash)
                for (int i = 0; i < f.Length; i++) f[i] = 0xff;
        }

        /// <summary>
        /// The reply to one message; none for what the unit does not take in its mode.
        /// </summary>
        public byte[] Answer(byte[] msg)
        {
            return loader ? Loader(msg) : Normal(msg);
        }

        private byte[] Normal(byte[] msg)
        {
            bool asked = resetAsked;
            resetAsked = false;
            if (asked && msg.Length == 1 && msg[0] == 121)
            {
                loader = true;
                return Encoding.ASCII.GetBytes("Boot Loader 1.4");
            }
            if (msg.Length != 8 || msg[0] != 255) return new byte[0];
            switch (msg[3])
            {
                case 0:                                     // firmware version word
                    return Word(flash[0][0] << 8 | flash[0][1]);
                case 75:
                case 83:                                    // flash checksum
                    int sum = 0;
                    foreach (byte[] f in flash)
                        foreach (byte b in f) sum += b;
                    return Word(sum);
                case 20:                                    // reset into the loader
                    resetAsked = true;
                    return Word(0);
            }
            return new byte[0];
        }

        private static byte[] Word(int v)
        {
            return new byte[] { 255, 4, 0, (byte)(v >> 8), (byte)v, 0, 0 };
        }

        private byte[] Loader(byte[] msg)
        {
            if (msg.Length < 6) return new byte[0];
            int count = (msg[0] << 8 | msg[1]) - 0x2000;
            if (count < 0 || msg.Length != count + 6) return new byte[0];
            int sum = 0;
            foreach (byte b in msg) sum += b;
            if ((sum & 0xff) != 0) return new byte[] { 21 };

            int ad = (msg[2] << 8 | msg[3]) - 0x8000;
            int pg = msg[4];
            switch (pg)
            {
                case 92:                                    // hardware 1.2 rev 3, loader 1.4
                    return new byte[] { 6, 8, (byte)'1', (byte)'2', (byte)'3', (byte)'1', (byte)'4', 0 };
                case 90:
                    Erase();
                    return new byte[] { 6, 0x3e };
                case 60:
                    loader = false;
                    return new byte[] { 6 };
            }
            if (ad < 0 || ad + count > 0x4000) return new byte[0];
            int w = Array.IndexOf(pages, pg);
            if (w >= 0)
            {
                if (pg != badPage) Array.Copy(msg, 6, flash[w], ad, count);
                return new byte[] { 6, 0x3e };
            }
            int v = Array.IndexOf(pages, pg + 0x20);
            if (v >= 0)
            {
                bool same = true;
                for (int i = 0; i < count; i++)
                    if (flash[v][ad + i] != msg[6 + i]) same = false;
                return new byte[] { 6, (byte)(same ? 6 : 21) };
            }
            return new byte[0];
        }
    }
}
