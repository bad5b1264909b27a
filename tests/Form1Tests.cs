/*
 * xUnit tests drive Form1 through its static controls against two Radio instances, one for the
 * master column and one for the slave. xUnit builds a new instance for each test, so every test
 * starts its own radios. Message boxes are answered with the text passed to Rig.Answer and
 * recorded as title|text, which is how errors and viewer contents are checked. Rig.Pump waits for
 * a condition and reports whether it came true. In the paired control arrays, index 0 is the
 * master column and index 1 the slave.
 */
using System;
using System.IO;
using System.Linq;
using ObtaDex;
using QRSetuptools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The wizard's jobs, through Form1 as Program runs it, against two stand-in radios.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// The radios start first, so both device links exist before any form lists ports.
        /// </summary>
        public Form1Tests() { Rig.StartRadios(); }

        public void Dispose()
        {
            // Deleting cmd.ini keeps one test's settings from reaching the next test's form.
            File.Delete("cmd.ini");
            Rig.StopRadios();
        }

        [Fact]
        public void Start_ListsPortsAndAppliesCmdIni()
        {
            using (Form1 f = Rig.NewForm("encrykey=0x12ab", "CHECKTIME=0x01AB", "LOWRSSI=0x1G", "DATAACK=0x02", "ENCRY=0x00", "SHOWDEF=0x00"))
            {
                // The expected list is sorted with the current culture, the order both combo boxes
                // must show. The first two entries are preselected as master and slave, so at
                // least two ports must exist.
                string[] ports = QZClass.Mise.GetTotalComNo().OrderBy(p => p, StringComparer.CurrentCulture).ToArray();
                Assert.Equal(Rig.R("FormTitleRS232"), f.Text);
                Assert.Equal(ports, Form1.Step1ComboBox1.Items.Cast<string>());
                Assert.Equal(ports, Form1.Step1ComboBox2.Items.Cast<string>());
                Assert.Equal(ports[0], Form1.Step1ComboBox1.Text);
                Assert.Equal(ports[1], Form1.Step1ComboBox2.Text);
                // Keys and values are matched regardless of case: encrykey=0x12ab is stored as
                // 12AB, and ENCRY=0x00 replaces its preset.
                Assert.Equal("12AB", f.gStrEncryKey[0]);
                Assert.Equal("01AB", f.gStrCheckTime[0]);
                Assert.Equal("00", f.gStrEncry[0]);
                // Rejected by CheckStringNumber, and a flag other than 00 and 01: presets stay.
                Assert.Equal("14", f.gStrLowRSSI[0]);
                Assert.Equal("01", f.gStrACK[0]);
                // SHOWDEF=0x00 removes the defaults viewer button.
                Assert.True(Form1.Step1Button2.IsDisposed);
            }
        }

        [Fact]
        public void Connect_BuildsStageTwoAndQueriesBothRadios()
        {
            using (Rig.Connect())
            {
                // The stage-one button is disposed once stage two is built, and each radio must
                // then receive a 13 version query.
                Assert.True(Form1.Step1Button1.IsDisposed);
                Assert.NotNull(Form1.Step2TextBox[1, 1]);
                Assert.True(Rig.Pump(() => Rig.Got(Rig.Master, "13") && Rig.Got(Rig.Slave, "13")));
            }
        }

        [Fact]
        public void Connect_PortThatCannotOpen_StaysOnStageOne()
        {
            // A regular file rather than a terminal, so opening it as a serial port fails; finally
            // removes it even when an assertion throws.
            File.WriteAllText("/dev/ttyACM9", "");
            try
            {
                var seen = Rig.Answer("OK");
                using (Rig.NewForm())
                {
                    Form1.Step1ComboBox1.SelectedItem = "/DEV/TTYACM9";
                    Form1.Step1Button1.PerformClick();
                    Assert.True(Rig.Pump(() => seen.Count > 0));
                    Assert.NotEqual("", QZClass.QZLastError);
                    // The error box carries QZLastError, which must be non-empty, and the
                    // stage-one button survives so another port can be picked.
                    Assert.Equal(Rig.R("ErrorTitle") + "|" + QZClass.QZLastError, seen[0]);
                    Assert.False(Form1.Step1Button1.IsDisposed);
                }
            }
            finally { File.Delete("/dev/ttyACM9"); }
        }

        [Fact]
        public void Read_FillsBothColumnsAndTurnsToSetup()
        {
            // The slave's values differ from the master's defaults (3, 0, 0), so mixed-up columns
            // show. 3/0/0 must read 9600, None, 3Pin and 8/2/1 must read 115200, Odd, 9Pin.
            Rig.Slave.Baud = 8;
            Rig.Slave.Parity = 2;
            Rig.Slave.Wiring = 1;
            using (Rig.Connect())
            {
                // setup is offered only once every value it writes has been read
                Assert.True(Rig.Pump(() => Form1.Step2Button[0].Text == Rig.R("Step2Button1Master")));
                Assert.Equal("0013a20040a1b2c1", Form1.Step2TextBox[0, 0].Text);
                Assert.Equal("0013a20040a1b2c2", Form1.Step2TextBox[1, 0].Text);
                Assert.Equal("1a2b", Form1.Step2TextBox[0, 1].Text);
                Assert.Equal("3c4d", Form1.Step2TextBox[1, 1].Text);
                // Each radio's channel number is shown as two hex digits followed by a frequency
                // label.
                Assert.Equal("0B-2460MHz", Form1.Step2Combobox[0, 0].Text);
                Assert.Equal("0F-2480MHz", Form1.Step2Combobox[1, 0].Text);
                Assert.Equal(new[] { "9600", "None", "3Pin" }, new[] { Form1.Step2Combobox[0, 1].Text, Form1.Step2Combobox[0, 2].Text, Form1.Step2Combobox[0, 3].Text });
                Assert.Equal(new[] { "115200", "Odd", "9Pin" }, new[] { Form1.Step2Combobox[1, 1].Text, Form1.Step2Combobox[1, 2].Text, Form1.Step2Combobox[1, 3].Text });
            }
        }

        [Fact]
        public void ReRead_AfterVersionError_QueriesBothAgain()
        {
            // A release version of 1990 makes the master's 14 reply fail the version check, and
            // the message names module 1.
            Rig.Master.ReleaseVersion = "1990";
            var seen = Rig.Answer("OK");
            using (Rig.Connect())
            {
                Assert.True(Rig.Pump(() => seen.Count > 0));
                Assert.Equal(Rig.R("strVersionErrorTitle") + "|" + Rig.R("strVersionError1") + "1" + Rig.R("strVersionError2"), seen[0]);
                // Extra time lets any remaining replies arrive; the button must still offer a
                // fresh read rather than setup.
                Rig.Pump(500);
                Assert.Equal(Rig.R("Step2Button1ReadData"), Form1.Step2Button[0].Text);

                Rig.Master.ReleaseVersion = "2031";
                // Clearing Received means the version queries checked below can only come from the
                // re-read click.
                Rig.Master.Received.Clear();
                Rig.Slave.Received.Clear();
                Form1.Step2Button[0].PerformClick();
                Assert.True(Rig.Pump(() => Rig.Got(Rig.Master, "13") && Rig.Got(Rig.Slave, "13")));
                Assert.True(Rig.Pump(() => Form1.Step2Button[0].Text == Rig.R("Step2Button1Master")));
            }
        }

        [Fact]
        public void Setup_BadPanIdOrNo_SendsNothing()
        {
            using (Rig.Connect())
            {
                Assert.True(Rig.Pump(() => Form1.Step2Button[0].Text == Rig.R("Step2Button1Master") && Form1.Step2Combobox[1, 0].Text != ""));
                var seen = Rig.Answer("OK");
                // Three characters fail the PAN ID length check, which is the first message shown.
                Form1.Step2TextBox[1, 1].Text = "1a2";
                Form1.Step2Button[0].PerformClick();
                Assert.True(Rig.Pump(() => seen.Count > 0));
                Assert.Equal(Rig.R("ErrorTitle") + "|" + Rig.R("Step2ErrorPanidLenth"), seen[0]);

                seen = Rig.Answer("No");
                // Four hex digits pass the length check, but the columns still differ in PAN ID
                // (1a2b, 9999) and channel (0B, 0F), so one question lists both. Answering No must
                // leave both radios without an 01 command and PBB[0] unset.
                Form1.Step2TextBox[1, 1].Text = "9999";
                Form1.Step2Button[0].PerformClick();
                Assert.True(Rig.Pump(() => seen.Count > 0));
                Assert.Equal(Rig.R("ErrorTitle") + "|" + Rig.R("Step2ErrorPanid") + Environment.NewLine + Rig.R("Step2ErrorChannel"), seen[0]);
                Rig.Pump(300);
                Assert.False(Rig.Got(Rig.Master, "01") || Rig.Got(Rig.Slave, "01"));
                Assert.Null(Form1.PBB[0]);
            }
        }

        [Fact]
        public void Setup_PairsBothRadios()
        {
            using (Rig.Connect("ENCRYKEY=0x1234"))
            {
                Assert.True(Rig.Pump(() => Form1.Step2Button[0].Text == Rig.R("Step2Button1Master") && Form1.Step2Combobox[1, 3].Text != ""));
                // The slave PAN ID is typed in upper case and must reach both radios as 1a2b; both
                // columns get the same list indices.
                Form1.Step2TextBox[1, 1].Text = "1A2B";
                for (int i = 0; i < 2; i++)
                {
                    Form1.Step2Combobox[i, 0].SelectedIndex = 13;
                    Form1.Step2Combobox[i, 1].SelectedIndex = 5;
                    Form1.Step2Combobox[i, 2].SelectedIndex = 2;
                    Form1.Step2Combobox[i, 3].SelectedIndex = 2;
                }
                Form1.Step2Button[0].PerformClick();
                // Waits for PBB[4] to exist; PBB[1] to PBB[4] must then be children of PBB[0] at
                // these left offsets.
                Assert.True(Rig.Pump(() => Form1.PBB[4] != null));
                Assert.Equal(new[] { 0, 113, 227, 340 }, Form1.PBB.Skip(1).Select(p => p.Parent == Form1.PBB[0] ? p.Left : -1));
                Assert.Equal("1a2b", Rig.Master.PanId);
                Assert.Equal("1a2b", Rig.Slave.PanId);
                // Each radio's partner is set to the other's address.
                Assert.Equal("0013a20040a1b2c2", Rig.Master.Partner);
                Assert.Equal("0013a20040a1b2c1", Rig.Slave.Partner);
                foreach (var r in new[] { Rig.Master, Rig.Slave })
                {
                    // Channel index 13 arrives as channel 0x0c and baud index 5 as Baud 5; parity
                    // index 2 and wiring index 2 each arrive as 1.
                    Assert.Equal(new[] { 0x0c, 5, 1, 1 }, new[] { r.Channel, r.Baud, r.Parity, r.Wiring });
                    // Link settings turn ACK and encryption on (01), carry the key 1234 from
                    // cmd.ini, and set the check time and both RSSI bounds.
                    Assert.Equal("01 01 1234 01f4 14 1e", string.Join(" ", r.Ack, r.Encry, r.EncryKey, r.CheckTime, r.LowRSSI, r.HighRSSI));
                }
            }
        }

        [Fact]
        public void Viewers_ShowPresetsAndEachModule()
        {
            // Distinct keys and a distinct slave release version show whether each viewer reads
            // its own radio rather than the presets.
            Rig.Master.EncryKey = "abcd";
            Rig.Slave.EncryKey = "5678";
            Rig.Slave.ReleaseVersion = "2039";
            var seen = Rig.Answer("OK");
            using (Rig.NewForm("SHOWDEF=0x01", "ENCRYKEY=0x1234"))
            {
                // With SHOWDEF=0x01 the defaults button stays, and its box lists the cmd.ini key
                // 1234, one value per line.
                Form1.Step1Button2.PerformClick();
                Assert.True(Rig.Pump(() => seen.Count == 1));
                Assert.StartsWith(Rig.R("strDefTitle") + "|", seen[0]);
                Assert.Contains(Rig.R("strEncryKey") + "1234\n", seen[0]);

                Form1.Step1Button1.PerformClick();
                // The module buttons appear only after connecting; each opens one box, giving
                // three boxes in all.
                Assert.True(Rig.Pump(() => Form1.Step2Module1.Visible && Form1.Step2Module2.Visible));
                Form1.Step2Module1.PerformClick();
                Form1.Step2Module2.PerformClick();
                Assert.True(Rig.Pump(() => seen.Count == 3));
                Assert.StartsWith(Rig.R("strM1Title") + "|", seen[1]);
                // Module 1 shows the master (release 2031, key abcd) and module 2 the slave (2039,
                // 5678).
                Assert.Contains("ReleaseVersion = 2031\n", seen[1]);
                Assert.Contains(Rig.R("strEncryKey") + "abcd\n", seen[1]);
                Assert.StartsWith(Rig.R("strM2Title") + "|", seen[2]);
                Assert.Contains("ReleaseVersion = 2039\n", seen[2]);
                Assert.Contains(Rig.R("strEncryKey") + "5678\n", seen[2]);
            }
        }

        [Fact]
        public void Close_ClosesTheForm()
        {
            using (Form1 f = Rig.Connect())
            {
                // Clicking the second stage-two button must dispose the form.
                Form1.Step2Button[1].PerformClick();
                Assert.True(Rig.Pump(() => f.IsDisposed));
            }
        }
    }
}
