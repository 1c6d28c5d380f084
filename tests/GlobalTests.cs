/*
 * Checks that zGetS19 parses an S-record file into global state and into the image that
 * frmBoot.stuffBlock packs into blk_msg for one page and address. It also checks that malformed
 * files are refused without replacing the image already loaded. Shown supplies both the valid
 * firmware and the hand-built records made with Shown.Rec.
 */
using System.Linq;
using Xunit;

namespace vmBoot.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void LoadFile_PutsEachPageWhereStuffBlockSendsIt()
        {
            using (var s = new Shown())
            {
                Assert.True(global.zGetS19(Shown.Firmware()));
                Assert.Equal("TESTUNIT", global.unit_type);
                Assert.Equal(847, global.bootVersion);
                // Of the 98304-byte image, six bytes come from the file and the rest stay 0xff,
                // and global.checksum keeps the low 16 bits of the byte sum.
                int sum = (98304 - 6) * 255 + 0x03 + 0x4f + 0x11 + 0x22 + 0xa5 + 0x5a;
                Assert.Equal(sum & 0xffff, global.checksum);

                // blk_msg is private, so it is read by reflection once and then rechecked after
                // each stuffBlock call.
                var blk = (byte[])typeof(frmBoot).GetField("blk_msg",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s.form);
                Assert.True((bool)s.Call("stuffBlock", 0xfc, 0x8000));
                // The header carries 0x28, the address 0x8000 and the page 0xfc.
                Assert.Equal(new byte[] { 0x28, 0, 0x80, 0, 0xfc }, blk.Take(5));
                // Data starts at offset 6, and the trailing 0xff is flash the file does not write.
                Assert.Equal(new byte[] { 0x03, 0x4f, 0x11, 0x22, 0xff }, blk.Skip(6).Take(5));
                // All bytes of the built block sum to 0 modulo 256.
                Assert.Equal(0, blk.Sum(b => b) & 0xff);
                Assert.True((bool)s.Call("stuffBlock", 0xc0, 0x9000));      // verify page of 0xe0
                Assert.Equal(new byte[] { 0xa5, 0x5a, 0xff }, blk.Skip(6).Take(3));
                // Page 0xfb is refused, so stuffBlock returns false.
                Assert.False((bool)s.Call("stuffBlock", 0xfb, 0x9000));
            }
        }

        [Fact]
        public void LoadFile_RejectsWhatIsNoBankedFile_AndKeepsTheLoadedOne()
        {
            // Every bad file but the last starts with this same type-0 header record.
            string head = Shown.Rec('0', 0, 0, 0x41);
            string[][] bad =
            {
                new[] { head, "hello" },
                new[] { head, "S2050X8000FF00" },                          // bad hex
                new[] { head, Shown.Rec('2', 0xfc, 0x80, 0, 1) + "00" },    // length byte
                new[] { head, "S2" + Shown.Rec('2', 0xfc, 0x80, 0, 1).Substring(2, 10) + "00" },
                new[] { head, Shown.Rec('1', 0x80, 0, 1) },
                new[] { head, Shown.Rec('3', 0, 0xfc, 0x80, 0, 1) },
                new[] { head, Shown.Rec('2', 0xfa, 0x80, 0, 1) },           // page
                new[] { head, Shown.Rec('2', 0xfc, 0x7f, 0xff, 1) },        // address
                new[] { head, Shown.Rec('2', 0xfc, 0xbf, 0xff, 1, 2) },     // runs past 0xbfff
                new[] { Shown.Rec('2', 0xfc, 0x80, 0, 1) },                 // no header
            };
            // A valid file is loaded first, so the checks after the loop prove that a rejected
            // file leaves unit_type and checksum as they were.
            Assert.True(global.zGetS19(Shown.Firmware()));
            int checksum = global.checksum;
            foreach (string[] lines in bad)
                Assert.False(global.zGetS19(Shown.Write(lines)), string.Join("\n", lines));
            Assert.Equal("TESTUNIT", global.unit_type);
            Assert.Equal(checksum, global.checksum);
        }
    }
}
