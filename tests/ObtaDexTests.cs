/*
 * Exercises the ObtaDex serial library end to end. Each test opens MasterStream or SlaveStream on
 * the radio devices Rig creates, sends commands or has a radio send hex frames, and then checks
 * return codes, the receive queues and the rows the CMD decoders build. The constructor restarts
 * both radios and Dispose stops them, so each test begins with closed ports and drained queues.
 * Replies arrive asynchronously, so tests wait with Rig.Pump or Thread.Sleep before reading. Frame
 * builds the ccff/ffcc wrapping the decoders expect, and Handles counts descriptors to show that
 * reopening releases the old port.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObtaDex;
using RadioStub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library's public calls, against the stand-in radios.
    /// </summary>
    public class ObtaDexTests : IDisposable
    {
        /// <summary>
        /// Rig starts the master radio with this address, so replies and expected rows contain it.
        /// </summary>
        const string A = "0013a20040a1b2c1";

        public ObtaDexTests() { Rig.StartRadios(); }
        public void Dispose() { Rig.StopRadios(); }

        static string Frame(string data)
        {
            // The length byte counts only the payload's hex pairs, as two lower-case digits:
            // Frame("1300") gives ccff021300ffcc. A payload over 255 bytes would widen this field
            // past two digits.
            return "ccff" + (data.Length / 2).ToString("x2") + data + "ffcc";
        }

        [DllImport("libc")] static extern int readlink(string path, byte[] buf, int size);

        static string Link(string path)
        {
            byte[] b = new byte[256];
            // readlink writes no terminator and returns -1 on failure, so only the first n bytes
            // are decoded, and a failed lookup yields an empty string.
            int n = readlink(path, b, b.Length);
            return n > 0 ? Encoding.ASCII.GetString(b, 0, n) : "";
        }

        /// <summary>
        /// Handles this process holds on the pty behind a device.
        /// </summary>
        static int Handles(string device)
        {
            string pts = Link(device);
            // Resolves the device link to its pty once, then counts the entries under
            // /proc/self/fd that point at that same target, which ties this helper to Linux.
            return Directory.GetFiles("/proc/self/fd").Count(f => Link(f) == pts);
        }

        [Fact]
        public void Open_ReturnsStatusCodes()
        {
            Assert.Equal(0, QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20));
            // The slave accepts the device name in upper case, the form GetTotalComNo lists it in.
            Assert.Equal(0, QZClass.SlaveStream.Open("/DEV/TTYACM1", 115200, 20));
            Assert.Equal(100, QZClass.MasterStream.Open("/dev/ttyNONE", 9600, 20));
            // A missing device opened by the slave at baud 1234 is expected to give 110, not the
            // master's 100.
            Assert.Equal(110, QZClass.SlaveStream.Open("/dev/ttyNONE", 1234, 20));
            // A plain file at a device-like path exists but cannot act as a serial port. Creating
            // it needs write access to /dev, and the finally block removes it even if an assertion
            // fails.
            File.WriteAllText("/dev/ttyACM9", "");
            try
            {
                // Cleared first, so the NotEqual check shows that this Open set the error text.
                QZClass.QZLastError = "";
                Assert.Equal(1000, QZClass.MasterStream.Open("/dev/ttyACM9", 9600, 20));
                Assert.NotEqual("", QZClass.QZLastError);
                Assert.Equal(1000, QZClass.SlaveStream.Open("/dev/ttyACM9", 9600, 20));
            }
            finally { File.Delete("/dev/ttyACM9"); }
            // opened again without close: the first port is closed, not left behind
            int n = Handles("/dev/ttyACM0");
            // n is taken before both opens. Two opens in a row must add only one handle, so the
            // second Open has to release the port the first one holds.
            QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20);
            QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20);
            Assert.Equal(n + 1, Handles("/dev/ttyACM0"));
        }

        [Fact]
        public void Send_FramesCommandsOnBothPorts()
        {
            QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20);
            QZClass.SlaveStream.Open("/dev/ttyACM1", 9600, 20);
            Assert.Equal(0, QZClass.MasterStream.SendQRCommand("1300"));
            // A non-hex payload is rejected with 10; send applies the same check to a whole raw
            // frame.
            Assert.Equal(10, QZClass.MasterStream.SendQRCommand("13zz"));
            Assert.Equal(10, QZClass.SlaveStream.send("ccff0113zzcc"));
            Assert.Equal(0, QZClass.SlaveStream.SendQRCommand("de" + A));
            // 0x66 and 0x67 put a one-byte length (03) before the ASCII hex of the text, 616263
            // for abc. 0x88 sends the hex with no length, as the expected Received lines show.
            Assert.Equal(0, QZClass.MasterStream.SendQRCommand0x66(A, "abc"));
            Assert.Equal(0, QZClass.MasterStream.SendQRCommand0x67(A, "abc"));
            Assert.Equal(0, QZClass.MasterStream.SendQRCommand0x88(A, "abc"));
            // The radios record payloads without the ccff, length and ffcc wrapping, and delivery
            // is asynchronous, so the test waits for all five before comparing.
            Assert.True(Rig.Pump(() => Rig.Master.Received.Count == 4 && Rig.Slave.Received.Count == 1));
            Assert.Equal(new[] { "1300", "66" + A + "03616263", "67" + A + "03616263", "88" + A + "616263" }, Rig.Master.Received);
            Assert.Equal("de" + A, Rig.Slave.Received[0]);
        }

        [Fact]
        public void Close_ThenSendAnswersOne()
        {
            QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20);
            QZClass.SlaveStream.Open("/dev/ttyACM1", 9600, 20);
            Assert.True(QZClass.MasterStream.close());
            Assert.True(QZClass.SlaveStream.close());
            Assert.Equal(1, QZClass.MasterStream.SendQRCommand("1300"));
            Assert.Equal(1, QZClass.SlaveStream.SendQRCommand("1300"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Receive_QueuesEachFrameOnce(bool master)
        {
            Radio peer = master ? Rig.Master : Rig.Slave;
            // Delegates pick the matching queue, so one body checks both the master and the slave
            // receive paths.
            Func<int> count = master ? (Func<int>)QZClass.MasterStreamData.Count : QZClass.SlaveStreamData.Count;
            Func<string> get = master ? (Func<string>)QZClass.MasterStreamData.Get : QZClass.SlaveStreamData.Get;
            Assert.Equal(0, master ? QZClass.MasterStream.Open(peer.Device, 9600, 20) : QZClass.SlaveStream.Open(peer.Device, 9600, 20));
            // Each payload is 10 bytes (1 + 8 + 1), so both frames begin ccff0a.
            string a = Frame("02" + A + "00"), b = Frame("dd" + A + "03");

            peer.Send(a);
            Assert.True(Rig.Pump(() => count() > 0));
            // The pause after the first entry shows that one write is not queued twice.
            Thread.Sleep(200);
            Assert.Equal(1, count());
            Assert.Equal(a, get());
            // An empty queue answers Get with the text EndOfData rather than null.
            Assert.Equal("EndOfData", get());
            // in two parts
            peer.Send(a.Substring(0, 12));
            // The first 12 characters are the ccff0a header, the command byte and two address
            // bytes. The pause forces the rest into a second read, which must still be joined into
            // one entry.
            Thread.Sleep(200);
            peer.Send(a.Substring(12));
            Assert.True(Rig.Pump(() => count() > 0));
            Assert.Equal(a, get());
            // two frames in one write
            peer.Send(a + b);
            Assert.True(Rig.Pump(() => count() == 2));
            Assert.Equal(a, get());
            Assert.Equal(b, get());
            // bytes before a header
            peer.Send("010203" + b);
            Assert.True(Rig.Pump(() => count() > 0));
            Assert.Equal(b, get());
            // The count stays 0 after the pause, so the leading 010203 bytes were dropped rather
            // than queued.
            Thread.Sleep(200);
            Assert.Equal(0, count());
        }

        [Fact]
        public void Decode_TableDecoders()
        {
            QZClass.MasterStream.Open("/dev/ttyACM0", 9600, 20);
            QZClass.MasterStream.SendQRCommand("1300");
            Assert.True(Rig.Pump(() => QZClass.MasterStreamData.Count() > 0));
            Assert.Equal(0, QZClass.CMD.QZ0x14(QZClass.MasterStreamData.Get()));
            Assert.Equal(1, QZClass.CMD.Count());
            // Each row is name, value, description. Row 0 holds the command in upper case, row 1
            // the address, and row 2 the PAN ID that Rig gave the master.
            string[][] rows = QZClass.CMD.Get();
            Assert.Equal(7, rows.Length);
            Assert.Equal(new[] { "14", "Get_Version_ACK", "" }, rows[0]);
            Assert.Equal(new[] { "Item_Add", A, "Item address" }, rows[1]);
            Assert.Equal("1a2b", rows[2][1]);
            Assert.Equal(new[] { "MCU_Type", "01", "PIC" }, rows[3]);
            Assert.Equal("2031", rows[6][1]);
            // the ACK row: 00 goes on, anything else stops there
            Assert.Equal(0, QZClass.CMD.QZ0x12(Frame("12" + A + "00" + "10" + "05")));
            Assert.Equal(5, QZClass.CMD.Get().Length);
            Assert.Equal(0, QZClass.CMD.QZ0x12(Frame("12" + A + "03" + "10" + "05")));
            rows = QZClass.CMD.Get();
            Assert.Equal(3, rows.Length);
            Assert.Equal(new[] { "ACK", "03", "64 bits address不吻合" }, rows[2]);
            // Descriptions come from each decoder's own table, so the same 03 code reads
            // differently under 0x0C than under 0x12.
            Assert.Equal(0, QZClass.CMD.QZ0x0C(Frame("0c" + A + "03" + "0b00000000")));
            Assert.Equal(new[] { new[] { "0C", "Get_Coor_ACK", "" }, new[] { "Coor_Add", A, "Coordinator address" }, new[] { "ACK", "03", "64 bits address not match" } }, QZClass.CMD.Get());
            // a length placeholder: P2 takes the row before it (bytes) as the length
            Assert.Equal(0, QZClass.CMD.QZ0x67(Frame("67" + A + A + "03" + "616263")));
            Assert.Equal(new[] { "data", "616263", "資料" }, QZClass.CMD.Get()[4]);
            // errors: no ccff/ffcc, length not hex, length disagrees
            Assert.Equal(1, QZClass.CMD.QZ0x14("00ff0114ffcc"));
            Assert.Equal(10, QZClass.CMD.QZ0x14("ccffzz14ffcc"));
            // ccff05 claims five bytes while only one follows, which gives 100.
            Assert.Equal(100, QZClass.CMD.QZ0x14("ccff0514ffcc"));
            // After a failed decode, Count is 0 and Get returns a single Null row instead of the
            // last good result.
            Assert.Equal(0, QZClass.CMD.Count());
            Assert.Equal(new[] { "Null", "No Data", "" }, QZClass.CMD.Get()[0]);
        }

        [Fact]
        public void Decode_V2Decoders()
        {
            const string P = "0013a20040a1b2c9";
            // Mode 00 reads as Auto Parent; the count byte 01 is followed by that many 8-byte
            // parent addresses, giving 7 fixed rows plus one.
            Assert.Equal(0, QZClass.CMD.QZ0x1EV2(Frame("1e" + A + "00" + "00" + "05" + "14" + "01" + P)));
            string[][] rows = QZClass.CMD.Get();
            Assert.Equal(8, rows.Length);
            Assert.Equal("Auto Parent", rows[3][2]);
            Assert.Equal(P, rows[7][1]);
            // Mode 01 adds a fixed parent address before the list, which moves P down to row 8.
            Assert.Equal(0, QZClass.CMD.QZ0x1EV2(Frame("1e" + A + "00" + "01" + "05" + "14" + "02" + A + P)));
            rows = QZClass.CMD.Get();
            Assert.Equal("Fix Parent", rows[3][2]);
            Assert.Equal(P, rows[8][1]);
            // Ten addresses give 7 + 10 = 17 rows.
            Assert.Equal(0, QZClass.CMD.QZ0x1EV2(Frame("1e" + A + "00" + "00" + "05" + "14" + "0a" + string.Concat(Enumerable.Repeat(P, 10)))));
            Assert.Equal(17, QZClass.CMD.Get().Length);
            // The length byte 0a promises ten bytes, but only nine follow.
            Assert.Equal(100, QZClass.CMD.QZ0x1EV2("ccff0a1e" + A + "ffcc"));

            // Code bytes are shown as table text, while the last byte stays raw hex.
            Assert.Equal(0, QZClass.CMD.QZ0x23V2(Frame("23" + A + "00" + "03" + "02" + "05" + "04" + "000000" + "0a")));
            rows = QZClass.CMD.Get();
            Assert.Equal(new[] { "100MS", "1 Minute", "200MS", "0a" }, new[] { rows[4][1], rows[5][1], rows[6][1], rows[7][1] });

            Assert.Equal(0, QZClass.CMD.QZ0x1aV2(Frame("1a" + A + "00" + "01" + P)));
            rows = QZClass.CMD.Get();
            Assert.Equal(new[] { "Action", "01", "Now Use" }, rows[3]);
            Assert.Equal(P, rows[4][1]);
            // A non-zero ACK keeps the later rows but leaves them blank, unlike the table
            // decoders, which cut the list at the ACK row.
            Assert.Equal(0, QZClass.CMD.QZ0x1aV2(Frame("1a" + A + "03")));
            Assert.Equal("", QZClass.CMD.Get()[3][0]);

            Assert.Equal(0, QZClass.CMD.QZ0x04V2(Frame("04" + A + "00" + "00" + "1a2b" + "0b" + "01")));
            rows = QZClass.CMD.Get();
            Assert.Equal(new[] { "1a2b", "0b", "Auto Scan Channel" }, new[] { rows[4][1], rows[5][1], rows[6][2] });
            Assert.Equal(0, QZClass.CMD.QZ0x04V2(Frame("04" + A + "05")));
            rows = QZClass.CMD.Get();
            Assert.Equal("Catch is not FixPar Data", rows[2][2]);
            Assert.Equal("", rows[4][0]);

            // This reply has no address after the command; the status byte after 00 decides
            // whether an item address follows.
            Assert.Equal(0, QZClass.CMD.QZ0x8BV2(Frame("8b" + "00" + "01" + A)));
            rows = QZClass.CMD.Get();
            Assert.Equal(new[] { "Item_Address", A, "Wakeup item address" }, rows[3]);
            Assert.Equal(0, QZClass.CMD.QZ0x8BV2(Frame("8b" + "00" + "00")));
            rows = QZClass.CMD.Get();
            Assert.Equal(3, rows.Length);
            Assert.Equal("Command aldready send out", rows[2][2]);
            Assert.Equal(0, QZClass.CMD.QZ0x8BV2(Frame("8b" + "00" + "02")));
            // Status 02 must still fill every row.
            Assert.DoesNotContain(null, QZClass.CMD.Get());
        }

        [Fact]
        public void ListPorts_HoldsTheRadiosUpperCased()
        {
            // Port names are listed upper-cased, so the match uses /DEV/TTYACM0.
            Assert.Contains("/DEV/TTYACM0", QZClass.Mise.GetTotalComNo());
        }
    }
}
