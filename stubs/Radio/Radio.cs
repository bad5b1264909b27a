/*
 * Stand-in for the Zigbee radio module, not part of the program: no radio is on this machine.
 * Each Radio opens a pseudo-terminal, links its slave side as the given device (/dev/ttyACMn) and
 * as the upper-cased name the program opens (/DEV/TTYACMn), reads command frames
 * (cc ff LL <command> <data> ff cc) and answers each from its own state. A command addressed to
 * another radio's address answers status 03 and changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RadioStub
{
    public class Radio
    {
        #region libc
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int read(int fd, byte[] buf, int count);
        [DllImport("libc")] static extern int write(int fd, byte[] buf, int count);
        [DllImport("libc")] static extern int symlink(string target, string linkpath);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern int poll(ref PollFd fds, int nfds, int timeout);
        struct PollFd { public int fd; public short events, revents; }
        const int O_RDWR = 2, O_NOCTTY = 0x100;
        #endregion

        #region state
        public string Device, Address, PanId, Partner = "0000000000000000";
        public int Channel, Baud = 3, Parity, Wiring;
        public string Ack = "00", Encry = "00", EncryKey = "0000", CheckTime = "0000", LowRSSI = "00", HighRSSI = "00";
        public string MCUType = "01", Version = "02", Behave = "09", ReleaseVersion = "2031", BuildVersion = "05";
        /// <summary>
        /// Every command received, as lower-case hex from the command byte to the last data byte.
        /// </summary>
        public List<string> Received = new List<string>();
        int gMaster, gSlave;
        volatile bool gRunning = true;
        #endregion

        public Radio(string device, string address, string panId, int channel)
        {
            Device = device;
            Address = address.ToLower();
            PanId = panId.ToLower();
            Channel = channel;
            gMaster = posix_openpt(O_RDWR | O_NOCTTY);
            if (gMaster < 0 || grantpt(gMaster) != 0 || unlockpt(gMaster) != 0)
                throw new IOException("posix_openpt failed: " + Marshal.GetLastWin32Error());
            string pts = Marshal.PtrToStringAnsi(ptsname(gMaster));
            // Holding the slave side open keeps the pty up between the program's opens; raw mode
            // passes every byte through unchanged.
            gSlave = open(pts, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(gSlave, termios);
            cfmakeraw(termios);
            tcsetattr(gSlave, 0, termios);
            foreach (string link in new string[] { device, device.ToUpper() })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(link));
                File.Delete(link);
                symlink(pts, link);
            }
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Removes the links and closes the pty.
        /// </summary>
        public void Stop()
        {
            gRunning = false;
            File.Delete(Device);
            File.Delete(Device.ToUpper());
        }

        private void Listen()
        {
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[256];
            PollFd pfd = new PollFd { fd = gMaster, events = 1 };
            while (gRunning)
            {
                if (poll(ref pfd, 1, 50) <= 0) continue;
                int n = read(gMaster, buf, buf.Length);
                if (n <= 0) { Thread.Sleep(50); continue; }
                for (int i = 0; i < n; i++) rx.Add(buf[i]);
                // Drop bytes before a header, then take each whole frame.
                while (rx.Count >= 3)
                {
                    if (rx[0] != 0xcc || rx[1] != 0xff) { rx.RemoveAt(0); continue; }
                    int len = rx[2];
                    if (rx.Count < len + 5) break;
                    if (rx[len + 3] == 0xff && rx[len + 4] == 0xcc)
                    {
                        string cmd = string.Empty;
                        for (int i = 3; i < len + 3; i++) cmd += rx[i].ToString("x2");
                        rx.RemoveRange(0, len + 5);
                        lock (Received) Received.Add(cmd);
                        Answer(cmd);
                    }
                    else rx.RemoveAt(0);
                }
            }
            close(gSlave);
            close(gMaster);
        }

        private static int Hex(string s) { return int.Parse(s, NumberStyles.HexNumber); }

        private void Answer(string cmd)
        {
            // Offsets below are in hex characters of cmd, which starts at the command byte.
            switch (cmd.Substring(0, 2))
            {
                case "13":
                    Reply("14" + Address + PanId + MCUType + Version + Behave + ReleaseVersion + "00" + BuildVersion);
                    break;
                case "de":
                    Reply("df" + Address + Status(cmd, 2) + Baud.ToString("x2") + Parity.ToString("x2") + Wiring.ToString("x2"));
                    break;
                case "03":
                    Reply("04" + Address + Status(cmd, 2) + "00" + PanId + Channel.ToString("x2") + "00");
                    break;
                case "01":
                    // 01 address 0002 PAN ID channel 00
                    if (Status(cmd, 2) == "00")
                    {
                        PanId = cmd.Substring(22, 4);
                        Channel = Hex(cmd.Substring(26, 2));
                        Console.WriteLine("{0}: PAN ID {1}, channel {2:x2}", Device, PanId, Channel);
                    }
                    Reply("02" + Address + Status(cmd, 2));
                    break;
                case "dc":
                    // dc address baud parity wiring
                    if (Status(cmd, 2) == "00")
                    {
                        Baud = Hex(cmd.Substring(18, 2));
                        Parity = Hex(cmd.Substring(20, 2));
                        Wiring = Hex(cmd.Substring(22, 2));
                        Console.WriteLine("{0}: RS232 baud {1}, parity {2}, wiring {3}", Device, Baud, Parity, Wiring);
                    }
                    Reply("dd" + Address + Status(cmd, 2));
                    break;
                case "d0":
                    // d0 sub-code version address [0001 ACK encryption key check-time low high]
                    if (cmd.Substring(2, 2) == "02" && Status(cmd, 6) == "00")
                    {
                        Ack = cmd.Substring(26, 2);
                        Encry = cmd.Substring(28, 2);
                        EncryKey = cmd.Substring(30, 4);
                        CheckTime = cmd.Substring(34, 4);
                        LowRSSI = cmd.Substring(38, 2);
                        HighRSSI = cmd.Substring(40, 2);
                        Console.WriteLine("{0}: link ACK {1}, encryption {2}, key {3}, check time {4}, RSSI {5}..{6}", Device, Ack, Encry, EncryKey, CheckTime, LowRSSI, HighRSSI);
                    }
                    Reply("d1" + (cmd.Substring(2, 2) == "00" ? "01" : "03") + cmd.Substring(4, 2) + Address + Status(cmd, 6) + "0001" + Ack + Encry + EncryKey + CheckTime + LowRSSI + HighRSSI);
                    break;
                case "d2":
                    // d2 02 version own-address partner-address
                    if (Status(cmd, 6) == "00")
                    {
                        Partner = cmd.Substring(22, 16);
                        Console.WriteLine("{0}: partner {1}", Device, Partner);
                    }
                    Reply("d303" + cmd.Substring(4, 2) + Address + Status(cmd, 6));
                    break;
            }
        }

        /// <summary>
        /// "00" when the 16 hex characters at pos are this radio's address, else "03".
        /// </summary>
        private string Status(string cmd, int pos)
        {
            return cmd.Length >= pos + 16 && cmd.Substring(pos, 16) == Address ? "00" : "03";
        }

        private void Reply(string data)
        {
            Send("ccff" + (data.Length / 2).ToString("x2") + data + "ffcc");
        }

        /// <summary>
        /// Writes the bytes of a hex string to the port as they are.
        /// </summary>
        public void Send(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)Hex(hex.Substring(i * 2, 2));
            write(gMaster, bytes, bytes.Length);
        }

        /// <summary>
        /// Starts the radios named on the command line, four words each: device, address, PAN ID
        /// and channel (hex), then runs until it is killed.
        /// </summary>
        static void Main(string[] args)
        {
            for (int i = 0; i + 3 < args.Length; i += 4)
            {
                Radio r = new Radio(args[i], args[i + 1], args[i + 2], Hex(args[i + 3]));
                Console.WriteLine("{0}: radio {1}, PAN ID {2}, channel {3:x2}", r.Device, r.Address, r.PanId, r.Channel);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
