/*
 * Queries the radio on the serial port named by the first argument for its version data. It opens
 * the port at 9600 baud, sends query 1300 and polls up to 100 times at 50 ms for queued data. It
 * then decodes the reply as a 0x14 frame and prints each decoded row. The exit code is 1 when the
 * open fails, the reply is EndOfData or decoding fails, and 0 otherwise.
 */
using System;
using System.Threading;
using ObtaDex;

namespace ObtaDexExample
{
    /// <summary>
    /// 範例: 開啓主串列埠, 送出版本查詢 1300, 等待 0x14 回覆並解碼列出
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            int r = QZClass.MasterStream.Open(args[0], 9600, 20);
            if (r != 0)
            {
                Console.WriteLine("Open " + args[0] + " failed: " + r + " " + QZClass.QZLastError);
                return 1;
            }
            QZClass.MasterStream.SendQRCommand("1300");
            //等待回覆, 最多 5 秒
            for (int i = 0; i < 100 && QZClass.MasterStreamData.Count() == 0; i++) Thread.Sleep(50);
            string reply = QZClass.MasterStreamData.Get();
            Console.WriteLine(reply);
            if (reply == "EndOfData" || QZClass.CMD.QZ0x14(reply) != 0) return 1;
            foreach (string[] row in QZClass.CMD.Get()) Console.WriteLine(row[0] + " = " + row[1] + " " + row[2]);
            QZClass.MasterStream.close();
            return 0;
        }
    }
}
