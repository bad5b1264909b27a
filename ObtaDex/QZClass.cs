/*
 * Drives two serial links to radio modules that use a framed hex protocol, and turns received
 * frames into labelled rows. Outgoing commands are given as hex text, wrapped as "ccff", a
 * one-byte payload length, the payload and "ffcc", and written as raw bytes. Incoming bytes are
 * appended as lowercase hex text to a per-port buffer, either by the port's DataReceived event or
 * by a periodic timer tick, and that tick cuts complete frames out of the buffer into a per-port
 * queue drained by MasterStreamData.Get or SlaveStreamData.Get. A caller hands such a frame to a
 * CMD decoder, which fills the shared CMDDefine layout or builds rows directly and enqueues a
 * string[][] on CMDQ for CMD.Get. All state is static, and each port's timer object doubles as the
 * lock for that port's receive buffer and frame queue.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace ObtaDex
{
    /// <summary>
    /// Pure static container: the nested classes reach its private static fields directly, so the
    /// two ports, their buffers and all three queues are shared by the whole process.
    /// </summary>
    public class QZClass
    {
        #region "Internal Use Variable"
        public static string QZ_Version="0.0.1";
        public static string QZ_Date="20080423";
        /// <summary>
        /// Set only by the catch in MasterStream.Open to the exception message; nothing clears it
        /// when a later Open succeeds, so it may describe an older failure.
        /// </summary>
        public static string QZLastError = "";
        /// <summary>
        /// 命令集
        /// (1)命令名稱.開始位置
        /// (2)命令名稱.長度.多少個字元
        /// (3)命令名稱.備註.說明
        /// </summary>
        static string[] CMDDefine = new string[20];
        /// <summary>
        /// MasterStream.Open replaces this with a fresh SerialPort on each call, and
        /// MasterStream.close disposes it.
        /// </summary>
        static SerialPort QZMasterSerial=new SerialPort();
        /// <summary>
        /// Unlike the master port, this one object is reused by every SlaveStream.Open;
        /// SlaveStream.close closes it without disposing it.
        /// </summary>
        static SerialPort QZSlaveSerial = new SerialPort();
        /// <summary>
        /// Its Elapsed handler pulls pending bytes and cuts frames out of QZMasterSerialBuffer. The
        /// same object is the lock taken by the master receive handler, the tick handler and
        /// MasterStreamData.Get, so the buffer and ZBQ are never changed by two of them at once.
        /// </summary>
        static System.Timers.Timer QZMasterSerialDecoderData = new System.Timers.Timer();
        /// <summary>
        /// Slave counterpart of the master timer: ticks the slave frame cutter and serves as the
        /// lock for QZSlaveSerialBuffer and ZBQ2.
        /// </summary>
        static System.Timers.Timer QZSlaveSerialDecoderData = new System.Timers.Timer();
        /// <summary>
        /// Complete master frames as hex text, from the leading "ccff" through the trailing "ffcc",
        /// in the order they were cut from the buffer.
        /// </summary>
        static Queue<string> ZBQ = new Queue<string>();
        /// <summary>
        /// Slave frames as hex text; unlike ZBQ, entries are queued on the trailer alone, without a
        /// length check.
        /// </summary>
        static Queue<string> ZBQ2 = new Queue<string>();
        /// <summary>
        /// Decoded commands, each a jagged array of rows [name, raw hex value, description]; row 0
        /// is [command code, command name, ""] or its V2 equivalent.
        /// </summary>
        static Queue<string[][]> CMDQ = new Queue<string[][]>();
        /// <summary>
        /// Received master bytes not yet consumed, two lowercase hex characters per byte, so 0x0C
        /// arrives as "0c".
        /// </summary>
        static string QZMasterSerialBuffer = string.Empty;
        static string QZSlaveSerialBuffer = string.Empty;
        /// <summary>
        /// Ack texts for the V2 decoders, indexed by the ack code: 00 gives "Success", 01 an empty
        /// string, 02 to 05 the remaining entries; a code above 05 falls outside the array.
        /// </summary>
        static string[] ACKV2 = {
                                    "Success", "", "Input Message Error", "64Bit Address not match", "Catch in use", "Catch is not FixPar Data"
                                };
        #endregion
        #region "Stream  handler" 
        /// <summary>
        /// 主串列埠處理常式集
        /// </summary>
        public class MasterStream
        {
            /// <summary>
            /// 開啓主串列埠
            /// </summary>
            /// <param name="ComNo">串列埠編號</param>
            /// <param name="BaudRate">鮑率 9600</param>
            /// <param name="UpdateRate">更新頻率 5000</param>
            /// <returns></returns>
            public static int Open(string ComNo, int BaudRate, int UpdateRate)
            {
                // The result is a sum of error flags: 10 for a baud rate outside the list below,
                // 100 for a port name the system does not list, 1000 when setting up or opening
                // the port throws. An unlisted port asked for 1000 baud therefore returns 110, and
                // 0 means the port is open.
                int r = 0;
                bool PortListed = false;
                // Only these nine rates pass; any other value adds 10 but checking goes on, so the
                // port name is still tested and both flags can appear together.
                switch (BaudRate)
                {
                    case 1200:
                    case 2400:
                    case 4800:
                    case 9600:
                    case 19200:
                    case 38400:
                    case 56000:
                    case 57600:
                    case 115200:
                        break;
                    default:
                        r += 10;
                        break;
                }
                
                // Port names come from the Visual Basic runtime's port list; both sides are
                // upper-cased, so "com3" matches "COM3".
                Microsoft.VisualBasic.Devices.Computer c = new Microsoft.VisualBasic.Devices.Computer();
                for (int i = 0; i < c.Ports.SerialPortNames.Count; i++) {

                    if (ComNo.ToUpper() == c.Ports.SerialPortNames[i].ToUpper()) PortListed = true; 
                }
                if (!PortListed) { r += 100; }
                // Nothing is touched unless both checks passed, so a bad rate or name leaves an
                // already open port and its timer running as they were.
                if (r == 0)
                {
                    try
                    {
                        //判斷有使用嗎? 如果有則關閉手動
                        if (QZMasterSerial.IsOpen) { QZMasterSerial.Close(); }
                        // A new SerialPort is built on each call, so the DataReceived handler
                        // added below lands once on this fresh object instead of piling up on the
                        // old one.
                        QZMasterSerial = new SerialPort();
                        //開啓下一個
                        QZMasterSerialDecoderData.Interval = UpdateRate;
                        // The timer starts before the port opens, so it keeps ticking even if Open
                        // below throws; its handler only reads while the port is open. An
                        // UpdateRate of zero or less makes the Interval setter above throw, which
                        // ends in the catch as 1000.
                        QZMasterSerialDecoderData.Enabled = true;
                        // Removing before adding keeps exactly one Elapsed subscription on this
                        // long-lived timer however often Open is called.
                        QZMasterSerialDecoderData.Elapsed -= new System.Timers.ElapsedEventHandler(QZMasterSerialDecoderData_Elapsed);
                        QZMasterSerialDecoderData.Elapsed += new System.Timers.ElapsedEventHandler(QZMasterSerialDecoderData_Elapsed);
                        QZMasterSerial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(QZMasterSerial_DataReceived);
                        QZMasterSerial.BaudRate = BaudRate;
                        QZMasterSerial.PortName = ComNo;

                        // Open throws if the port is in use or missing; the catch adds 1000 and
                        // keeps the message in QZLastError.
                        QZMasterSerial.Open();
                    }
                    catch (Exception ex)
                    {
                        r += 1000;
                        QZLastError = ex.Message;
                    }

                }
                return r;
            }
            /// <summary>
            /// The tick handler also calls this with null arguments while already holding the lock;
            /// Monitor locks are re-entrant, so the nested lock does not block that thread.
            /// </summary>
            private static void QZMasterSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
            {
                //SerialData, 事件與計時器不同時讀取
                lock (QZMasterSerialDecoderData)
                {
                    int BusyLen = 0;
                    // BytesToRead is sampled once; bytes arriving after this are left for the next
                    // event or tick, and the buffer only ever grows here.
                    BusyLen=QZMasterSerial.BytesToRead;
                    byte[] ReadData = new byte[BusyLen];
                    QZMasterSerial.Read(ReadData, 0, BusyLen);
                    // Each byte becomes exactly two lowercase hex digits, which keeps character
                    // offsets in the buffer at twice the byte offsets that the frame decoders rely
                    // on.
                    for (int DataPointer = 0; DataPointer < BusyLen; DataPointer++) QZMasterSerialBuffer += string.Format("{0:x2}", ReadData[DataPointer]);
                }
             }
            /// <summary>
            /// CTS旗標
            /// </summary>
            /// <returns></returns>
            public static bool GetCTS()
            {
                 // Reads the clear-to-send line of the master port; SerialPort throws when this is
                 // read on a closed port.
                 return QZMasterSerial.CtsHolding;
            }
            /// <summary>
            /// 關閉主串列埠
            /// </summary>
            /// <returns></returns>
            public static bool close()
            {
                // Returns true when the timer stopped and the port closed and disposed without an
                // exception; after this only a new MasterStream.Open makes the port usable again.
                bool r = false;
                try
                {
                    QZMasterSerialDecoderData.Enabled = false;
                    QZMasterSerial.Close();
                    QZMasterSerial.Dispose();
                    GC.Collect();
                    r = true;
                }
                catch { r = false; }
                return r;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR指令</param>
            /// <returns></returns>
            public static int send(string cmd)
            {
                // Converts hex text two characters at a time, so "ccff02" becomes 0xCC 0xFF 0x02
                // and an odd final character is ignored. Returns 0 when written, 1 when the port
                // is closed (nothing is converted), 10 when a pair is not hex or Write throws.
                string Temp;
                byte[] CMDString = new byte[cmd.Length / 2];
                int Success = 0;
                try
                {
                    if (QZMasterSerial.IsOpen)
                    {
                        for (int i = 0; i < cmd.Length / 2; i++)
                        {
                            Temp = cmd.Substring(i * 2, 2);
                            CMDString[i] = Convert.ToByte(Temp, 16);
                        }
                        QZMasterSerial.Write(CMDString, 0, CMDString.Length);
                    }
                    else {Success=1; }
                }
                catch
                {
                    Success += 10;
                }
                return Success;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR指令</param>
            /// <returns></returns>
            public static int SendQRCommand(string cmd)
            {
                // Wraps the payload as "ccff", its byte count in two hex digits, the payload and
                // "ffcc". For payload "0102" this sends "ccff020102ffcc", seven bytes, and returns
                // send's code.
                return send("ccff" + string.Format("{0:x2}", cmd.Length / 2) + cmd + "ffcc");
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR 72 指令</param>
            /// <param name="data">Asc2字串，長度務必小於30</param>
            /// <returns></returns>
            public static int SendQRCommand0x67(string cmd, string data)
            {
                // Size is payload bytes plus data characters plus 7: two header bytes, the length
                // byte, the 0x67 code, the data length byte and two trailer bytes. For a 16-digit
                // cmd (8 bytes) and data "AB" that is 8+2+7 = 17 bytes.
                byte[] CMDString = new byte[(cmd.Length /2) + (data.Length) + 7];
                string Temp = string.Empty;
                string CMDEnd = "ffcc";
                int CMDStringPosition = 0;
                //準備命令值
                cmd = "67" + cmd;
                //準備明文長度
                cmd = "ccff" + string.Format("{0:x2}", (cmd.Length / 2) + (data.Length) + 1) + cmd + string.Format("{0:x2}", data.Length);
                // The length byte counts the code, cmd bytes, the data length byte and the data.
                // In the example cmd already holds "67" plus 8 bytes, so it is 9+2+1 = 12, written
                // "0c", and the bytes so far are cc ff 0c 67, the 8 cmd bytes, then 02.
                for (int i = 0; i < cmd.Length / 2; i++)
                {
                    Temp = cmd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                //塞入明文
                for (int i = 0; i < data.Length; i++)
                {
                    // Each data character is cast straight to a byte, so only its low eight bits
                    // are sent and the data is not hex-encoded: "A" goes out as 0x41.
                    CMDString[CMDStringPosition] = (byte)data[i];
                    CMDStringPosition++;
                }

                // The trailer pair is appended last and exactly fills the array, since the size
                // above counted it.
                for (int i = 0; i < CMDEnd.Length / 2; i++)
                {
                    Temp = CMDEnd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                // No IsOpen check or try block here, unlike send, so a closed port or a non-hex
                // cmd pair throws to the caller; when it returns, the value is 0.
                QZMasterSerial.Write(CMDString, 0, CMDString.Length);
                return 0;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR 66 指令</param>
            /// <param name="data">Asc2字串，長度務必小於30</param>
            /// <returns></returns>
            public static int SendQRCommand0x66(string cmd, string data)
            {
                // Same layout as SendQRCommand0x67 with code 0x66. With an empty cmd and data "x"
                // the size is 0+1+7 = 8 and the length byte 1+1+1 = 3, giving cc ff 03 66 01 78 ff
                // cc.
                byte[] CMDString = new byte[(cmd.Length / 2) + (data.Length) + 7];
                string Temp = string.Empty;
                string CMDEnd = "ffcc";
                int CMDStringPosition = 0;
                //準備命令值
                cmd = "66" + cmd;
                //準備明文長度
                cmd = "ccff" + string.Format("{0:x2}", (cmd.Length / 2) + (data.Length) + 1) + cmd + string.Format("{0:x2}", data.Length);
                for (int i = 0; i < cmd.Length / 2; i++)
                {
                    Temp = cmd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                //塞入明文
                for (int i = 0; i < data.Length; i++)
                {
                    CMDString[CMDStringPosition] = (byte)data[i];
                    CMDStringPosition++;
                }

                for (int i = 0; i < CMDEnd.Length / 2; i++)
                {
                    Temp = CMDEnd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                // Like SendQRCommand0x67, exceptions from conversion or Write go to the caller.
                QZMasterSerial.Write(CMDString, 0, CMDString.Length);
                return 0;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR 88 指令</param>
            /// <param name="data">Asc2字串，長度務必小於30</param>
            /// <returns></returns>
            public static int SendQRCommand0x88(string cmd, string data)
            {
                // There is no data length byte, so the size is cmd bytes plus data plus 6 and the
                // length byte counts only the 0x88 code, cmd bytes and data. For an 8-byte cmd and
                // data "AB": length 9+2 = 11 ("0b"), total 8+2+6 = 16 bytes.
                byte[] CMDString = new byte[(cmd.Length / 2) + (data.Length) + 6];
                string Temp = string.Empty;
                string CMDEnd = "ffcc";
                int CMDStringPosition = 0;
                //準備命令值
                cmd = "88" + cmd;
                //準備明文長度
                cmd = "ccff" + string.Format("{0:x2}", (cmd.Length / 2) + (data.Length)) + cmd;
                for (int i = 0; i < cmd.Length / 2; i++)
                {
                    Temp = cmd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                //塞入明文
                for (int i = 0; i < data.Length; i++)
                {
                    CMDString[CMDStringPosition] = (byte)data[i];
                    CMDStringPosition++;
                }

                for (int i = 0; i < CMDEnd.Length / 2; i++)
                {
                    Temp = CMDEnd.Substring(i * 2, 2);
                    CMDString[CMDStringPosition] = Convert.ToByte(Temp, 16);
                    CMDStringPosition++;
                }
                // Writes without an IsOpen check, so a closed port throws to the caller.
                QZMasterSerial.Write(CMDString, 0, CMDString.Length);
                return 0;
            }
            /// <summary>
            /// Runs on each timer tick and moves complete frames from QZMasterSerialBuffer into
            /// ZBQ, leaving partial data in the buffer for later ticks.
            /// </summary>
            static void QZMasterSerialDecoderData_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                //與接收同鎖, 緩衝區不同時改寫
                lock (QZMasterSerialDecoderData)
                {
                    //Mono 不觸發 DataReceived, 由計時器收取
                    if (QZMasterSerial.IsOpen && QZMasterSerial.BytesToRead > 0) QZMasterSerial_DataReceived(null, null);
                    // The capture group makes Split keep each "ccff" as its own element, so
                    // "ccff020102ffcc" splits into "", "ccff" and "020102ffcc".
                    Regex regex = new Regex("(ccff)");
                    string[] myStrings = regex.Split(QZMasterSerialBuffer);
                    string SendCMD = string.Empty;
                    // A "ccff" element is glued onto the next element in the else branch below, so
                    // when that next element is examined it starts with the header and its length
                    // equals the characters it spans in the buffer.
                    for (int i = 0; i < myStrings.Length; i++)
                    {
                        if ((myStrings[i] != "ccff"))
                        {//尋找命令標頭
                            // Pieces of four characters or fewer, such as the empty piece before a
                            // leading header, are passed over and stay in the buffer.
                            if (myStrings[i].Length - 4 > 0)
                            {
                                // A piece counts as a frame if it ends in "ffcc" or is longer than
                                // 10 characters, 10 being the size of a frame with an empty
                                // payload. Any other piece that is not the last is cut from the
                                // front of the buffer; the last one is kept since it may still be
                                // growing.
                                if ((myStrings[i].Substring(myStrings[i].Length - 4, 4) == "ffcc") || myStrings[i].Length > 10)
                                {
                                    int Buffersize = 0;
                                    // Characters 4 and 5 hold the payload length in hex, and a
                                    // whole frame spans length*2 + 10 characters. For
                                    // "ccff020102ffcc" that is 2*2+10 = 14, the piece's full
                                    // length.
                                    Buffersize = int.Parse(myStrings[i].Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier) * 2 + 10;
                                    SendCMD = myStrings[i];
                                    // A piece shorter than its declared size was cut early, by a
                                    // "ccff" inside the payload or by data still arriving, so all
                                    // later pieces are appended to try to reach the full size.
                                    if (Buffersize > myStrings[i].Length)
                                    {
                                        for (int j = 1; j < myStrings.Length - i; j++) { SendCMD = SendCMD + myStrings[i + j]; }
                                    }

                                    // Too few characters so far means the frame is incomplete;
                                    // nothing is removed and a later tick retries with more data.
                                    if (SendCMD.Length >= Buffersize)
                                    {
                                        // Only a frame whose four characters before the declared
                                        // end are "ffcc" is queued; otherwise the same span is
                                        // still removed below without being queued.
                                        if (SendCMD.Substring(Buffersize - 4, 4) == "ffcc") { ZBQ.Enqueue(SendCMD.Substring(0, Buffersize)); }
                                        // The frame text is only hex digits, so as a pattern it
                                        // matches itself literally. Keeping the last Split piece
                                        // drops everything up to and including the last occurrence
                                        // of that text; in the example the buffer becomes "".
                                        Regex r = new Regex(SendCMD.Substring(0, Buffersize));
                                        string[] r1 = r.Split(QZMasterSerialBuffer);
                                        QZMasterSerialBuffer = r1[r1.Length - 1];

                                    }

                                }
                                else { if (i + 1 != myStrings.Length) { QZMasterSerialBuffer = QZMasterSerialBuffer.Substring(myStrings[i].Length, QZMasterSerialBuffer.Length - myStrings[i].Length); } }
                            }
                        }
                        else
                        {
                            // Merges the header into the following piece; a trailing "ccff" with
                            // nothing after it is skipped and stays in the buffer for the next
                            // tick.
                            if (myStrings.Length > i + 1) { myStrings[i + 1] = myStrings[i] + myStrings[i + 1]; }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 副串列埠處理常式集
        /// </summary>
        public class SlaveStream
        {
            /// <summary>
            /// 開啓次串列埠
            /// </summary>
            /// <param name="ComNo">串列埠編號</param>
            /// <param name="BaudRate">鮑率 9600</param>
            /// <param name="UpdateRate">更新頻率 5000</param>
            /// <returns></returns>
            public static int Open(string ComNo, int BaudRate, int UpdateRate)
            {
                // Same checks and result codes as MasterStream.Open: 10 for a bad rate, 100 for an
                // unlisted name, 1000 for a failure while opening; here the exception message is
                // not kept.
                int r = 0;
                bool PortListed = false;
                switch (BaudRate)
                {
                    case 1200:
                    case 2400:
                    case 4800:
                    case 9600:
                    case 19200:
                    case 38400:
                    case 56000:
                    case 57600:
                    case 115200:
                        break;
                    default:
                        r += 10;
                        break;
                }
                
                Microsoft.VisualBasic.Devices.Computer c = new Microsoft.VisualBasic.Devices.Computer();
                for (int i = 0; i < c.Ports.SerialPortNames.Count; i++) {

                    if (ComNo.ToUpper() == c.Ports.SerialPortNames[i].ToUpper()) PortListed = true; 
                }
                
                
                
                if (!PortListed) { r += 100; }
                // The port object is not replaced, so an open port is closed and then reopened
                // with the new settings.
                if (r == 0)
                {
                    try
                    {
                        //判斷有使用嗎? 如果有則關閉手動
                        if (QZSlaveSerial.IsOpen) { QZSlaveSerial.Close(); }
                        //開啓下一個
                        QZSlaveSerialDecoderData.Interval = UpdateRate;
                        // The timer runs even if Open below fails; an UpdateRate of zero or less
                        // makes the Interval setter above throw and yields 1000.
                        QZSlaveSerialDecoderData.Enabled = true;
                        QZSlaveSerialDecoderData.Elapsed -= new System.Timers.ElapsedEventHandler(QZSlaveSerialDecoderData_Elapsed);
                        QZSlaveSerialDecoderData.Elapsed += new System.Timers.ElapsedEventHandler(QZSlaveSerialDecoderData_Elapsed);
                        // Because the same SerialPort is reused across calls, the handler is
                        // removed before being added so it stays subscribed once.
                        QZSlaveSerial.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(QZSlaveSerial_DataReceived);
                        QZSlaveSerial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(QZSlaveSerial_DataReceived);
                        QZSlaveSerial.BaudRate = BaudRate;
                        QZSlaveSerial.PortName = ComNo;

                        QZSlaveSerial.Open();
                    }
                    catch
                    {
                        r += 1000;
                    }

                }
                return r;
            }
            /// <summary>
            /// Same work as the master receive handler, appending lowercase hex pairs to
            /// QZSlaveSerialBuffer under the slave timer lock.
            /// </summary>
            private static void QZSlaveSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
            {
                //SerialData, 事件與計時器不同時讀取
                lock (QZSlaveSerialDecoderData)
                {
                    int BusyLen = 0;
                    BusyLen = QZSlaveSerial.BytesToRead;
                    byte[] ReadData = new byte[BusyLen];
                    QZSlaveSerial.Read(ReadData, 0, BusyLen);
                    for (int DataPointer = 0; DataPointer < BusyLen; DataPointer++) QZSlaveSerialBuffer += string.Format("{0:x2}", ReadData[DataPointer]);
                }
            }
            /// <summary>
            /// 關閉次串列埠
            /// </summary>
            /// <returns></returns>
            public static bool close()
            {
                // Stops the timer and closes the port but keeps the object, so a later
                // SlaveStream.Open reopens the same instance; returns false only if Close throws.
                bool r = false;
                try
                {
                    QZSlaveSerialDecoderData.Enabled = false;
                    QZSlaveSerial.Close();
                    r = true;
                }
                catch { r = false; }
                return r;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR指令</param>
            /// <returns></returns>
            public static int send(string cmd)
            {
                // Same conversion and codes as MasterStream.send: 0 written, 1 port closed, 10 on
                // a conversion or write exception.
                string Temp;
                byte[] CMDString = new byte[cmd.Length / 2];
                int Success = 0;

                try
                {
                    if (QZSlaveSerial.IsOpen)
                    {
                        for (int i = 0; i < cmd.Length / 2; i++)
                        {
                            Temp = cmd.Substring(i * 2, 2);
                            CMDString[i] = Convert.ToByte(Temp, 16);
                        }
                        QZSlaveSerial.Write(CMDString, 0, CMDString.Length);
                    }
                    else { Success = 1; }
                }
                catch
                {
                    Success += 10;
                }
                return Success;
            }
            /// <summary>
            /// 送出QR格式命令
            /// </summary>
            /// <param name="cmd">htexstring型式的QR指令</param>
            /// <returns></returns>
            public static int SendQRCommand(string cmd)
            {
                // Frames the payload as "ccff", its byte count, the payload and "ffcc", then sends
                // it through send on the slave port and returns send's code.
                return send("ccff" + string.Format("{0:x2}", cmd.Length / 2) + cmd + "ffcc");
            }
            /// <summary>
            /// Simpler than the master frame cutter: it trusts the "ffcc" trailer alone and never
            /// reads the declared length.
            /// </summary>
            static void QZSlaveSerialDecoderData_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                // With the timer disabled no further tick is raised while this one parses; it is
                // switched back on at the end.
                QZSlaveSerialDecoderData.Enabled = false;
                //與接收同鎖, 緩衝區不同時改寫
                lock (QZSlaveSerialDecoderData)
                {
                    //Mono 不觸發 DataReceived, 由計時器收取
                    if (QZSlaveSerial.IsOpen && QZSlaveSerial.BytesToRead > 0) QZSlaveSerial_DataReceived(null, null);
                    Regex regex = new Regex("(ccff)");
                    string[] myStrings = regex.Split(QZSlaveSerialBuffer);
                    for (int i = 0; i < myStrings.Length; i++)
                    {
                        if ((myStrings[i] != "ccff"))
                        {//尋找命令標頭
                            if (myStrings[i].Length - 4 > 0)
                            {
                                // Any piece ending in "ffcc" is queued whole, so a "ccff" inside a
                                // payload yields two separate queue entries, and that many
                                // characters are cut from the front of the buffer.
                                if ((myStrings[i].Substring(myStrings[i].Length - 4, 4) == "ffcc"))
                                {
                                    QZSlaveSerialBuffer = QZSlaveSerialBuffer.Substring(myStrings[i].Length, QZSlaveSerialBuffer.Length - myStrings[i].Length);
                                    ZBQ2.Enqueue(myStrings[i]);
                                }
                                else { if (i + 1 != myStrings.Length) { QZSlaveSerialBuffer = QZSlaveSerialBuffer.Substring(myStrings[i].Length, QZSlaveSerialBuffer.Length - myStrings[i].Length); } }
                            }
                        }
                        else
                        {
                            // Merges the header into the following piece, as in the master cutter.
                            if (myStrings.Length > i + 1) { myStrings[i + 1] = myStrings[i] + myStrings[i + 1]; }
                        }
                    }
                }
                QZSlaveSerialDecoderData.Enabled = true;
            }
        }
        /// <summary>
        /// 主串列埠資料處理常式
        /// </summary>
        public class MasterStreamData
        {
            /// <summary>
            /// 取得一筆資料
            /// </summary>
            /// <returns></returns>
            public static string Get()
            {
                // Returns the oldest master frame, or the text "EndOfData" when none is queued, so
                // callers compare with that marker rather than test for null.
                lock (QZMasterSerialDecoderData) { if (ZBQ.Count > 0) return ZBQ.Dequeue();else return "EndOfData"; }
            }
            /// <summary>
            /// 資料數
            /// </summary>
            /// <returns></returns>
            public static int Count()
            {
                // Read without the lock, so the value can change before a following Get.
                return ZBQ.Count;
            }
        }
        /// <summary>
        /// Slave counterpart of MasterStreamData, reading ZBQ2 under the slave timer lock with the
        /// same "EndOfData" marker.
        /// </summary>
        public class SlaveStreamData
        {
            /// <summary>
            /// 取得一筆資料
            /// </summary>
            /// <returns></returns>
            public static string Get()
            {
                lock (QZSlaveSerialDecoderData)
                {
                    if (ZBQ2.Count > 0)
                    {
                        return ZBQ2.Dequeue();
                    }
                    else
                    {
                        return "EndOfData";
                    }
                }
            }
            /// <summary>
            /// 資料數
            /// </summary>
            /// <returns></returns>
            public static int Count()
            {
                // Read without the lock, like MasterStreamData.Count.
                return ZBQ2.Count;
            }
        }
        #endregion
        /// <summary>
        /// 命令解碼
        /// </summary>
        public class CMD
        {
            #region "For V2"
            /// <summary>
            /// Each V1 decoder writes its layout into CMDDefine and then calls DecodeCMD. Entry 0
            /// reads count,name,ack index,code; here two fields follow and an ack index of -1 means
            /// no field stops decoding early.
            /// </summary>
            public static int QZ0x02V2(string CMDString)
            {
                QZClass.CMDDefine[0] = "2,Set_ZigBee_ACK,-1,02";
                QZClass.CMDDefine[1] = "Item_Add,0,16,Target 64Bits address";
                QZClass.CMDDefine[2] = "ACK,16,2,Status!00@Success!01@Input Error!03@64 bits address not match!04@Catch already in use!05@64 bits address is not FixPar Data";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x06 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x06(string CMDString)
            {
                // Field offsets count hex characters after the command code, so Item_add at 0
                // covers the 16 characters (8 bytes) starting at frame character 8.
                QZClass.CMDDefine[0] = "2,Set_Device_ACK(0x06),-1,06";
                QZClass.CMDDefine[1] = "Item_add,0,16,裝置64bits Address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x08 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x08(string CMDString)
            {
                // Six fields with no ack index, so when the length checks pass all seven rows,
                // header included, are produced whatever the ack value.
                QZClass.CMDDefine[0] = "6,Get_Device_ACK (0x08),-1,08";
                QZClass.CMDDefine[1] = "Device_Add,0,16,Device address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "LEACHType,18,2,Router Type:!00@一般的Device!01@CH";
                QZClass.CMDDefine[4] = "MoveType,20,2,模組種類!00@固定模組!01@移動模組";
                QZClass.CMDDefine[5] = "PowerMode,22,2,電源模式!00@使用市電!01@使用電池";
                QZClass.CMDDefine[6] = "Sleep_Mode,24,2,是否與許進入休眠!00@允許進入休眠!01@不允許進入休眠";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x08 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x08V2(string CMDString)
            {
                // Eleven fields; Outside_Number at offset 34 takes 16 characters, so the payload
                // must reach frame character 58 or that row gets DecodeCMD's fixed error text.
                QZClass.CMDDefine[0] = "11,Get_Device_ACK (0x08),-1,08";
                QZClass.CMDDefine[1] = "Device_Add,0,16,Device address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "LEACHType,18,2,Router Type:!00@一般的Device!01@CH";
                QZClass.CMDDefine[4] = "MoveType,20,2,模組種類!00@固定模組!01@移動模組";
                QZClass.CMDDefine[5] = "PowerMode,22,2,電源模式!00@使用市電!01@使用電池";
                QZClass.CMDDefine[6] = "Sleep_Mode,24,2,是否與許進入休眠!00@允許進入休眠!01@不允許進入休眠";
                QZClass.CMDDefine[7] = "ShowLED,26,2,On board LED function!00@Off!01@ON";
                QZClass.CMDDefine[8] = "LED Type,28,2,LED Type:!00@Get RF and flash once!01@Always ON after module get network";
                QZClass.CMDDefine[9] = "EXTWAKE,30,2,Ext wake up pin!00@Disable!01@Enable";
                QZClass.CMDDefine[10] = "EXTWakeTIme,32,2,The time of wake up after ext wake interrupt on";
                QZClass.CMDDefine[11] = "Outside_Number,34,16,Ext number";

                return DecodeCMD(CMDString);
            }            
            /// <summary>
            /// 解碼 0x0A 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x0A(string CMDString)
            {
                // Two fields, no early stop: header, Coordinator address and ack row.
                QZClass.CMDDefine[0] = "2,Set_Coor_ACK(0x0A),-1,0A";
                QZClass.CMDDefine[1] = "Item_add,0,16,Coordinator Address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x0C 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x0C(string CMDString)
            {
                // Ack index 1 points at CMDDefine[2], the ACK field: when its value is not "00"
                // decoding stops after it and the result has three rows (header, Coor_Add, ACK).
                QZClass.CMDDefine[0] = "7,Get_Coor_ACK,1,0C";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,Status!00@Success!01@Input Error!03@64 bits address not match!04@Catch already in use!05@64 bits address is not FixPar Data";
                QZClass.CMDDefine[3] = "Channel,18,2,預設工作Channel";
                QZClass.CMDDefine[4] = "RouterType,20,2,Router Type!00@Routing Table模式!01@LEACH模式";
                QZClass.CMDDefine[5] = "ConfirmType,22,2,!00@採用PANID認證方式，只接受相同的PANID!01@採用64 bits address認證方式";
                QZClass.CMDDefine[6] = "OutsideCheck,24,2,!00@Coordinator使用內部認證!01@Coordinator使用外部認證";
                QZClass.CMDDefine[7] = "MapType,26,2,!00@使用64 bits addrss作為對應編號!01@使用外部模組編號作為對應編號";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x0C 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x0CV2(string CMDString)
            {
                // Nine fields with no early stop; the Encryption map lists codes 00 to 07.
                QZClass.CMDDefine[0] = "9,Get_Coor_ACK (0x08),-1,0C";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,Status!00@Success!01@Input Error!03@64 bits address not match!04@Catch already in use!05@64 bits address is not FixPar Data";
                QZClass.CMDDefine[3] = "RountingType,18,2,Routing Table";
                QZClass.CMDDefine[4] = "ConfirmType,20,2,!00@PANID!01@64 bits address";
                QZClass.CMDDefine[5] = "OutsideCheck,22,2,!00@Disable!01@Enable";
                QZClass.CMDDefine[6] = "MapType,24,2,!00@64 bits addrss!01@Outside number";
                QZClass.CMDDefine[7] = "ShowLED,26,2,!00@Enable!01@Disable";
                QZClass.CMDDefine[8] = "LEDType,28,2,!00@Get RF and Flash!01@Alway on after get network";
                QZClass.CMDDefine[9] = "Encryption,30,2,!00@Disable!01@AES-CTR!02@AES-CCM-128!03@AES-CCM-64!04@AES-CCM-32!05@AES-CBC-MAC-128!06@AES-CBC-MAC-64!07@AES-CBC-MAC-32";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x0E 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x0E(string CMDString)
            {
                // With only two fields the early stop on a non-00 ack gives the same three rows as
                // a full decode.
                QZClass.CMDDefine[0] = "2,Set_64_ACK,1,0E";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x10 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x10(string CMDString)
            {
                // When the ack is "00" the rows go on to Count, Pos and one 16-character address;
                // otherwise they end at the ack.
                QZClass.CMDDefine[0] = "5,Get_64_ACK (0x10),1,10";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Count,18,2,數量";
                QZClass.CMDDefine[4] = "Pos,20,2,64bits address的位置";
                QZClass.CMDDefine[5] = "64_Add,22,16,64bits address";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x12 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x12(string CMDString)
            {
                // Ack "00" adds Max_Size and Store_Size, one byte each; any other ack ends the
                // rows there.
                QZClass.CMDDefine[0] = "4,Get_64_Size_ACK,1,12";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Max_Size,18,2,最大可儲存大小";
                QZClass.CMDDefine[4] = "Store_Size,20,2,已用空間";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x16 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x16(string CMDString)
            {
                // Two fields, no early stop.
                QZClass.CMDDefine[0] = "2,Del_64_ACK,-1,16";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x18 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x18(string CMDString)
            {
                // Two fields; the ack map here has no texts for codes 04 and 05, so those leave
                // the description null.
                QZClass.CMDDefine[0] = "2,Set_FixPar_ACK,-1,18";
                QZClass.CMDDefine[1] = "Item_Add,0,16,修改目標原始的 address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x18 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x18V2(string CMDString)
            {
                // Same offsets as QZ0x18; only the ack texts differ and cover codes 04 and 05.
                QZClass.CMDDefine[0] = "2,Set_FixPar_ACK,-1,18";
                QZClass.CMDDefine[1] = "Item_Add,0,16,修改目標原始的 address";
                QZClass.CMDDefine[2] = "ACK,16,2,Status!00@Success!01@Input Error!03@64 bits address not match!04@Catch already in use!05@64 bits address is not FixPar Data";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x1C 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x1C(string CMDString)
            {
                // Two fields, no early stop.
                QZClass.CMDDefine[0] = "2,Set_Network_ACK,-1,1C";
                QZClass.CMDDefine[1] = "Item_Add,0,16,模組64bits address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x1E 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x1E(string CMDString)
            {
                // The count is written "09" and int.Parse reads it as 9. The ACK entry has no '!',
                // so its whole text becomes the description whatever the value.
                QZClass.CMDDefine[0] = "09,Get_Network_ACK,-1,1E";
                QZClass.CMDDefine[1] = "Item_Add,0,16,模組64bits address";
                QZClass.CMDDefine[2] = "ACK,16,2,00:正常 01:格式錯誤 03:64 bits address不吻合";
                QZClass.CMDDefine[3] = "Auto_Parent,18,2,是否只使用預設的Parent而不主動找尋!00@使用預設!01@主動找尋";
                QZClass.CMDDefine[4] = "Channel,20,2,預設Channel";
                QZClass.CMDDefine[5] = "Scan_Channel,22,2,!00@不掃描Channel!01@掃描Channel";
                QZClass.CMDDefine[6] = "Parent_Check,24,2,確認Parent存活的時間間隔，單位分鐘";
                QZClass.CMDDefine[7] = "MinRSSI,26,2,可接受RSSI的最小強度";
                QZClass.CMDDefine[8] = "Parent_Count,28,2,Parent處理指令數量";
                QZClass.CMDDefine[9] = "Parent_Add,30,16,Parent 64its address";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x21 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x21(string CMDString)
            {
                // Two fields, no early stop.
                QZClass.CMDDefine[0] = "2,Set_PowerSaving_ACK,-1,21";
                QZClass.CMDDefine[1] = "Item_Add,0,16,模組64bits address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x23 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x23(string CMDString)
            {
                // Ten fields with ack index 1; Wakeup_Time maps codes 00 to 08, and an unlisted
                // code leaves that row's description null.
                QZClass.CMDDefine[0] = "10,Get_PowerSaving_ACK,1,23";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator Address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "SleepSend,18,2,睡眠指令送出次數";
                QZClass.CMDDefine[4] = "SleepSend_Diff,20,2,睡眠指令送出間隔單位秒";
                QZClass.CMDDefine[5] = "Wakeup_Time,22,2,!00@不進入睡眠!01@不自動醒來!02@5秒!03@10秒!04@30秒!05@1分鐘!06@3分鐘!07@5分鐘!08@10分鐘";
                QZClass.CMDDefine[6] = "Wakeup_Keep,24,2,保持醒的時間單位50ms";
                QZClass.CMDDefine[7] = "AliveCheck_Step,26,2,檢查存活的時間間隔";
                QZClass.CMDDefine[8] = "AliveCheck_Uint,28,2,!00@秒!01@分!02@10分";
                QZClass.CMDDefine[9] = "AliveCheck_Time,30,2,存活檢查預計時間單位分";
                QZClass.CMDDefine[10] = "First_Sleep,32,2,開機後第一次進入睡眠時間單位分";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x25 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x25V2(string CMDString)
            {
                // Ack index 1 on a two-field layout; codes 06 and 07 have their own texts here.
                QZClass.CMDDefine[0] = "02,Set_UR_ACK,1,25";
                QZClass.CMDDefine[1] = "Item_Add,0,16,Device Address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!06@Baud rate error!03@64 bits address Not match!07@Parity check error";
                return DecodeCMD(CMDString);
            }     
            /// <summary>
            /// 解碼 0x27 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x27V2(string CMDString)
            {
                //0x27 V2
                QZClass.CMDDefine[0] = "05,Get_UR_ACK,1,27";
                // The baud field maps codes 01 to 08; a code of 00 has no text and leaves the
                // description null.
                QZClass.CMDDefine[1] = "Item_Add,0,16,Device Address";
                QZClass.CMDDefine[2] = "ACK,16,2,Status ACK!00@正常!01@format error!03@64 bits address Not match";
                QZClass.CMDDefine[3] = "Trans,18,2,Data format!00@QR format!01@Transparent";
                QZClass.CMDDefine[4] = "Baud Rate,20,2,Baud Rate at !01@1200!02@2400!03@9600!04@1400!05@19200!06@38400!07@57600!08@115200";
                QZClass.CMDDefine[5] = "Parity_Check,22,2,Parity check!00@None!01@Even!02@Odd";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x65 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x65(string CMDString)
            {
                // A single 16-character field with no ack check.
                QZClass.CMDDefine[0] = "1,Outside_Number_ACK,-1,65 ";
                QZClass.CMDDefine[1] = "Outside_Number,0,16,Number of outside device";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x67 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x67(string CMDString)
            {
                // The data length "P2" comes from the previous row's value: DataSize "05" means 5
                // bytes, so 5*2 = 10 characters are read from frame character 42 (34 + 8).
                QZClass.CMDDefine[0] = "4,Raw_Data,-1,67";
                QZClass.CMDDefine[1] = "DestMapAddress,0,16,目的地編號";
                QZClass.CMDDefine[2] = "SrcMapAddress,16,16,來源地編號";
                QZClass.CMDDefine[3] = "DataSize,32,2,資料長度";
                QZClass.CMDDefine[4] = "data,34,P2,資料";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x71 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x71(string CMDString)
            {
                // Parent spans 16 characters from offset 20, so RFSingle starts at 36; a non-00
                // ack stops after the ACK row.
                QZClass.CMDDefine[0] = "7,System_Status_ACK,1,71";
                QZClass.CMDDefine[1] = "Item_Add,0,16,模組64bits address";
                QZClass.CMDDefine[2] = "ACK,16,2,00:正常 01:格式錯誤 03:64 bits address不吻合";
                QZClass.CMDDefine[3] = "Status,18,2,!00@正常，可以傳遞資料!01@網路初始化中!02@確認連線狀態中!FF@狀態錯誤，需要重新啟動";
                QZClass.CMDDefine[4] = "Parent,20,16,父模組的64bits address";
                QZClass.CMDDefine[5] = "RFSingle,36,2,和父模組通訊時的RF強度";
                QZClass.CMDDefine[6] = "DevID,38,2,模組編號";
                QZClass.CMDDefine[7] = "Power_Status,40,2,!00@一般階段!01@休眠階段!02@存活確認階段!FF@狀態錯誤，需要重新啟動";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x74 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x74(string CMDString)
            {
                // Fields sit at fixed offsets, so the rows describe one 16-character address only,
                // whatever Count holds.
                QZClass.CMDDefine[0] = "4,Get_Child_ACK,1,74";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Count,18,2,數量";
                QZClass.CMDDefine[4] = "64_Add,20,16,64 bits address";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x76 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x76(string CMDString)
            {
                // No ack index, so all five fields are decoded even on a non-00 ack.
                QZClass.CMDDefine[0] = "4,Get_Child_Size_ACK,-1,76";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Max_Size,18,2,最大可容納子模組數量";
                QZClass.CMDDefine[4] = "Store_Size,20,2,已用連線子模組數量";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x78 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x78(string CMDString)
            {
                // Fixed offsets again: the rows describe the first child record only, ending with
                // DevID at offset 72.
                QZClass.CMDDefine[0] = "9,Get_Child_Data_ACK,1,78";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Count,18,2,子模組資料數量";
                QZClass.CMDDefine[4] = "64_Add,20,16,子模組64bits address";
                QZClass.CMDDefine[5] = "Out_Add,36,16,子模組外部編號";
                QZClass.CMDDefine[6] = "Parent_Add,52,16,父模組64bits address";
                QZClass.CMDDefine[7] = "Status,68,2,!00@正常，可以傳遞資料!01@網路初始化中!02@確認連線狀態中!FF@狀態錯誤，需要重新啟動";
                QZClass.CMDDefine[8] = "RFSingle,70,2,和父模組通訊時的RF強度";
                QZClass.CMDDefine[9] = "DevID,72,2,模組編號";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// BOOT->Main解碼 0x85 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x85(string CMDString)
            {
                // No address or ack comes before Status; the fields start right after the command
                // code.
                QZClass.CMDDefine[0] = "3,Get_Item_Data_ACK,-1,85";
                QZClass.CMDDefine[1] = "Status,0,2,0x00尚未組網成功 0x01以組網成功";
                QZClass.CMDDefine[2] = "Item_Add,2,16,Item address";
                QZClass.CMDDefine[3] = "Coor_Add,18,16,Coordinator address";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// BOOT->Main解碼 0x87 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x87(string CMDString)
            {
                // Two one-byte fields straight after the command code.
                QZClass.CMDDefine[0] = "2,Check_Child_Alive_ACK,-1,87";
                QZClass.CMDDefine[1] = "ACK,0,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[2] = "Action,2,2,!00@無法進行動作!01@開始進行檢查!02@檢查完成";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x89 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x89(string CMDString)
            {
                // Data is two bytes (4 characters) kept as raw hex.
                QZClass.CMDDefine[0] = "2,Ping_ACK,-1,89";
                QZClass.CMDDefine[1] = "Item_Address,0,16,Device 64address";
                QZClass.CMDDefine[2] = "Data,16,4,value";
                return DecodeCMD(CMDString);
            }
            //89
            //8B
            /// <summary>
            /// 解碼 0x8B 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x8B(string CMDString)
            {
                // Ack and Action are the first two bytes after the command code; Action has texts
                // for 00 to 03.
                QZClass.CMDDefine[0] = "2,Ask_Wake_ACK,-1,8B";
                QZClass.CMDDefine[1] = "ACK,0,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[2] = "Action,2,2,!00@動作完成!01@開始進行喚醒!02@喚醒完成!03@喚醒時間到進入睡眠";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x8D 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x8D(string CMDString)
            {
                // The offset "00" parses as 0, so the ack byte is read right after the command
                // code.
                QZClass.CMDDefine[0] = "1,Sleep_Control_ACK,-1,8D";
                QZClass.CMDDefine[1] = "ACK,00,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0xB1 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0xB1(string CMDString)
            {
                // Two fields, no early stop.
                QZClass.CMDDefine[0] = "2,Set_Sensor_ACK,-1,B1";
                QZClass.CMDDefine[1] = "Device_Add,0,16,Device address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0xB3 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0xB3(string CMDString)
            {
                // Data_Send_Time is 4 characters, a two-byte value left as raw hex.
                QZClass.CMDDefine[0] = "6,Get_Sensor_ACK,-1,B3";
                QZClass.CMDDefine[1] = "Device_Add,0,16,Device address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "DeviceType,18,2,!00@Sensor Device!01@RAW Device";
                QZClass.CMDDefine[4] = "Data_Send_Time,20,4,設定Device主動傳出資料的時間間隔，單位：毫秒(s)";
                QZClass.CMDDefine[5] = "SensorType,24,2,!00@CO Sensor!01@瓦斯Sensor!02@溫溼度Sensor!03@煙霧Sensor!04@移動Sensor!05@開關控制!06@其他Sensor!07@電燈控制";
                QZClass.CMDDefine[6] = "SensorPartNum,26,2,Sensor型態編號";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x63 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x63(string CMDString)
            {
                // Three fields straight from the device address; OUTPUT1 maps codes 00 to 03.
                QZClass.CMDDefine[0] = "3,Sensor_Data_ACK,-1,63";
                QZClass.CMDDefine[1] = "Device_Address,0,16,Device 64bits address";
                QZClass.CMDDefine[2] = "SData_Type,16,2,Sensor資料型態";
                QZClass.CMDDefine[3] = "OUTPUT1,18,2,!00@數入訊號皆為低電位!01@數訊一為高數訊二為低!02@數訊一為低數訊二為高!03@兩者皆為高電位";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0xB5 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0xB5(string CMDString)
            {
                // Data_Send_Time is 16 characters here against 4 in QZ0xB3, so SensorType sits at
                // offset 52; a non-00 ack stops after the ACK row.
                QZClass.CMDDefine[0] = "7,Get_Child_Sensor_Data_ACK,1,B5";
                QZClass.CMDDefine[1] = "Coor_Add,0,16,Coordinator address";
                QZClass.CMDDefine[2] = "ACK,16,2,狀態回覆!00@正常!01@格式錯誤!03@64 bits address不吻合";
                QZClass.CMDDefine[3] = "Count,18,2,子模組資料數量";
                QZClass.CMDDefine[4] = "64_Add,20,16,子模組64bits address";
                QZClass.CMDDefine[5] = "Data_Send_Time,36,16,設定Device主動傳出資料的時間間隔，單位：毫秒(s)";
                QZClass.CMDDefine[6] = "SensorType,52,2,!00@CO Sensor!01@瓦斯Sensor!02@溫溼度Sensor!03@煙霧Sensor!04@移動Sensor!05@開關控制!06@其他Sensor!07@電燈控制";
                QZClass.CMDDefine[7] = "SensorPartNum,54,2,Sensor型態編號";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0xC1 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0xC1(string CMDString)
            {
                // Payload length "P2" uses Payload_Size: "03" gives 6 characters from frame
                // character 32 (24 + 8).
                QZClass.CMDDefine[0] = "5,AMR_Data,-1,C1";
                QZClass.CMDDefine[1] = "Device_Add,0,16,Device address";
                QZClass.CMDDefine[2] = "Device_PANID,16,4,Device PANID";
                QZClass.CMDDefine[3] = "Action,20,2,動作!00@設定資料!01@設定資料回應!02@取得資料!03@取得資料回應";
                QZClass.CMDDefine[4] = "Payload_Size,22,2,指令長度";
                QZClass.CMDDefine[5] = "Payload,24,P2,指令";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x62 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x62(string CMDString)
            {
                // Two analog readings of two bytes each follow the input byte, kept as raw hex.
                QZClass.CMDDefine[0] = "5,Sensor_Data,-1,62";
                QZClass.CMDDefine[1] = "Device_Address,0,16,Device 64bits address";
                QZClass.CMDDefine[2] = "SData_Type,16,2,Sensor資料型態";
                QZClass.CMDDefine[3] = "INPUT,18,2,!00@數入訊號皆為低電位!01@數訊一為高數訊二為低!02@數訊一為低數訊二為高!03@兩者皆為高電位";
                QZClass.CMDDefine[4] = "ANA1,20,4,類比訊號1";
                QZClass.CMDDefine[5] = "ANA2,24,4,類比訊號2";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0x14 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x14(string CMDString)
            {
                // Item_PANID and ReleaseVersion are two bytes each, kept as raw hex.
                QZClass.CMDDefine[0] = "6,Get_Version_ACK,-1,14";
                QZClass.CMDDefine[1] = "Item_Add,0,16,Item address";
                QZClass.CMDDefine[2] = "Item_PANID,16,4,Item PANID";
                QZClass.CMDDefine[3] = "MCU_Type,20,2,MCU版本!00@Silconlib!01@PIC!02@Megawin";
                QZClass.CMDDefine[4] = "Version,22,2,韌體版本";
                QZClass.CMDDefine[5] = "Behave,24,2,狀態!03@有永久記憶體的Coordinator模組!05@有永久記憶體的Router模組!09@有永久記憶體的Device模組!02@無永久記憶體的Coordinator模組!04@無永久記憶體的Router模組!08@無永久記憶體的Device模組";
                QZClass.CMDDefine[6] = "ReleaseVersion,26,4,Release版本";
                return DecodeCMD(CMDString);
            }
            /// <summary>
            /// 解碼 0xD2 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0xD2(string CMDString)
            {
                // Identical layout to QZ0x14; only the code in the header row differs.
                QZClass.CMDDefine[0] = "6,Get_Version_ACK,-1,D2";
                QZClass.CMDDefine[1] = "Item_Add,0,16,Item address";
                QZClass.CMDDefine[2] = "Item_PANID,16,4,Item PANID";
                QZClass.CMDDefine[3] = "MCU_Type,20,2,MCU版本!00@Silconlib!01@PIC!02@Megawin";
                QZClass.CMDDefine[4] = "Version,22,2,韌體版本";
                QZClass.CMDDefine[5] = "Behave,24,2,狀態!03@有永久記憶體的Coordinator模組!05@有永久記憶體的Router模組!09@有永久記憶體的Device模組!02@無永久記憶體的Coordinator模組!04@無永久記憶體的Router模組!08@無永久記憶體的Device模組";
                QZClass.CMDDefine[6] = "ReleaseVersion,26,4,Release版本";
                return DecodeCMD(CMDString);
            }
            #region "V2"
            /// <summary>
            /// 解碼 0x1E 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x1EV2(string CMDString)
            {
                // Builds its rows directly instead of through CMDDefine, and does not clear CMDQ,
                // so earlier undrained results stay queued ahead of it. Returns 1 for bad frame
                // markers, 10 for an unreadable length, 100 for a length mismatch, 0 after
                // enqueuing.
                int Success = 0;
                // Markers are compared case-insensitively; a string shorter than four characters
                // throws from Substring instead of returning a code.
                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {

                    int CMDLen = 0;
                    string[][] CMDDef = null;
                    
                    int BufferLen = 0;
                    try
                    {
                        BufferLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        // The declared length must equal the payload size: a frame is 10 marker
                        // and length characters plus two per payload byte.
                        if ((BufferLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            //長度確認後才讀 Parent_Count (hex)
                            CMDLen = 7 + int.Parse(CMDString.Substring(32, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                            // With Parent_Count "02" this makes 9 rows: the seven fixed ones and
                            // two parent addresses.
                            CMDDef = new string[CMDLen][];
                            CMDDef[0] = new string[3];
                            CMDDef[0][0] = "1E";
                            CMDDef[0][1] = "Get_Network_ACK";
                            CMDDef[0][2] = string.Empty;
                            CMDDef[1] = new string[3];
                            CMDDef[1][0] = "Item_Add";
                            CMDDef[1][1] = CMDString.Substring(8, 16);
                            CMDDef[1][2] = "Target Item Address";

                            // Rows from 2 on start as empty strings, so rows left unfilled, such
                            // as parent rows for counts above 02, read as blanks.
                            for (int i = 2; i < CMDLen; i++)
                            {
                                CMDDef[i] = new string[3];
                                for (int j = 0; j < 3; j++) CMDDef[i][j] = string.Empty;
                            }

                            CMDDef[2][0] = "Ack";
                            CMDDef[2][1] = CMDString.Substring(24, 2);
                            // The ack code is parsed as decimal here and indexes ACKV2 directly; a
                            // value outside 00 to 05 throws out of the method.
                            CMDDef[2][2] = QZClass.ACKV2[int.Parse(CMDString.Substring(24, 2))];

                            CMDDef[3][0] = "Auto_Parent";
                            CMDDef[3][1] = CMDString.Substring(26, 2);
                            // Any value other than "00" reads as Fix Parent.
                            if (CMDDef[3][1] == "00") CMDDef[3][2] = "Auto Parent"; else CMDDef[3][2] = "Fix Parent";
                            CMDDef[4][0] = "Parent_Check";
                            CMDDef[4][1] = CMDString.Substring(28, 2);
                            CMDDef[4][2] = "Parent Address check time";
                            CMDDef[5][0] = "Mini RSSI";
                            CMDDef[5][1] = CMDString.Substring(30, 2);
                            CMDDef[5][2] = "Mini RSSI of Auto Parent Check";

                            CMDDef[6][0] = "Parent_Count";
                            CMDDef[6][1] = CMDString.Substring(32, 2);
                            CMDDef[6][2] = "Number of fix parent address.";

                            // Only counts 01 and 02 have their addresses filled, 16 characters
                            // each from offsets 34 and 50.
                            if (CMDDef[6][1] == "01")
                            {
                                CMDDef[7][0] = "Parent1";
                                CMDDef[7][1] = CMDString.Substring(34, 16);
                                CMDDef[7][2] = "first address of fix parent address.";
                            }
                            if (CMDDef[6][1] == "02")
                            {
                                CMDDef[7][0] = "Parent1";
                                CMDDef[7][1] = CMDString.Substring(34, 16);
                                CMDDef[7][2] = "first address of fix parent address.";
                                CMDDef[8][0] = "Parent1";
                                CMDDef[8][1] = CMDString.Substring(50, 16);
                                CMDDef[8][2] = "first address of fix parent address.";
                            }

                            QZClass.CMDQ.Enqueue(CMDDef);
                        }
                    }
                }
                return Success;
            }
            /// <summary>
            /// 解碼 0x23 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x23V2(string CMDString)
            {
                int Success = 0;
                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {
                    // Always eight rows, whatever the ack value.
                    string[][] CMDDef = new string[8][];
                    int BufferLen = 0;
                    try
                    {
                        BufferLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        if ((BufferLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            CMDDef[0] = new string[3];
                            CMDDef[0][0] = "23";
                            CMDDef[0][1] = "Get_PowerSaving_ACK";
                            CMDDef[0][2] = string.Empty;
                            CMDDef[1] = new string[3];
                            CMDDef[1][0] = "Item_Add";
                            CMDDef[1][1] = CMDString.Substring(8, 16);
                            CMDDef[1][2] = "Target Item Address";

                            for (int i = 2; i < 8; i++)
                            {
                                CMDDef[i] = new string[3];
                                for (int j = 0; j < 3; j++) CMDDef[i][j] = string.Empty;
                            }

                            CMDDef[2][0] = "Ack";
                            CMDDef[2][1] = CMDString.Substring(24, 2);
                            // Unlike the other V2 decoders this ack is parsed as hex before
                            // indexing ACKV2.
                            CMDDef[2][2] = QZClass.ACKV2[int.Parse(CMDString.Substring(24, 2), System.Globalization.NumberStyles.AllowHexSpecifier)];

                            CMDDef[3][0] = "SleepSend";
                            CMDDef[3][1] = CMDString.Substring(26, 2);
                            CMDDef[3][2] = "Times of sleep command send";

                            CMDDef[4][0] = "SleepSendDiffTime";
                            // The byte is scaled by 50 and shown in milliseconds: "0a" is 10*50 =
                            // 500, giving "500MS".
                            CMDDef[4][1] = string.Format("{0:d}", int.Parse(CMDString.Substring(28, 2), System.Globalization.NumberStyles.AllowHexSpecifier) * 50) + "MS";
                            CMDDef[4][2] = "The time between 2 sleep command send";

                            CMDDef[5][0] = "Wakeup_time";
                            // Codes 00 to 08 get a text; any other code leaves the value empty.
                            switch (int.Parse(CMDString.Substring(30, 2), System.Globalization.NumberStyles.AllowHexSpecifier))
                            {
                                case 0: CMDDef[5][1] = "Never sleep"; break;
                                case 1: CMDDef[5][1] = "No auto wakeup"; break;
                                case 2: CMDDef[5][1] = "5 Second"; break;
                                case 3: CMDDef[5][1] = "10 Second"; break;
                                case 4: CMDDef[5][1] = "30 Second"; break;
                                case 5: CMDDef[5][1] = "1 Minute"; break;
                                case 6: CMDDef[5][1] = "3 Minute"; break;
                                case 7: CMDDef[5][1] = "5 Minute"; break;
                                case 8: CMDDef[5][1] = "10 Minute"; break;
                            }
                            CMDDef[5][2] = "The time of Wake up";

                            CMDDef[6][0] = "Wakeup_Keep";
                            // Scaled like SleepSendDiffTime: "14" is 20*50 = 1000, giving
                            // "1000MS".
                            CMDDef[6][1] = string.Format("{0:d}", int.Parse(CMDString.Substring(32, 2), System.Globalization.NumberStyles.AllowHexSpecifier) * 50) + "MS";
                            CMDDef[6][2] = "The time of keep wakeup";

                            CMDDef[7][0] = "First_Sleep";
                            // First_Sleep is read at offset 40, so the three bytes at 34 to 39 are
                            // not reported.
                            CMDDef[7][1] = CMDString.Substring(40, 2);
                            CMDDef[7][2] = "first time of send sleep command.";
                            QZClass.CMDQ.Enqueue(CMDDef);
                        }
                    }
                }
                return Success;
            }

            /// <summary>
            /// 解碼 0x1a 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x1aV2(string CMDString)
            {
                int Success = 0;
                // Five rows; with ack 03 or 05 rows 3 and 4 stay as empty strings.
                string[][] CMDDef = new string[5][];

                // Action texts indexed by the action byte read as decimal: 00, 01 or 02; a larger
                // value throws.
                string[] FixParAction = { "Catch", "Now Use", "Fresh" };

                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {
                    int BufferLen = 0;
                    try
                    {
                        BufferLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        if ((BufferLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            CMDDef[0] = new string[3];
                            CMDDef[0][0] = "1A";
                            CMDDef[0][1] = "Get_FixPar_ACK";
                            CMDDef[0][2] = string.Empty;
                            CMDDef[1] = new string[3];
                            CMDDef[1][0] = "Item_Add";
                            CMDDef[1][1] = CMDString.Substring(8, 16);
                            CMDDef[1][2] = "Target Item Address";
                            for (int i = 2; i < 5; i++)
                            {
                                CMDDef[i] = new string[3];
                                for (int j = 0; j < 3; j++) CMDDef[i][j] = string.Empty;
                            }
                            CMDDef[2][0] = "Ack";
                            CMDDef[2][1] = CMDString.Substring(24, 2);
                            CMDDef[2][2] = QZClass.ACKV2[int.Parse(CMDString.Substring(24, 2))];

                            // Acks 03 and 05 carry no action or address, so those fields are not
                            // read.
                            if ((CMDDef[2][1] != "05") && (CMDDef[2][1] != "03"))
                            {
                                CMDDef[3][0] = "Action";
                                CMDDef[3][1] = CMDString.Substring(26, 2);
                                CMDDef[3][2] = FixParAction[int.Parse(CMDString.Substring(26, 2))];

                                CMDDef[4][0] = "New_Add";
                                CMDDef[4][1] = CMDString.Substring(28, 16);
                                CMDDef[4][2] = "New 64Bits Address";
                            }
                            QZClass.CMDQ.Enqueue(CMDDef);
                        }
                    }
                }
                return Success;
            }

            /// <summary>
            /// 解碼 0x04 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x04V2(string CMDString)
            {
                int Success = 0;
                // Seven rows, the last four filled only when the ack is neither 03 nor 05.
                string[][] CMDDef = new string[7][];

                string[] FixParAction = { "Catch", "Now Use", "Fresh" };

                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {
                    int BufferLen = 0;
                    try
                    {
                        BufferLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        if ((BufferLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            CMDDef[0] = new string[3];
                            CMDDef[0][0] = "04";
                            CMDDef[0][1] = "Get_ZigBee_ACK";
                            CMDDef[0][2] = string.Empty;
                            CMDDef[1] = new string[3];
                            CMDDef[1][0] = "Item_Add";
                            CMDDef[1][1] = CMDString.Substring(8, 16);
                            CMDDef[1][2] = "Target Item Address";
                            for (int i = 2; i < 7; i++)
                            {
                                CMDDef[i] = new string[3];
                                for (int j = 0; j < 3; j++) CMDDef[i][j] = string.Empty;
                            }
                            CMDDef[2][0] = "Ack";
                            CMDDef[2][1] = CMDString.Substring(24, 2);
                            CMDDef[2][2] = QZClass.ACKV2[int.Parse(CMDString.Substring(24, 2))];

                            if ((CMDDef[2][1] != "05") && (CMDDef[2][1] != "03"))
                            {
                                CMDDef[3][0] = "Action";
                                CMDDef[3][1] = CMDString.Substring(26, 2);
                                CMDDef[3][2] = FixParAction[int.Parse(CMDString.Substring(26, 2))];

                                CMDDef[4][0] = "PANID";
                                // PANID is two bytes kept as four hex characters.
                                CMDDef[4][1] = CMDString.Substring(28, 4);
                                CMDDef[4][2] = "PANID of this module";

                                CMDDef[5][0] = "Channel";
                                CMDDef[5][1] = CMDString.Substring(32, 2);
                                CMDDef[5][2] = "PANID of this module";

                                CMDDef[6][0] = "Scan_Channel";
                                // Any scan byte other than "00" reads as Auto Scan Channel; the
                                // raw byte is stored after the text.
                                if (CMDString.Substring(34, 2) == "00") CMDDef[6][2] = "Fix Channel"; else CMDDef[6][2] = "Auto Scan Channel";
                                CMDDef[6][1] = CMDString.Substring(34, 2);

                            }
                            QZClass.CMDQ.Enqueue(CMDDef);
                        }
                    }
                }
                return Success;
            }
            /// <summary>
            /// 解碼 0x8B 命令
            /// </summary>
            /// <param name="CMDString"></param>
            /// <returns></returns>
            public static int QZ0x8BV2(string CMDString)
            {
                int Success = 0;
                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {
                    int CMDLen = 0;
                    // The row count comes from the action byte before the frame is checked: action
                    // "01" adds a fourth row for the woken item's address.
                    if (CMDString.Substring(10, 2) == "01") CMDLen = 4; else CMDLen = 3;
                    string[][] CMDDef = new string[CMDLen][];
                    int BufferLen = 0;
                    try
                    {
                        BufferLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        if ((BufferLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            CMDDef[0] = new string[3];
                            CMDDef[0][0] = "8B";
                            CMDDef[0][1] = "Ask_Wakeup_ACK";
                            CMDDef[0][2] = string.Empty;
                            CMDDef[1] = new string[3];
                            CMDDef[1][0] = "Ack";
                            // No item address comes before the ack in this reply; it sits right
                            // after the command code.
                            CMDDef[1][1] = CMDString.Substring(8, 2);
                            CMDDef[1][2] = QZClass.ACKV2[int.Parse(CMDString.Substring(8, 2))];

                            CMDDef[2] = new string[3];
                            CMDDef[2][0] = "Action";
                            CMDDef[2][1] = CMDString.Substring(10, 2);
                            // Action 02 matches none of these tests, so its description stays
                            // null.
                            if (CMDDef[2][1] == "00") { CMDDef[2][2] = "Command aldready send out"; }
                            if (CMDDef[2][1] == "01")
                            {
                                CMDDef[2][2] = "Item wakeup ack";
                                CMDDef[3] = new string[3];
                                CMDDef[3][0] = "Item_Address";
                                CMDDef[3][1] = CMDString.Substring(12, 16);
                                CMDDef[3][2] = "Wakeup item address";
                            }
                            if (CMDDef[2][1] == "03") { CMDDef[2][2] = "64Bit address error"; }
                            QZClass.CMDQ.Enqueue(CMDDef);
                        }
                    }
                }
                return Success;
            }
            #endregion

            #endregion

            /// <summary>
            /// 決定QR命令，並將命令轉成文字型態
            /// 使用此函式前必須要先設定/*必須先資料CMDDefine
            /// CMDDefine資料內容
            /// CMDDefine(0)命令定義,命令格式(顯示用->開始位置(字元)->佔字長度(字元數)
            /// CMDDefine(1)命令定義,命令名稱(顯示用)->開始位置(字元)->佔字長度(字元數)
            /// CMDDefine(2+)命令定義,命令欄位(顯示用)->開始位置(字元)->佔字長度(字元數)
            /// CMDDefine(2+)命令定義,命令欄位(顯示用)->開始位置(字元)->對應格式((是->B->0x表完整字值->RSSI於功率為dB->MAC->64bit位址->TSTAMP->標準的32bit時間戳記,否->字串型態原始值)
            /// CMDDefine(0)命令定義,命令格式->開始位置(字元)->佔字長度(字元數)
            /// CMDDefine(1)命令定義,命令名稱(顯示用)->開始位置(字元)->佔字長度(字元數)->錯誤說明
            /// CMDDefine(2+)命令定義,命令欄位(顯示用)->開始位置(字元)->佔字長度(字元數)->錯誤說明
            /// CMDDefine(2+)命令定義,命令欄位(顯示用)->開始位置(字元)->對應格式((是->B->0x表完整字值->RSSI於功率為dB->MAC->64bit位址->TSTAMP->標準的32bit時間戳記,否->字串型態原始值)->錯誤說明
            ///
            /// </summary>
            /// <param name="CMDString">輸入的hex碼字串</param>
            /// <returns></returns>
            private static int DecodeCMD(string CMDString)
            {
                // Turns the frame into rows using the layout in CMDDefine that the calling QZ0x
                // method has just written; entries past the declared field count are never read.
                // Return codes match the V2 decoders: 1 bad markers, 10 unreadable length, 100
                // length mismatch.
                int Success = 0;
                int CMDDefpos = 0;
                // Room for the header row plus up to 29 field rows.
                string[,] TempDef = new string[30, 3];
                if ((CMDString.Substring(0, 4).ToLower() != "ccff") || (CMDString.Substring(CMDString.Length - 4, 4).ToLower() != "ffcc")) { Success += 1; }
                else
                {
                    int CMDLen = 0;
                    try
                    {
                        CMDLen = int.Parse(CMDString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch { Success += 10; }
                    if (Success == 0)
                    {

                        if ((CMDLen * 2) != (CMDString.Length - 10)) { Success += 100; }
                        else
                        {
                            // Entry 0 is count,name,ack index,code; the header row stores the code
                            // first and the name second.
                            string[] CMDDefColLen = QZClass.CMDDefine[0].Split(',');
                            TempDef[CMDDefpos, 0] = CMDDefColLen[3];
                            TempDef[CMDDefpos, 1] = CMDDefColLen[1];
                            TempDef[CMDDefpos, 2] = string.Empty;
                            CMDDefpos++;

                            // A header entry without exactly four parts enqueues nothing, yet the
                            // method still returns 0.
                            if (CMDDefColLen.Length == 4)
                            {
                                int CMDMax = int.Parse(CMDDefColLen[0]);
                                int Ack = int.Parse(CMDDefColLen[2]);
                                //準備佇列
                                QZClass.CMDQ.Clear();
                                // Clearing CMDQ above means only this result stays queued;
                                // undrained results from earlier decodes are discarded. CMDDefine
                                // and CMDQ are shared statics without a lock, so decode calls must
                                // not overlap.
                                int QZCMDMax = CMDMax;
                                for (int i = 0; i < CMDMax; i++)
                                {
                                    // Field entries are name,offset,length,description; an entry
                                    // that does not split into exactly four parts gives no row,
                                    // and the rows after it move up one place.
                                    string[] CMDDefCol = QZClass.CMDDefine[i + 1].Split(',');
                                    if (CMDDefCol.Length == 4)
                                    {
                                        #region "1.9 library release note"
                                        string[] RowDefinition = new string[3];
                                        RowDefinition[0] = CMDDefCol[0];
                                        // Offsets skip the first eight characters: "ccff", the
                                        // length byte and the command code. A field at offset 16
                                        // starts at frame character 24.
                                        int sidx = int.Parse(CMDDefCol[1]) + 8;
                                        int leng = 0;
                                        try
                                        {
                                            //長度Pn: 前一欄位的值(位元組數) x n 個字元
                                            if (CMDDefCol[2].StartsWith("P")) leng = int.Parse(TempDef[CMDDefpos - 1, 1], System.Globalization.NumberStyles.AllowHexSpecifier) * int.Parse(CMDDefCol[2].Substring(1));
                                            else leng = int.Parse(CMDDefCol[2]);
                                            // A field running past the end of the string throws
                                            // here; the catch below keeps the row with a fixed
                                            // error text as its description.
                                            RowDefinition[1] = CMDString.Substring(sidx, leng);

                                            // The description splits on '!' into "value@text"
                                            // pairs, and the row gets the text whose value equals
                                            // the raw field: "01" in "!00@Off!01@ON" gives "ON".
                                            // Matching is exact and case-sensitive. Without any
                                            // '!' the whole description is used.
                                            string[] CValue = CMDDefCol[3].Split('!');
                                            if (CValue.Length > 1)
                                            {
                                                for (int j = 0; j < CValue.Length; j++)
                                                {
                                                    string[] CValueCol = CValue[j].Split('@');
                                                    if (CValueCol[0] == RowDefinition[1]) RowDefinition[2] = CValueCol[1];
                                                }
                                            }
                                            else RowDefinition[2] = CMDDefCol[3];
                                            // When this field is the one named by the ack index
                                            // and its value is not "00", the row is stored and the
                                            // loop stops, so the result ends with the ack row; for
                                            // QZ0x0C with ack "01" that is three rows.
                                            if (i == Ack)
                                            {
                                                if (RowDefinition[1] != "00")
                                                {
                                                    TempDef[CMDDefpos, 0] = RowDefinition[0];
                                                    TempDef[CMDDefpos, 1] = RowDefinition[1];
                                                    TempDef[CMDDefpos, 2] = RowDefinition[2];
                                                    QZCMDMax = i + 1;
                                                    break;
                                                }
                                            }
                                        }
                                        catch { RowDefinition[2] = "DLL Error, Plase Call Calvitro"; }
                                        // The row is stored after a caught exception too, so a
                                        // failed field still appears, with a null value.
                                        TempDef[CMDDefpos, 0] = RowDefinition[0];
                                        TempDef[CMDDefpos, 1] = RowDefinition[1];
                                        TempDef[CMDDefpos, 2] = RowDefinition[2];
                                        #endregion
                                        CMDDefpos++;
                                    }
                                }
                                // QZCMDMax is the declared count, or the ack row's position plus
                                // one after an early stop; one extra row holds the header.
                                string[][] TempBuf = new string[QZCMDMax + 1][];
                                for (int i = 0; i < QZCMDMax + 1; i++)
                                {
                                    TempBuf[i] = new string[3];
                                    for (int j = 0; j < 3; j++)
                                    {
                                        TempBuf[i][j] = TempDef[i, j];
                                    }
                                }
                                QZClass.CMDQ.Enqueue(TempBuf);
                            }
                        }
                    }
                }
                return Success;
            }
            /// <summary>
            /// 解碼後的命令個數
            /// </summary>
            /// <returns></returns>
            public static int Count()
            {
                // Counts results from both the CMDDefine path and the V2 decoders.
                return QZClass.CMDQ.Count;
            }
            /// <summary>
            /// 取得命令
            /// </summary>
            /// <returns></returns>
            public static string[][] Get()
            {
                // An empty queue makes Dequeue throw; the catch turns that into the single row
                // "Null", "No Data", "" so callers always get an array.
                string[][] NullR = { new string[] { "Null", "No Data", "" } };

                try
                {
                    return QZClass.CMDQ.Dequeue();
                }
                catch
                {
                    return NullR;
                }
            }
        }
        /// <summary>
        /// 雜項
        /// </summary>
        public class Mise
        {
            /// <summary>
            /// 取得全部可用的串列埠編號
            /// </summary>
            /// <returns></returns>
            public static string[] GetTotalComNo()
            {
                // Names come back upper-cased, the same case MasterStream.Open and
                // SlaveStream.Open compare against.
                Microsoft.VisualBasic.Devices.Computer c = new Microsoft.VisualBasic.Devices.Computer();
                string[] r = new string[c.Ports.SerialPortNames.Count];
                for (int i = 0; i < c.Ports.SerialPortNames.Count; i++)
                {
                    r[i] = c.Ports.SerialPortNames[i].ToUpper();
                }
                return r;

            }
        }
    }
}
