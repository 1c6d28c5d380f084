/*
 * Windows Forms tool that moves a firmware image, parsed by global.zGetS19 into global.bootload,
 * to a connected unit through the ftdi helpers. Each command is a byte array whose byte 5 is
 * filled by checkSum. Data blocks are built in the shared blk_msg buffer by stuffBlock, which uses
 * getBlockIndex to map a page and address to 16 rows of 128 bytes. butProgram_Click runs zReset,
 * zVersions, zErase, zWriteAll, zVerifyAll and zEnd in that order and stops at the first failed
 * step. Every step waits on reply bytes: it expects 6, and for erase and write a following 0x3e as
 * well. The other buttons run single steps, and Program is enabled only once both a file load and
 * a unit read have succeeded.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using FTD2XX_NET;

namespace vmBoot
{
    /// <summary>
    /// Main and only form; all device traffic runs on the UI thread, so long waits block the window
    /// except where Application.DoEvents is called.
    /// </summary>
    public class frmBoot : System.Windows.Forms.Form
    {
        #region constants
        /// <summary>
        /// Also used as the address step between blocks, so 8 blocks of 2048 cover 0x8000 up to
        /// 0xBFFF in each page, and as 16 rows of 128 bytes per block.
        /// </summary>
        private const int cnt = 2048;               // send/receive counter
        #endregion

        #region class level fields
        /// <summary>
        /// Shared by stuffBlock and every block send or verify; each stuffBlock call overwrites all
        /// 2054 bytes, so a send must use it before the next stuffBlock.
        /// </summary>
        private byte[] blk_msg = new byte[cnt + 6];
        /// <summary>
        /// Six-byte command messages; byte 5 is recomputed by checkSum right before each send, so
        /// the trailing 0 here is only a placeholder.
        /// </summary>
        private byte[] ver_msg = new byte[] { 32, 0, 128, 0, 92, 0 };
        private byte[] ers_msg = new byte[] { 32, 0, 128, 0, 90, 0 };
        private byte[] end_msg = new byte[] { 32, 0, 128, 0, 60, 0 };
        /// <summary>
        /// Eight-byte messages that are sent unchanged with no checksum recomputation.
        /// </summary>
        private byte[] rst_mod = new byte[] { 255, 5, 0, 20, 0, 0, 152, 16 };
        private byte[] cks_mod = new byte[] { 255, 4, 0, 75, 0, 1, 84, 2 };
        private byte[] cks_mod_d = new byte[] { 255, 4, 0, 83, 0, 1, 212, 5 };
        private byte[] ver_mod = new byte[] { 255, 4, 0, 0, 0, 1, 36, 20 };
        /// <summary>
        /// Single byte sent by zReset after the unit answers the reset message.
        /// </summary>
        private byte[] yes = new byte[] { 121 };

        /// <summary>
        /// Together with fileLoaded, gates butProgram: whichever of butRead_Click or butLoad_Click
        /// succeeds second enables it.
        /// </summary>
        private bool varminRead = false;
        private bool fileLoaded = false;

        #endregion

        private System.Windows.Forms.Button butEnd;
        private System.Windows.Forms.Button butWriteAll;
        private System.Windows.Forms.Label lblIndex;
        private System.Windows.Forms.Label lblResponse;
        private System.Windows.Forms.Button butClear;
        private System.Windows.Forms.ComboBox cboAddress;
        private System.Windows.Forms.ComboBox cboPage;
        private System.Windows.Forms.Button butWrite;
        private System.Windows.Forms.Button butErase;
        private System.Windows.Forms.ProgressBar pgbSend;
        private System.Windows.Forms.Button butRead;
        private System.Windows.Forms.Label lblChecksum;
        private System.Windows.Forms.Label lblVarCS;
        private System.Windows.Forms.Label lblFileCS;
        private System.Windows.Forms.Label lblVArMin;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.Button butExit;
        private System.Windows.Forms.Button butLoad;
        private System.Windows.Forms.Button butVerify;
        private System.Windows.Forms.OpenFileDialog dlgOpen;
        private System.Windows.Forms.Button butReset;
        private System.Windows.Forms.Button butVerifyAll;
        private System.Windows.Forms.Label lblHardware;
        private System.Windows.Forms.Label lblLoader;
        private System.Windows.Forms.Button butVersions;
        private System.Windows.Forms.Label lblQuePasa;
        private System.Windows.Forms.Button butProgram;
        private System.Windows.Forms.Label lblFirmware;
        private System.Windows.Forms.Label lblVarVer;
        private System.Windows.Forms.Label lblFileVer;
        private System.Windows.Forms.Button butHelp;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the controls; the device itself is opened in frmBoot_Load.
        /// </summary>
        public frmBoot()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #region methods

        /// <summary>
        /// Stuff data block message
        /// </summary>
        /// <param name="pg"></param>
        /// <param name="ad"></param>
        /// <returns></returns>
        private bool stuffBlock(int pg, int ad)
        {
            // Stays false when every byte of the block is 0xff, which lets zWriteAll and
            // zVerifyAll skip blocks that hold only 0xff.
            bool bnk = false;   // data contains actual data

            // Count word written big-endian as 0x28, 0x00 at bytes 0 and 1.
            int nh = 0x2800;
            // Taken before the OR below so the header keeps the caller's page; zVerifyAll passes
            // 0xdc, the header gets 0xdc and the lookup uses 0xfc. Throws OverflowException for
            // pages outside 0 to 255, which butWrite_Click and butVerify_Click catch.
            byte pga = Convert.ToByte(pg);
            
            // Forces the top three bits on so verify pages 0xc0 to 0xdf index the same file rows
            // as write pages 0xe0 to 0xff, for example 0xdd becomes 0xfd.
            pg |= 0xe0;

            stuffWord(nh, 0, ref blk_msg);      // add 2 bytes of count
            stuffWord(ad, 2, ref blk_msg);      // add 2 bytes of address
            blk_msg[4] = pga;                   // add page

            int j = 6;

            // First of 16 consecutive bootload rows; for page 0xfd and address 0x8800 this is 144.
            int bx = getBlockIndex(pg, ad);

            for (int i = 0; i < 16; i++)            // add 16 blocks of 128 bytes each
            {
                for (int k = 0; k < 128; k++)
                {
                    byte dat = global.bootload[i + bx, k];
                    if (dat != 0xff) bnk = true;
                    blk_msg[j++] = dat;
                }
            }

            // The count word less 0x2000 is the cnt data bytes. The checksum covers those plus
            // the 6 header bytes, which is the whole 2054-byte message.
            blk_msg[5] = checkSum(blk_msg, cnt + 6);      // add checksum

            // The return value is ignored by butWrite_Click and butVerify_Click, so they send a
            // block even when it holds only 0xff bytes.
            return bnk;             // contains actual data
        }
        /// <summary>
        /// Return index into s28 file
        /// </summary>
        /// <param name="pg"></param>
        /// <param name="ad"></param>
        /// <returns></returns>
        private int getBlockIndex(int pg, int ad)
        {
            // Pages 0xfc to 0xff give rows 0, 128, 256 and 384. Page 0xfb gives -1 + 6 = 5 and
            // 0xfa gives 4; 0xe0 gives -28 + 6 = -22, which the next line turns into 4. Each page
            // spans 128 rows of 128 bytes.
            int tmp = pg - 0xfc;
            if (tmp < 0) tmp += 6;
            if (tmp < 0) tmp = 4;
            // Offset inside the page window from 0x8000; shifting right by 7 turns it into a row,
            // so 0x8800 gives 0x800 >> 7 = 16.
            int rg = ad - 0x8000;
            return (tmp * 128) + (rg >> 7);
        }
        /// <summary>
        /// Stuff word at index
        /// </summary>
        /// <param name="v"></param>
        /// <param name="x"></param>
        /// <param name="ms"></param>
        private void stuffWord(int v, int x, ref byte[] ms)
        {
            // Writes big-endian, high byte at x and low byte at x + 1; masking keeps
            // Convert.ToByte in range for any int.
            ms[x++] = Convert.ToByte((v >> 8) & 0xff);
            ms[x] = Convert.ToByte(v & 0xff);
        }
        /// <summary>
        /// Get checksum for message
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private byte checkSum(byte[] ms, int count)
        {
            // Zeroes byte 5 first so a stale checksum is not added into the new one.
            int cs = 0;
            ms[5] = 0;
            for (int i = 0; i < count; i++) cs += ms[i];
            cs &= 0xff;
            // Two's complement of the low byte, so all count bytes including the checksum sum to 0
            // mod 256. For ver_msg the sum is 32 + 128 + 92 = 252 and the checksum is 4.
            cs = 0x100 - cs;
            cs &= 0xff;
            return Convert.ToByte(cs);
        }
        /// <summary>
        /// Wraps v into 0 to 0xFFFF and left-pads to four upper-case hex digits, so 0xAB gives
        /// "00AB" and -1 gives "FFFF"; used for both checksum labels so that they compare as text.
        /// </summary>
        private string hex4(int v)
        {
            while (v < 0) v += 0x10000;
            while (v >= 0x10000) v -= 0x10000;

            string hx = Convert.ToString(v, 16).ToUpper();
            if (v < 16) hx = "000" + hx;
            else if (v < 256) hx = "00" + hx;
            else if (v < 4096) hx = "0" + hx;

            return hx;
        }
        #endregion

        #region event handlers
        private void butErase_Click(object sender, System.EventArgs e)
        {
            if (zErase()) MessageBox.Show("Erase complete");
            else MessageBox.Show("Erase failed");
        }
        private bool zErase()
        {
            // Clears before sending so that old bytes are not read as the reply.
            ftdi.zClear();
            ers_msg[5] = checkSum(ers_msg, 6);
            ftdi.zSend(ers_msg, 6, true);                     // erase flash
            // Both bytes are required: 6 within the short wait, then 0x3e within the much longer
            // one; any other byte or no byte returns false.
            if (ftdi.zCharResponse(20) == 6)
            {
                if (ftdi.zCharResponse(1600) == 0x3e)
                    return true;
            }
            return false;
        }

        private void butWriteAll_Click(object sender, System.EventArgs e)
        {
            if (zWriteAll()) MessageBox.Show("Write complete");
        }
        private bool zWriteAll()
        {
            // pg and ad are declared outside the loops so the failure message reports the block
            // that was being sent.
            int pg = 0;
            int ad = 0;
            bool bnk = false;
            bool wrr = true;
            ftdi.zClear();

            // Runs i from 0 to 5, so pages are sent in the order 0xfc, 0xfd, 0xfe, 0xff, 0xe0,
            // 0xfb.
            for (int i = 0; i < 6; i++)
            {
                switch (i)
                {
                    case 4:
                        pg = 0xe0;
                        break;
                    case 5:
                        pg = 0xfb;
                        break;
                    case 6:
                        pg = 0xfa;
                        break;
                    default:
                        pg = i + 0xfc;
                        break;
                }

                for (int j = 0; j < 8; j++)
                {
                    ad = (j * cnt) + 0x8000;        // address count
                    // Page 0xff stops after its seventh block, at 0xb000.
                    if (pg == 0xff && ad == 0xb800)
                    {
                        break;                      // this address does not exist
                    }
                    bnk = stuffBlock(pg, ad);       // stuff data block
                    // Blocks holding only 0xff are not sent, so a file with no other data writes
                    // nothing and still returns true.
                    if (bnk)
                    {
                        ftdi.zSend(blk_msg, cnt + 6, true);        // data with data
                        byte rsb = ftdi.zCharResponse(100);
                        // The break leaves the address loop only; the check after it then leaves
                        // the page loop.
                        if (rsb != 6) { wrr = false; break; }
                        if (ftdi.zCharResponse(300) != 0x3e)
                        { wrr = false; break; }
                    }
                }
                if (!wrr)
                {
                    break;
                }
            }
            // Page and address are shown in decimal, for example page 252 address 34816 for 0xfc
            // and 0x8800.
            if (!wrr) MessageBox.Show("Write failed at page " + pg.ToString() + " address " + ad.ToString());
            return wrr;
        }

        private void butWrite_Click(object sender, System.EventArgs e)
        {
            // Runs before parsing, so the buffer is cleared even when the input is rejected.
            ftdi.zClear();

            // Both boxes must hold hex, the page at most ff and the address in the page.
            try
            {
                int pg = Convert.ToInt32(cboPage.Text,16);
                int ad = Convert.ToInt32(cboAddress.Text,16); 

                // Kept inside the try so that a page above ff, or an address whose row falls
                // outside bootload, ends in the same message.
                stuffBlock(pg, ad);                        // stuff data block
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid page or address");
                return;
            }

            ftdi.zSend(blk_msg, cnt + 6, true);              // send with data
            byte rsp = ftdi.zCharResponse(200);          // check compare response
            // A reply of 6 followed by 0x3e counts as success; any other first byte is shown in
            // decimal.
            if (rsp == 6)
            {
                if (ftdi.zCharResponse(300) == 0x3e)
                    MessageBox.Show("Write complete");
                else
                    MessageBox.Show("Write No Resp");
            }
            else
            {
                MessageBox.Show("Resonse = " + rsp.ToString());
            }
        }

        private void butVerify_Click(object sender, System.EventArgs e)
        {
            ftdi.zClear();

            var rsp = new byte[32];

            try
            {
                int pg = Convert.ToInt32(cboPage.Text, 16);
                int ad = Convert.ToInt32(cboAddress.Text, 16);

                // Moves the typed write page into the verify range, for example fc becomes dc;
                // stuffBlock maps it back to the same file rows. Pages below 0x20 become negative
                // and fail in Convert.ToByte.
                pg -= 0x20;

                stuffBlock(pg, ad);                        // stuff data block
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid page or address");
                return;
            }

            ftdi.zSend(blk_msg, cnt + 6, true);              // send with data
            byte rsb = ftdi.zCharResponse(200);          // check compare response
            if (rsb == 6)
            {
                // Up to 32 bytes; rsp is freshly zeroed, so if nothing arrives rsp[0] is 0 and the
                // else branch shows an empty list.
                uint n = ftdi.zResponse(ref rsp, 100, 10);
                if (rsp[0] == 6)
                    MessageBox.Show("Data verified");
                else if (rsp[0] == 21)
                {
                    MessageBox.Show("No verify");
                }
                else
                {
                    string ss = "";
                    // Dumps only the n bytes actually received, each in lower-case hex followed by
                    // a comma.
                    for (int i = 0; i < n; i++)
                        ss += Convert.ToString(rsp[i], 16) + ",";
                    MessageBox.Show("Verify failed: " + ss);
                }
            }
            else
            {
                MessageBox.Show("Resonse = " + rsb.ToString());
            }
        }

        private void butClear_Click(object sender, System.EventArgs e)
        {
            ftdi.zClear();
        }

        private void butEnd_Click(object sender, System.EventArgs e)
        {
            // Success needs only the single 6 reply from zEnd.
            if (zEnd()) MessageBox.Show(global.unit_type + " halted");
            else MessageBox.Show("Error returning to Normal Mode");
        }

        private bool zEnd()
        {
            ftdi.zClear();
            // Same pattern as zErase, but without waiting for a 0x3e.
            end_msg[5] = checkSum(end_msg, 6); 
            ftdi.zSend(end_msg, 6, true);      // end loader
            byte rsp = ftdi.zCharResponse(200);
            if (rsp == 6) return true;
            else return false;
        }

        private void frmBoot_Load(object sender, System.EventArgs e)
        {
            // On failure the form still opens; later sends rely on whatever state the ftdi helpers
            // keep.
            if (ftdi.zOpen())
            {
            }
            else MessageBox.Show("Could not open USB device");
        }

        private void butLoad_Click(object sender, System.EventArgs e)
        {
            dlgOpen.FileName = "";
            dlgOpen.Filter = "Firmware files (*.s19)|*.s19";
            dlgOpen.AddExtension = true;
            if (dlgOpen.ShowDialog() == DialogResult.OK)
            {
                // On success, global.unit_type, checksum and bootVersion are read from global to
                // fill the title and labels.
                if (global.zGetS19(dlgOpen.FileName))
                {
                    this.Text = global.unit_type + " Firmware Loader";
                    butRead.Text = "Read " + global.unit_type;

                    lblFileCS.Text = hex4(global.checksum);
                    // Shown as version divided by 100, so 847 becomes "8.47", matching the format
                    // zRead uses for the unit.
                    double d = global.bootVersion;
                    d /= 100.0;
                    lblFileVer.Text = d.ToString("0.00");

                    fileLoaded = true;
                    // Program is enabled only if a unit read has already succeeded.
                    if (varminRead) butProgram.Enabled = true;
                }
                else MessageBox.Show("Invalid or corrupt firmware file selected");
            }
        }

        private void butReset_Click(object sender, System.EventArgs e)
        {
            lblResponse.Text = "";
            // Lets the cleared label paint before the blocking reset exchange.
            Application.DoEvents();
            lblResponse.Text = zReset(true);
        }

        private bool zReset() 
        {
            // Success means the reply text contains "Boot Loader"; an empty or "No response"
            // result is false.
            if (zReset(true).Contains("Boot Loader")) return true;
            else return false;
        }

        private string zReset(bool flg)
        {
            var rsp = new byte[16];

            ftdi.zSend(rst_mod, rst_mod.Length, true);       // reset camera
            // More than 6 bytes must come back before the yes byte is sent; otherwise the empty
            // string is returned.
            uint n = ftdi.zResponse(ref rsp, 300, 10);      // should get a null
            string s = "";
            if (n > 6)
            {
                ftdi.zSend(yes, 1, true);                    // send yes
                n = ftdi.zResponse(ref rsp, 100, 10);
                // Needs more than 3 bytes; each byte becomes one char, so the text is the raw
                // reply.
                if (n > 3)
                {
                    for (uint i = 0; i < n; i++)
                        s += Convert.ToChar(rsp[i]).ToString();
                }
                else s = "No response";
            }
            return s;
        }

        private void butExit_Click(object sender, System.EventArgs e)
        {
            // Closes the device before closing the form.
            ftdi.zClose();             // close camera access
            Close();                   // close program
        }

        private void butRead_Click(object sender, System.EventArgs e)
        {
            if (zRead())
            {
                varminRead = true;
                // Program is enabled only if a file is also loaded; a failed read disables it
                // again.
                if (fileLoaded) butProgram.Enabled = true;
            }
            else
            {
                varminRead = false;
                butProgram.Enabled = false;
                MessageBox.Show("Cannot read from " + global.unit_type);
            }
        }

        private bool zRead()
        { 
            var rsp = new byte[16];
            ftdi.zSend(ver_mod, ver_mod.Length, true);      // version mode
            uint n = ftdi.zResponse(ref rsp, 100, 10);
            // Both replies must be exactly 7 bytes, with the value big-endian in bytes 3 and 4, so
            // bytes 3 and 79 give 847, shown as "8.47".
            if (n == 7)
            {
                double d = rsp[3]; d *= 256; d += rsp[4];
                // Set before the checksum exchange, so it stays updated even when that exchange
                // fails.
                lblVarVer.Text = (d / 100.0).ToString("0.00");   // this is what we are running
                // The choice of checksum message depends on global.unit_type matching one specific
                // string and on a version value of at least 847; every other case uses cks_mod.
                if (global.unit_type == "DASCAM" && d >= 847)
                    ftdi.zSend(cks_mod_d, cks_mod_d.Length, true);  // checksum mode
                else
                    ftdi.zSend(cks_mod, cks_mod.Length, true);  // checksum mode
                n = ftdi.zResponse(ref rsp, 100, 10);
                if (n == 7)
                {
                    int i = rsp[3]; i *= 256; i += rsp[4];
                    // Formatted by hex4 so that butProgram_Click can compare it as text with
                    // lblFileCS.
                    lblVarCS.Text = hex4(i);        // this is what we are running
                    return true;
                }
                else return false;
            }
            else return false;
        }

        private void butVerifyAll_Click(object sender, System.EventArgs e)
        {
            if (zVerifyAll()) MessageBox.Show("Verify complete");
        }
        private bool zVerifyAll()
        {
            // Mirrors zWriteAll, with every page lowered by 0x20; stuffBlock maps each one back to
            // the same file rows, so the data compared is the data written.
            int pg = 0;
            int ad = 0;
            bool bnk = false;
            bool wrr = true;
            var rp2 = new byte[8];

            ftdi.zClear();

            for (int i = 0; i < 6; i++)
            {
                switch (i)
                {
                    case 4:
                        pg = 0xc0;
                        break;
                    case 5:
                        pg = 0xdb;
                        break;
                    case 6:
                        pg = 0xda;
                        break;
                    default:
                        pg = i + 0xdc;
                        break;
                }

                for (int j = 0; j < 8; j++)
                {
                    ad = (j * cnt) + 0x8000;        // address count
                    // 0xdf is the verify form of 0xff, so the same last block is skipped.
                    if (pg == 0xdf && ad == 0xb800)
                    {
                        break;                      // this address does not exist
                    }
                    bnk = stuffBlock(pg, ad);       // stuff data block
                    if (bnk)
                    {
                        ftdi.zSend(blk_msg, cnt + 6, true);        // data with data
                        // First reply must be 6; the block then passes only if the next reply is
                        // present and also starts with 6.
                        byte rsb = ftdi.zCharResponse(100);
                        if (rsb != 6) { wrr = false; break; }
                        uint m = ftdi.zResponse(ref rp2, 100, 10);
                        // After the 6, the next reply must also come and start with 6 for the
                        // block to pass.
                        if (m == 0 || rp2[0] != 6) { wrr = false; break; }
                    }
                }
                if (!wrr)
                {
                    break;
                }
            }
            // Reported page is the verify value, for example 220 for 0xdc, not the write page.
            if (!wrr) MessageBox.Show("Verify failed at page " + pg.ToString() + " address " + ad.ToString());
            return wrr;
        }

        /// <summary>
        /// Display loader and hardware versions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butVersions_Click(object sender, System.EventArgs e)
        {
            zVersions();
        }
        private void zVersions()
        {
            var rsp = new byte[16];

            ftdi.zClear();
            // Checksum recomputed on each call, as with every other six-byte command.
            ver_msg[5] = checkSum(ver_msg, 6);
            ftdi.zSend(ver_msg, 6, true);                 // request versions
            uint n = ftdi.zResponse(ref rsp, 100, 10);
            // Only an 8-byte reply updates the labels; any other length leaves them as they were,
            // with no message.
            if (n == 8)
            {
                // Bytes 2 to 6 are ASCII digits, and subtracting 0x30 gives each digit's value;
                // bytes '1' and '2' give 12, shown as 1.2. Byte 4 alone is the revision.
                double d1 = (rsp[2] - 0x30) * 10 + rsp[3] - 0x30;
                d1 /= 10.0;

                int hw = rsp[4] - 0x30;

                double d2 = (rsp[5] - 0x30) * 10 + rsp[6] - 0x30;
                d2 /= 10.0;
                lblHardware.Text = "Hardware Version: " + d1.ToString() + " Rev. " + hw.ToString();
                lblLoader.Text = "Loader Version: " + d2.ToString();
            }

        }

        private void zDelaySec(int x)
        {
            // Sleeps 1.5 seconds per unit on the UI thread, so zDelaySec(1) freezes the window for
            // 1.5 s.
            Thread.Sleep(x * 1500);
        }
        /// <summary>
        /// Program with loaded firmware
        /// a. enter loader
        /// b. erase holding memory
        /// c. write holding memory
        /// d. verify holding memory
        /// e. return to normal mode
        /// f. test
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butProgram_Click(object sender, System.EventArgs e)
        {
            // Compares the displayed label text, so both sides must have been formatted the same
            // way; an unread unit keeps the "0000" default values.
            if (lblFileVer.Text == lblVarVer.Text && lblFileCS.Text == lblVarCS.Text)
            {
                if (MessageBox.Show("Versions and Checksums match.\nContinue anyway?", global.unit_type + " Programmer",
                    MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No) return;
            }
            //
            // A. enter loader
            //
            pgbSend.Visible = true;
            lblQuePasa.Text = "Entering Boot Loader";
            pgbSend.Value = 1;
            Application.DoEvents();
            // zVersions only refreshes the labels, and its result does not affect whether
            // programming continues.
            if (zReset()) zVersions();  // already in loader mode
            else
            {
                MessageBox.Show("Could not enter Boot Loader");
                return;
            }
            //
            // B. erase holding memory
            //
            lblQuePasa.Text = "Erasing";
            // Progress runs from 1 to 10 against Maximum 10; on an early return the bar stays
            // visible at its last value.
            pgbSend.Value = 2;
            Application.DoEvents();
            if (zErase())
            {
                lblQuePasa.Text = "Erased OK";
                pgbSend.Value = 3;
                Application.DoEvents();
                zDelaySec(1);
            }
            else
            {
                MessageBox.Show("Could not erase holding memory");
                return;
            }
            //
            // C. write holding memory
            //
            lblQuePasa.Text = "Writing";
            pgbSend.Value = 4;
            Application.DoEvents();
            // zWriteAll has already shown its failure message, so this returns silently.
            if (zWriteAll())
            {
                lblQuePasa.Text = "Program Written";
                pgbSend.Value = 5;
                Application.DoEvents();
                zDelaySec(1);
            }
            else return;
            //
            // D. verify holding memory
            //
            lblQuePasa.Text = "Verifying";
            pgbSend.Value = 6;
            Application.DoEvents();
            // Verifies every block written. A failure here or in any earlier step returns without
            // calling zEnd.
            if (zVerifyAll())
            {
                lblQuePasa.Text = "Program Verified";
                pgbSend.Value = 7;
                Application.DoEvents();
                zDelaySec(1);
            }
            else return;
            lblQuePasa.Text = "Returning to Normal Mode";
            pgbSend.Value = 8;
            Application.DoEvents();
            zDelaySec(1);
            // Reached only after erase, write and verify have all succeeded.
            if (zEnd())
            {
                //
                // F. test
                //
                lblQuePasa.Text = global.unit_type + " Active";
                pgbSend.Value = 9;
                Application.DoEvents();
                zDelaySec(1);

                lblQuePasa.Text = "Program Conmplete";
                pgbSend.Value = 10;
                Application.DoEvents();
                zDelaySec(1);
                pgbSend.Visible = false;
            }
            else MessageBox.Show("Could not return to normal mode");
        }

        private void butHelp_Click(object sender, System.EventArgs e)
        {
            // Help.txt is a relative path handed to notepad.
            System.Diagnostics.Process.Start("notepad.exe", "Help.txt");
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposal of components runs only on the explicit Dispose path; base.Dispose runs in
            // both cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBoot));
            this.butEnd = new System.Windows.Forms.Button();
            this.butWriteAll = new System.Windows.Forms.Button();
            this.lblIndex = new System.Windows.Forms.Label();
            this.lblResponse = new System.Windows.Forms.Label();
            this.butClear = new System.Windows.Forms.Button();
            this.cboAddress = new System.Windows.Forms.ComboBox();
            this.cboPage = new System.Windows.Forms.ComboBox();
            this.butWrite = new System.Windows.Forms.Button();
            this.butErase = new System.Windows.Forms.Button();
            this.pgbSend = new System.Windows.Forms.ProgressBar();
            this.butRead = new System.Windows.Forms.Button();
            this.lblChecksum = new System.Windows.Forms.Label();
            this.lblVarCS = new System.Windows.Forms.Label();
            this.lblFileCS = new System.Windows.Forms.Label();
            this.lblVArMin = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            this.butExit = new System.Windows.Forms.Button();
            this.butLoad = new System.Windows.Forms.Button();
            this.butVerify = new System.Windows.Forms.Button();
            this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
            this.butReset = new System.Windows.Forms.Button();
            this.butVerifyAll = new System.Windows.Forms.Button();
            this.lblHardware = new System.Windows.Forms.Label();
            this.lblLoader = new System.Windows.Forms.Label();
            this.butVersions = new System.Windows.Forms.Button();
            this.lblQuePasa = new System.Windows.Forms.Label();
            this.butProgram = new System.Windows.Forms.Button();
            this.lblFirmware = new System.Windows.Forms.Label();
            this.lblVarVer = new System.Windows.Forms.Label();
            this.lblFileVer = new System.Windows.Forms.Label();
            this.butHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // butEnd
            // 
            this.butEnd.Location = new System.Drawing.Point(110, 343);
            this.butEnd.Name = "butEnd";
            this.butEnd.Size = new System.Drawing.Size(74, 28);
            this.butEnd.TabIndex = 49;
            this.butEnd.Text = "End";
            this.butEnd.UseVisualStyleBackColor = true;
            this.butEnd.Click += new System.EventHandler(this.butEnd_Click);
            // 
            // butWriteAll
            // 
            this.butWriteAll.Location = new System.Drawing.Point(30, 310);
            this.butWriteAll.Name = "butWriteAll";
            this.butWriteAll.Size = new System.Drawing.Size(74, 28);
            this.butWriteAll.TabIndex = 48;
            this.butWriteAll.Text = "Write All";
            this.butWriteAll.UseVisualStyleBackColor = true;
            this.butWriteAll.Click += new System.EventHandler(this.butWriteAll_Click);
            // 
            // lblIndex
            // 
            this.lblIndex.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblIndex.Location = new System.Drawing.Point(297, 196);
            this.lblIndex.Name = "lblIndex";
            this.lblIndex.Size = new System.Drawing.Size(38, 21);
            this.lblIndex.TabIndex = 47;
            this.lblIndex.Text = "0";
            this.lblIndex.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblResponse
            // 
            this.lblResponse.AutoSize = true;
            this.lblResponse.Location = new System.Drawing.Point(30, 385);
            this.lblResponse.Name = "lblResponse";
            this.lblResponse.Size = new System.Drawing.Size(55, 13);
            this.lblResponse.TabIndex = 46;
            this.lblResponse.Text = "Response";
            // 
            // butClear
            // 
            this.butClear.Location = new System.Drawing.Point(30, 343);
            this.butClear.Name = "butClear";
            this.butClear.Size = new System.Drawing.Size(74, 28);
            this.butClear.TabIndex = 45;
            this.butClear.Text = "Clear";
            this.butClear.UseVisualStyleBackColor = true;
            this.butClear.Click += new System.EventHandler(this.butClear_Click);
            // 
            // cboAddress
            // 
            this.cboAddress.FormattingEnabled = true;
            this.cboAddress.Items.AddRange(new object[] {
            "8000",
            "8800",
            "9000",
            "9800",
            "a000",
            "a800",
            "b000",
            "b800"});
            this.cboAddress.Location = new System.Drawing.Point(286, 220);
            this.cboAddress.Name = "cboAddress";
            this.cboAddress.Size = new System.Drawing.Size(49, 21);
            this.cboAddress.TabIndex = 44;
            this.cboAddress.Text = "8000";
            // 
            // cboPage
            // 
            this.cboPage.FormattingEnabled = true;
            this.cboPage.Items.AddRange(new object[] {
            "e0",
            "fc",
            "fd",
            "fe",
            "ff"});
            this.cboPage.Location = new System.Drawing.Point(238, 220);
            this.cboPage.Name = "cboPage";
            this.cboPage.Size = new System.Drawing.Size(42, 21);
            this.cboPage.TabIndex = 43;
            this.cboPage.Text = "fc";
            // 
            // butWrite
            // 
            this.butWrite.Location = new System.Drawing.Point(238, 249);
            this.butWrite.Name = "butWrite";
            this.butWrite.Size = new System.Drawing.Size(48, 27);
            this.butWrite.TabIndex = 42;
            this.butWrite.Text = "Write";
            this.butWrite.UseVisualStyleBackColor = true;
            this.butWrite.Click += new System.EventHandler(this.butWrite_Click);
            // 
            // butErase
            // 
            this.butErase.Location = new System.Drawing.Point(110, 277);
            this.butErase.Name = "butErase";
            this.butErase.Size = new System.Drawing.Size(74, 28);
            this.butErase.TabIndex = 41;
            this.butErase.Text = "Erase";
            this.butErase.UseVisualStyleBackColor = true;
            this.butErase.Click += new System.EventHandler(this.butErase_Click);
            // 
            // pgbSend
            // 
            this.pgbSend.Location = new System.Drawing.Point(18, 244);
            this.pgbSend.Maximum = 10;
            this.pgbSend.Name = "pgbSend";
            this.pgbSend.Size = new System.Drawing.Size(190, 14);
            this.pgbSend.TabIndex = 40;
            this.pgbSend.Visible = false;
            // 
            // butRead
            // 
            this.butRead.Location = new System.Drawing.Point(100, 12);
            this.butRead.Name = "butRead";
            this.butRead.Size = new System.Drawing.Size(108, 27);
            this.butRead.TabIndex = 37;
            this.butRead.Text = "Read Unit";
            this.butRead.UseVisualStyleBackColor = true;
            this.butRead.Click += new System.EventHandler(this.butRead_Click);
            // 
            // lblChecksum
            // 
            this.lblChecksum.AutoSize = true;
            this.lblChecksum.Location = new System.Drawing.Point(15, 94);
            this.lblChecksum.Name = "lblChecksum";
            this.lblChecksum.Size = new System.Drawing.Size(57, 13);
            this.lblChecksum.TabIndex = 36;
            this.lblChecksum.Text = "Checksum";
            this.lblChecksum.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblVarCS
            // 
            this.lblVarCS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblVarCS.Location = new System.Drawing.Point(169, 92);
            this.lblVarCS.Name = "lblVarCS";
            this.lblVarCS.Size = new System.Drawing.Size(39, 17);
            this.lblVarCS.TabIndex = 35;
            this.lblVarCS.Text = "0000";
            this.lblVarCS.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblFileCS
            // 
            this.lblFileCS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFileCS.Location = new System.Drawing.Point(120, 92);
            this.lblFileCS.Name = "lblFileCS";
            this.lblFileCS.Size = new System.Drawing.Size(39, 17);
            this.lblFileCS.TabIndex = 34;
            this.lblFileCS.Text = "0000";
            this.lblFileCS.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVArMin
            // 
            this.lblVArMin.AutoSize = true;
            this.lblVArMin.Location = new System.Drawing.Point(173, 47);
            this.lblVArMin.Name = "lblVArMin";
            this.lblVArMin.Size = new System.Drawing.Size(26, 13);
            this.lblVArMin.TabIndex = 32;
            this.lblVArMin.Text = "Unit";
            this.lblVArMin.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(125, 47);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(23, 13);
            this.lblFile.TabIndex = 29;
            this.lblFile.Text = "File";
            this.lblFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // butExit
            // 
            this.butExit.Location = new System.Drawing.Point(110, 378);
            this.butExit.Name = "butExit";
            this.butExit.Size = new System.Drawing.Size(74, 28);
            this.butExit.TabIndex = 26;
            this.butExit.Text = "Exit";
            this.butExit.UseVisualStyleBackColor = true;
            this.butExit.Click += new System.EventHandler(this.butExit_Click);
            // 
            // butLoad
            // 
            this.butLoad.Location = new System.Drawing.Point(12, 12);
            this.butLoad.Name = "butLoad";
            this.butLoad.Size = new System.Drawing.Size(82, 27);
            this.butLoad.TabIndex = 25;
            this.butLoad.Text = "Load File";
            this.butLoad.UseVisualStyleBackColor = true;
            this.butLoad.Click += new System.EventHandler(this.butLoad_Click);
            // 
            // butVerify
            // 
            this.butVerify.Location = new System.Drawing.Point(287, 249);
            this.butVerify.Name = "butVerify";
            this.butVerify.Size = new System.Drawing.Size(48, 27);
            this.butVerify.TabIndex = 50;
            this.butVerify.Text = "Verify";
            this.butVerify.UseVisualStyleBackColor = true;
            this.butVerify.Click += new System.EventHandler(this.butVerify_Click);
            // 
            // dlgOpen
            // 
            this.dlgOpen.FileName = "openFileDialog1";
            // 
            // butReset
            // 
            this.butReset.Location = new System.Drawing.Point(30, 277);
            this.butReset.Name = "butReset";
            this.butReset.Size = new System.Drawing.Size(74, 28);
            this.butReset.TabIndex = 51;
            this.butReset.Text = "Reset";
            this.butReset.UseVisualStyleBackColor = true;
            this.butReset.Click += new System.EventHandler(this.butReset_Click);
            // 
            // butVerifyAll
            // 
            this.butVerifyAll.Location = new System.Drawing.Point(110, 310);
            this.butVerifyAll.Name = "butVerifyAll";
            this.butVerifyAll.Size = new System.Drawing.Size(74, 28);
            this.butVerifyAll.TabIndex = 52;
            this.butVerifyAll.Text = "Verify All";
            this.butVerifyAll.UseVisualStyleBackColor = true;
            this.butVerifyAll.Click += new System.EventHandler(this.butVerifyAll_Click);
            // 
            // lblHardware
            // 
            this.lblHardware.AutoSize = true;
            this.lblHardware.Location = new System.Drawing.Point(15, 169);
            this.lblHardware.Name = "lblHardware";
            this.lblHardware.Size = new System.Drawing.Size(94, 13);
            this.lblHardware.TabIndex = 53;
            this.lblHardware.Text = "Hardware Version:";
            // 
            // lblLoader
            // 
            this.lblLoader.AutoSize = true;
            this.lblLoader.Location = new System.Drawing.Point(15, 191);
            this.lblLoader.Name = "lblLoader";
            this.lblLoader.Size = new System.Drawing.Size(81, 13);
            this.lblLoader.TabIndex = 54;
            this.lblLoader.Text = "Loader Version:";
            // 
            // butVersions
            // 
            this.butVersions.Location = new System.Drawing.Point(110, 412);
            this.butVersions.Name = "butVersions";
            this.butVersions.Size = new System.Drawing.Size(74, 27);
            this.butVersions.TabIndex = 55;
            this.butVersions.Text = "Versions";
            this.butVersions.UseVisualStyleBackColor = true;
            this.butVersions.Click += new System.EventHandler(this.butVersions_Click);
            // 
            // lblQuePasa
            // 
            this.lblQuePasa.AutoSize = true;
            this.lblQuePasa.Location = new System.Drawing.Point(15, 219);
            this.lblQuePasa.Name = "lblQuePasa";
            this.lblQuePasa.Size = new System.Drawing.Size(43, 13);
            this.lblQuePasa.TabIndex = 56;
            this.lblQuePasa.Text = "Waiting";
            // 
            // butProgram
            // 
            this.butProgram.Enabled = false;
            this.butProgram.Location = new System.Drawing.Point(100, 130);
            this.butProgram.Name = "butProgram";
            this.butProgram.Size = new System.Drawing.Size(108, 27);
            this.butProgram.TabIndex = 57;
            this.butProgram.Text = "Program";
            this.butProgram.UseVisualStyleBackColor = true;
            this.butProgram.Click += new System.EventHandler(this.butProgram_Click);
            // 
            // lblFirmware
            // 
            this.lblFirmware.AutoSize = true;
            this.lblFirmware.Location = new System.Drawing.Point(15, 71);
            this.lblFirmware.Name = "lblFirmware";
            this.lblFirmware.Size = new System.Drawing.Size(87, 13);
            this.lblFirmware.TabIndex = 60;
            this.lblFirmware.Text = "Firmware Version";
            this.lblFirmware.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblVarVer
            // 
            this.lblVarVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblVarVer.Location = new System.Drawing.Point(169, 69);
            this.lblVarVer.Name = "lblVarVer";
            this.lblVarVer.Size = new System.Drawing.Size(39, 17);
            this.lblVarVer.TabIndex = 59;
            this.lblVarVer.Text = "0000";
            this.lblVarVer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblFileVer
            // 
            this.lblFileVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFileVer.Location = new System.Drawing.Point(120, 69);
            this.lblFileVer.Name = "lblFileVer";
            this.lblFileVer.Size = new System.Drawing.Size(39, 17);
            this.lblFileVer.TabIndex = 58;
            this.lblFileVer.Text = "0000";
            this.lblFileVer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // butHelp
            // 
            this.butHelp.Location = new System.Drawing.Point(12, 130);
            this.butHelp.Name = "butHelp";
            this.butHelp.Size = new System.Drawing.Size(82, 27);
            this.butHelp.TabIndex = 61;
            this.butHelp.Text = "Help";
            this.butHelp.UseVisualStyleBackColor = true;
            this.butHelp.Click += new System.EventHandler(this.butHelp_Click);
            // 
            // frmBoot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 268);
            this.Controls.Add(this.butHelp);
            this.Controls.Add(this.lblFirmware);
            this.Controls.Add(this.lblVarVer);
            this.Controls.Add(this.lblFileVer);
            this.Controls.Add(this.butProgram);
            this.Controls.Add(this.lblQuePasa);
            this.Controls.Add(this.butVersions);
            this.Controls.Add(this.lblLoader);
            this.Controls.Add(this.lblHardware);
            this.Controls.Add(this.butVerifyAll);
            this.Controls.Add(this.butReset);
            this.Controls.Add(this.butVerify);
            this.Controls.Add(this.butEnd);
            this.Controls.Add(this.butWriteAll);
            this.Controls.Add(this.lblIndex);
            this.Controls.Add(this.lblResponse);
            this.Controls.Add(this.butClear);
            this.Controls.Add(this.cboAddress);
            this.Controls.Add(this.cboPage);
            this.Controls.Add(this.butWrite);
            this.Controls.Add(this.butErase);
            this.Controls.Add(this.pgbSend);
            this.Controls.Add(this.butRead);
            this.Controls.Add(this.lblChecksum);
            this.Controls.Add(this.lblVarCS);
            this.Controls.Add(this.lblFileCS);
            this.Controls.Add(this.lblVArMin);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.butExit);
            this.Controls.Add(this.butLoad);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBoot";
            this.Text = "Zalteno Firmware Loader";
            this.Load += new System.EventHandler(this.frmBoot_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
