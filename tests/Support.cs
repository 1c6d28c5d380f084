using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]   // one link, one unit

namespace vmBoot.Tests
{
    /// <summary>
    /// The form as the start builds and shows it (its Load opens the link), with its private
    /// methods and controls reached as its buttons reach them.
    /// </summary>
    public class Shown : IDisposable
    {
        public readonly frmBoot form = new frmBoot();
        public readonly List<string> messages = new List<string>();

        public Shown()
        {
            form.Show();
        }

        public void Dispose()
        {
            ftdi.zClose();
            form.Dispose();
        }

        public object Call(string name, params object[] args)
        {
            MethodInfo m = typeof(frmBoot).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance,
                null, args.Select(a => a.GetType()).ToArray(), null);
            return m.Invoke(form, args);
        }

        public void Click(string handler)
        {
            Call(handler, form, EventArgs.Empty);
        }

        public Control Get(string name)
        {
            return (Control)typeof(frmBoot).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Runs a job, closing each message box it opens and keeping its text (Mono's message
        /// box is a form that holds the text in msgbox_text).
        /// </summary>
        public void Answering(Action job)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                {
                    messages.Add((string)box.GetType().GetField("msgbox_text",
                        BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// A firmware file: header TESTUNIT, version 8.47 at page 0xfc, a few bytes at 0xe0.
        /// </summary>
        public static string Firmware()
        {
            return Write(Rec('0', 0, 0, 0x54, 0x45, 0x53, 0x54, 0x55, 0x4e, 0x49, 0x54, 0, 0x20),
                Rec('2', 0xfc, 0x80, 0x00, 0x03, 0x4f, 0x11, 0x22),
                Rec('2', 0xe0, 0x90, 0x00, 0xa5, 0x5a),
                Rec('5', 0, 2),
                Rec('9', 0, 0));
        }

        /// <summary>
        /// An S-record line of the type, with its length byte and checksum.
        /// </summary>
        public static string Rec(char type, params byte[] body)
        {
            var all = new List<byte> { (byte)(body.Length + 1) };
            all.AddRange(body);
            all.Add((byte)~all.Sum(b => b));
            return "S" + type + string.Concat(all.Select(b => b.ToString("X2")));
        }

        public static string Write(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
