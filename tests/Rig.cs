using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using ObtaDex;
using QRSetuptools;
using RadioStub;
using Timer = System.Windows.Forms.Timer;

// Form1 and QZClass keep static state, and the radios sit on fixed device names.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test helpers: two stand-in radios, a Form1 as a new process would start it, and answers to
    /// the message boxes it shows.
    /// </summary>
    static class Rig
    {
        public static Radio Master, Slave;
        static Timer gAnswer;

        /// <summary>
        /// Master on /dev/ttyACM0 and slave on /dev/ttyACM1, with different PAN IDs and channels;
        /// both ports closed, both receive queues empty and no message box answered.
        /// </summary>
        public static void StartRadios()
        {
            StopRadios();
            Master = new Radio("/dev/ttyACM0", "0013a20040a1b2c1", "1a2b", 0x0b);
            Slave = new Radio("/dev/ttyACM1", "0013a20040a1b2c2", "3c4d", 0x0f);
        }

        public static void StopRadios()
        {
            if (gAnswer != null) gAnswer.Dispose();
            QZClass.MasterStream.close();
            QZClass.SlaveStream.close();
            if (Master != null) { Master.Stop(); Slave.Stop(); }
            Thread.Sleep(100);
            while (QZClass.MasterStreamData.Count() > 0) QZClass.MasterStreamData.Get();
            while (QZClass.SlaveStreamData.Count() > 0) QZClass.SlaveStreamData.Get();
        }

        public static string R(string name)
        {
            return new ResourceManager("QRSetuptools.Properties.Resources", typeof(Form1).Assembly).GetString(name);
        }

        /// <summary>
        /// Runs the message loop until done() holds (true) or 10 s pass (false).
        /// </summary>
        public static bool Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            Pump(() => DateTime.Now > end);
        }

        public static bool Got(Radio r, string prefix)
        {
            lock (r.Received) return r.Received.Exists(c => c.StartsWith(prefix));
        }

        /// <summary>
        /// Shows a Form1 with fresh first-stage controls and timers, with cmd.ini holding the
        /// given lines (no lines: no cmd.ini).
        /// </summary>
        public static Form1 NewForm(params string[] cmdIni)
        {
            Form1.SetupTimer2.Dispose();
            Form1.SendCommand.Dispose();
            Form1.SetupTimer2 = new Timer();
            Form1.SendCommand = new Timer();
            Form1.Step1Button1 = new Button();
            Form1.Step1Button2 = new Button();
            Form1.Step1ComboBox1 = new ComboBox();
            Form1.Step1ComboBox2 = new ComboBox();
            Form1.Step2Module1 = new Button();
            Form1.Step2Module2 = new Button();
            Form1.PBB = new PictureBox[5];
            File.Delete("cmd.ini");
            if (cmdIni.Length > 0) File.WriteAllLines("cmd.ini", cmdIni);
            Form1 f = new Form1();
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>
        /// A new Form1 whose connect button has been pressed.
        /// </summary>
        public static Form1 Connect(params string[] cmdIni)
        {
            Form1 f = NewForm(cmdIni);
            Form1.Step1Button1.PerformClick();
            return f;
        }

        /// <summary>
        /// From now on answers each message box with the button of that text, and records
        /// "caption|message" of each box.
        /// </summary>
        public static List<string> Answer(string button)
        {
            List<string> seen = new List<string>();
            if (gAnswer != null) gAnswer.Dispose();
            gAnswer = new Timer { Interval = 50 };
            gAnswer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms)
                {
                    if (box.GetType().Name != "MessageBoxForm" || !box.Visible) continue;
                    BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance;
                    seen.Add(box.Text + "|" + box.GetType().GetField("msgbox_text", bf).GetValue(box));
                    foreach (Button b in (Button[])box.GetType().GetField("buttons", bf).GetValue(box))
                        if (b != null && b.Text.Replace("&", "") == button) b.PerformClick();
                    return;
                }
            };
            gAnswer.Start();
            return seen;
        }
    }
}
