/*
 * Drives the boot-loader form end to end through a Shown wrapper that opens frmBoot, calls its
 * private methods and click handlers by name, reads its labels and gathers the messages raised
 * while Answering runs. Tests that write firmware first load Shown.Firmware() into global with
 * zGetS19, and read-back results are compared with what that load computed. zErase and zEnd must
 * fail until zReset has run, and every result on the unit is checked through zRead, which fills
 * lblVarVer and lblVarCS.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace vmBoot.Tests
{
    public class FormTests
    {
        [Fact]
        public void Start_BuildsTheFormWithItsIcon()
        {
            // The form is disposed by the using block, and its icon must have loaded at a width of
            // 16 pixels.
            using (var form = new frmBoot())
                Assert.Equal(16, form.Icon.Width);
        }

        [Fact]
        public void Help_FileShipsBesideTheProgram()
        {
            // CodeBase is a file URI, so LocalPath turns it into the path of the built assembly,
            // and Help.txt must sit in that same folder.
            string exe = new System.Uri(typeof(frmBoot).Assembly.CodeBase).LocalPath;
            string dir = Path.GetDirectoryName(exe);
            Assert.Contains("Load File", File.ReadAllText(Path.Combine(dir, "Help.txt")));
        }

        [Fact]
        public void ReadUnit_ShowsVersionAndChecksumOfBlankFlash()
        {
            using (var s = new Shown())
            {
                Assert.True((bool)s.Call("zRead"));
                // Blank flash reads back a version of 0xffff, which the label shows divided by
                // 100: 65535 becomes 655.35.
                Assert.Equal("655.35", s.Get("lblVarVer").Text);
                // 98304 × 255 = 25,067,520 = 0x17E8000, and only its low 16 bits, 0x8000, are
                // shown.
                Assert.Equal("8000", s.Get("lblVarCS").Text);       // 0x18000 bytes of 0xff
            }
        }

        [Fact]
        public void LoaderCommand_BeforeReset_Fails()
        {
            using (var s = new Shown())
            {
                // Neither command succeeds before zReset has been called.
                Assert.False((bool)s.Call("zErase"));
                Assert.False((bool)s.Call("zEnd"));
            }
        }

        [Fact]
        public void Clear_DropsTheReplyWaiting()
        {
            using (var s = new Shown())
            {
                // The reply to this command is left unread, so after butClear nothing may be
                // waiting and zCharResponse(50) must return 0.
                ftdi.zSend(new byte[] { 255, 4, 0, 0, 0, 1, 36, 20 }, 8, true);
                s.Click("butClear_Click");
                Assert.Equal(0, ftdi.zCharResponse(50));
            }
        }

        [Fact]
        public void ResetAndVersions_ShowLoaderTextAndVersions()
        {
            using (var s = new Shown())
            {
                // zReset(true) returns the unit's sign-on text, and zVersions then fills both
                // version labels.
                Assert.Contains("Boot Loader", (string)s.Call("zReset", true));
                s.Call("zVersions");
                Assert.Equal("Hardware Version: 1.2 Rev. 3", s.Get("lblHardware").Text);
                Assert.Equal("Loader Version: 1.4", s.Get("lblLoader").Text);
            }
        }

        [Fact]
        public void EraseWriteAllVerifyAllEnd_LeaveTheFileOnTheUnit()
        {
            global.zGetS19(Shown.Firmware());
            using (var s = new Shown())
            {
                Assert.True((bool)s.Call("zReset"));
                Assert.True((bool)s.Call("zErase"));
                // Erased flash cannot match the loaded file, so this first verify must fail with
                // exactly one message, while the same verify after zWriteAll passes.
                s.Answering(() => Assert.False((bool)s.Call("zVerifyAll")));
                Assert.Equal(new[] { "Verify failed at page 220 address 32768" }, s.messages);
                Assert.True((bool)s.Call("zWriteAll"));
                Assert.True((bool)s.Call("zVerifyAll"));
                Assert.True((bool)s.Call("zEnd"));
                Assert.True((bool)s.Call("zRead"));
                Assert.Equal("8.47", s.Get("lblVarVer").Text);
                // The checksum read back from the unit must equal the one zGetS19 computed for the
                // file, formatted as four upper-case hex digits.
                Assert.Equal(global.checksum.ToString("X4"), s.Get("lblVarCS").Text);
            }
        }

        [Fact]
        public void WriteAndVerify_OneBlock()
        {
            global.zGetS19(Shown.Firmware());
            using (var s = new Shown())
            {
                Assert.True((bool)s.Call("zReset"));
                s.Answering(() =>
                {
                    s.Click("butVerify_Click");         // page fc, address 8000: blank still
                    s.Click("butWrite_Click");
                    s.Click("butVerify_Click");
                });
                // Each click raises one message, in order: the blank block fails to verify, is
                // written, then verifies.
                Assert.Equal(new[] { "No verify", "Write complete", "Data verified" }, s.messages);
                Assert.True((bool)s.Call("zEnd"));
                Assert.True((bool)s.Call("zRead"));
                Assert.Equal("8.47", s.Get("lblVarVer").Text);
            }
        }

        [Fact]
        public void Program_LeavesTheFileOnTheUnit()
        {
            global.zGetS19(Shown.Firmware());
            using (var s = new Shown())
            {
                // butRead runs first instead of zReset, and butProgram must then finish without
                // raising any message.
                s.Click("butRead_Click");
                s.Answering(() => s.Click("butProgram_Click"));
                Assert.Empty(s.messages);
                Assert.Equal("Program Conmplete", s.Get("lblQuePasa").Text);
                Assert.True((bool)s.Call("zRead"));
                Assert.Equal("8.47", s.Get("lblVarVer").Text);
                Assert.Equal(global.checksum.ToString("X4"), s.Get("lblVarCS").Text);
            }
        }

        [Fact]
        public void Program_StopsWhenTheUnitLosesAWrite()
        {
            global.zGetS19(Shown.Firmware());
            using (var s = new Shown())
            {
                // Reflection reaches the private static ftdi.dev, then its unit, and sets badPage
                // to 0xe0 so that the unit loses the write to that page.
                var hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
                object dev = typeof(ftdi).GetField("dev", hidden).GetValue(null);
                object unit = dev.GetType().GetField("unit", hidden).GetValue(dev);
                unit.GetType().GetField("badPage", hidden).SetValue(unit, 0xe0);
                s.Click("butRead_Click");
                s.Answering(() => s.Click("butProgram_Click"));
                // The failure is reported at page 192 (0xc0), address 36864 (0x9000), the block
                // that stuffBlock builds for verifying page 0xe0, and lblQuePasa keeps its verify
                // text because programming stops there.
                Assert.Equal(new[] { "Verify failed at page 192 address 36864" }, s.messages);
                Assert.Equal("Verifying", s.Get("lblQuePasa").Text);
            }
        }

        [Fact]
        public void Exit_ClosesTheLinkAndTheWindow()
        {
            using (var s = new Shown())
            {
                s.Click("butExit_Click");
                // butExit disposes the form and closes the link, so a later zRead fails.
                Assert.True(s.form.IsDisposed);
                Assert.False((bool)s.Call("zRead"));
            }
        }
    }
}
