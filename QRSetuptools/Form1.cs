/*
 * Drives a two-stage wizard that pairs two serial radios: index 0 is the master port and index 1
 * is the slave port. Form1_Load lists the COM ports and loads preset link parameters, with
 * overrides from cmd.ini. Step1Button1_Click opens both ports, builds the setting controls and
 * starts SetupTimer2, which polls both receive queues and dispatches each reply by its command
 * code. Read replies fill the controls and chain the next query to the same radio, and
 * SendCommand_Tick turns the read button into the setup button once both radios have answered the
 * 0x14, DF and 04 queries. Setup then runs four write steps in order, each started only when both
 * radios have acknowledged the previous one through ansflag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using ObtaDex;

namespace QRSetuptools
{
    public partial class Form1 : Form
    {
        #region All Output Command

        #region - D0 Write RS232 Setup Data

        #region getset
        /// <summary>
        /// Stores the link parameters from a D1 reply in slot nSlot: 1 for the master, 2 for the
        /// slave, while slot 0 holds the presets. Returns false and leaves every slot unchanged
        /// unless the two characters at offset 28 are "00". Otherwise it slices fixed offsets: two
        /// characters each for ACK, encryption and the two RSSI limits, and four each for the key
        /// and the check time. ShowDefault later prints these slots.
        /// </summary>
        private bool DecodeCMD0xD101(int nSlot, string CMDStr)
        {
            if (CMDStr.Substring(28, 2) != "00") return false;

            gStrACK[nSlot] = CMDStr.Substring(34, 2);
            gStrEncry[nSlot] = CMDStr.Substring(36, 2);
            gStrEncryKey[nSlot] = CMDStr.Substring(38, 4);
            gStrCheckTime[nSlot] = CMDStr.Substring(42, 4);
            gStrLowRSSI[nSlot] = CMDStr.Substring(46, 2);
            gStrHighRSSI[nSlot] = CMDStr.Substring(48, 2);

            return true;
        }
        #endregion

        #endregion

        #endregion

        #region All Input Command Decode

        #region - DC Recv Setting Data

        #region convert
        /// <summary>
        /// First write step. It sends DC with the radio's own address and three two-digit hex
        /// settings: the baud index as is, and parity and wiring minus one to undo the leading
        /// "UnKnow" item. Example: 9600 (index 3), Even (index 2) and 9Pin (index 2) give "03",
        /// "01" and "01", which are the codes DecodeCMD0xDF maps back to the same items.
        /// </summary>
        private void CheckSettingZigbee()
        {
            // Both ansflag entries must be set. The first acknowledgement to arrive only records
            // itself and returns here, so the step runs once, on the second reply.
            if (ansflag[0] == 0 || ansflag[1] == 0)
            {
                return;
            }

            // Draws progress image 0 inside PBB[0], which Step2Button1Setup creates before any
            // write starts.
            ChangeSettingImg(0);

            QZClass.MasterStream.SendQRCommand("DC" + Step2TextBox[0, 0].Text + string.Format("{0:x2}", Step2Combobox[0, 1].SelectedIndex) + string.Format("{0:x2}", (Step2Combobox[0, 2].SelectedIndex - 1)) + string.Format("{0:x2}", (Step2Combobox[0, 3].SelectedIndex - 1)));
            QZClass.SlaveStream.SendQRCommand("DC" + Step2TextBox[1, 0].Text + string.Format("{0:x2}", Step2Combobox[1, 1].SelectedIndex) + string.Format("{0:x2}", (Step2Combobox[1, 2].SelectedIndex - 1)) + string.Format("{0:x2}", (Step2Combobox[1, 3].SelectedIndex - 1)));
            // Clearing both flags makes the next step wait for fresh acknowledgements from both
            // radios.
            ansflag[0] = 0;
            ansflag[1] = 0;
        }
        #endregion
        #endregion

        #region - D1 Recv RS232 Setup Data

        #region - nCMD 0xD1 Recv RS232
        #region convert
        /// <summary>
        /// Second write step, run when both radios have sent a 0xDD reply with status "00". It
        /// sends D002, the command version, the radio's own address and the fixed "0001". It then
        /// appends the six link parameters in the same order and widths that DecodeCMD0xD101 reads
        /// them.
        /// </summary>
        private void CheckSettingRS232()
        {
            if (ansflag[0] == 0 || ansflag[1] == 0)
            {
                return;
            }

            ChangeSettingImg(1);

            const string allcommand = "D002";

            // Both radios receive the slot-0 values, which are the built-in presets or their
            // cmd.ini overrides, so master and slave get identical link parameters.
            QZClass.MasterStream.SendQRCommand(allcommand + gCMDVersion + Step2TextBox[0, 0].Text + "0001" + gStrACK[0] + gStrEncry[0] + gStrEncryKey[0] + gStrCheckTime[0] + gStrLowRSSI[0] + gStrHighRSSI[0]);
            QZClass.SlaveStream.SendQRCommand(allcommand + gCMDVersion + Step2TextBox[1, 0].Text + "0001" + gStrACK[0] + gStrEncry[0] + gStrEncryKey[0] + gStrCheckTime[0] + gStrLowRSSI[0] + gStrHighRSSI[0]);

            ansflag[0] = 0;
            ansflag[1] = 0;
        }
        #endregion

        #endregion
        #endregion

        #region - D3 Recv Setting ParentSlave Data
        #region convert
        /// <summary>
        /// Third write step, run when both radios have sent a D1 reply with sub-code "03" at offset
        /// 8 and status "00" at offset 28. The two D202 commands carry the same pair of addresses
        /// in opposite order: the receiving radio's own address first, its partner's second.
        /// </summary>
        private void CheckSettingParData()
        {
            if (ansflag[0] == 0 || ansflag[1] == 0)
            {
                return;
            }

            ChangeSettingImg(2);
            
            QZClass.MasterStream.SendQRCommand("D202" + gCMDVersion + Step2TextBox[0, 0].Text + Step2TextBox[1, 0].Text);
            QZClass.SlaveStream.SendQRCommand("D202" + gCMDVersion + Step2TextBox[1, 0].Text + Step2TextBox[0, 0].Text);
            ansflag[0] = 0;
            ansflag[1] = 0;
        }
        #endregion

        #region make pair
        /// <summary>
        /// Final step, run when both radios have sent a 0xD3 reply with sub-code "03". It sends
        /// nothing; it only adds the last progress image and resets the flags.
        /// </summary>
        private void CheckSettingMakePair()
        {
            if (ansflag[0] == 0 || ansflag[1] == 0)
            {
                return;
            }

            ChangeSettingImg(3);

            ansflag[0] = 0;
            ansflag[1] = 0;
        }
        #endregion
        #endregion

        #endregion

        #region Ctrl Var

        #region - 205 Change Command 0xDF and 0xD0

        #region - DF Setting Data
        /// <summary>
        /// Fills the baud, parity and wiring combo boxes of column nColumn from a DF reply, and
        /// leaves them unchanged when the status at offset 24 is not "00". Each field is two hex
        /// digits. A value outside its expected range selects item 0, "UnKnow", instead of throwing
        /// on a bad index.
        /// </summary>
        private void DecodeCMD0xDF(int nColumn, string CMDStr)
        {
            // 失敗以前正確 …07
            if (CMDStr.Substring(24, 2) != "00")
            {
                return;
            }
            int temp = int.Parse(CMDStr.Substring(26, 2), NumberStyles.AllowHexSpecifier);
            // Baud codes 1..8 map straight to Items[1..8] because item 0 is the placeholder.
            // Example: code 03 selects "9600".
            if (temp < 1 || temp > 8)
            {
                Step2Combobox[nColumn, 1].Text = Step2Combobox[nColumn, 1].Items[0].ToString();
            }
            else
            {
                Step2Combobox[nColumn, 1].Text = Step2Combobox[nColumn, 1].Items[temp].ToString();
            }
            temp = int.Parse(CMDStr.Substring(28, 2), NumberStyles.AllowHexSpecifier);
            // Parity codes start at 0, hence the +1: 0 selects None, 1 Even and 2 Odd.
            if (temp < 0 || temp > 2)
            {
                Step2Combobox[nColumn, 2].Text = Step2Combobox[nColumn, 2].Items[0].ToString();
            }
            else
            {
                Step2Combobox[nColumn, 2].Text = Step2Combobox[nColumn, 2].Items[temp + 1].ToString();
            }
            temp = int.Parse(CMDStr.Substring(30, 2), NumberStyles.AllowHexSpecifier);
            // Wiring code 0 selects "3Pin" and 1 selects "9Pin". CheckSettingZigbee subtracts the
            // same offset when it writes the value back.
            if (temp < 0 || temp > 1)
            {
                Step2Combobox[nColumn, 3].Text = Step2Combobox[nColumn, 3].Items[0].ToString();
            }
            else
            {
                Step2Combobox[nColumn, 3].Text = Step2Combobox[nColumn, 3].Items[temp + 1].ToString();
            }
        }
        #endregion

        #region - 04 Rec Module V
        /// <summary>
        /// Reads the PAN ID and channel for column nColumn from an 04 reply, only when the status
        /// at offset 24 is "00". The four-character PAN ID goes into the editable text box as
        /// received. Channel code 0..15 selects Items[code+1]; for example 0x0B (11) selects item
        /// 12, "0B-2460MHz". Any other value selects "UnKnow".
        /// </summary>
        private void DecodeCMD0x04(int nColumn, string CMDStr)
        {
            // 失敗以前正確 …07
            if (CMDStr.Substring(24, 2) != "00")
            {
                return;
            }
            // PANID
            Step2TextBox[nColumn, 1].Text = CMDStr.Substring(28, 4);
            // Channel
            int temp = int.Parse(CMDStr.Substring(32, 2), NumberStyles.AllowHexSpecifier);
            if (temp < 0 || temp > 15)
            {
                Step2Combobox[nColumn, 0].Text = Step2Combobox[nColumn, 0].Items[0].ToString();
            }
            else
            {
                Step2Combobox[nColumn, 0].Text = Step2Combobox[nColumn, 0].Items[temp + 1].ToString();
            }
        }
        #endregion
        #endregion

        #region - 14 Read Zigbee MainData - DE Get Module Number
        /// <summary>
        /// Handles a 0x14 reply. It copies the 16-character address and the 4-character PAN ID into
        /// column nColumn, and stores the firmware, release and build fields in slot nSlot. The
        /// address is written before the check, so it shows even on failure. It returns false,
        /// after a message box that includes the slot number, when the first three characters of
        /// the release version differ from gWorkingVersion. The caller then sends no follow-up
        /// query and sets no BIT0, so SendCommand_Tick keeps the read button until a later read
        /// passes.
        /// </summary>
        private bool DecodeCMD0x14(int nColumn, int nSlot, string CMDStr)
        {
            // Module INO
            Step2TextBox[nColumn, 0].Text = CMDStr.Substring(8, 16);

            // PanID
            Step2TextBox[nColumn, 1].Text = CMDStr.Substring(24, 4);

            gStrFVersion[nSlot] = CMDStr.Substring(30, 2);
            gStrRVersion[nSlot] = CMDStr.Substring(34, 4);
            gStrBVersion[nSlot] = CMDStr.Substring(40, 2);
            // working version
            if (gStrRVersion[nSlot].Substring(0, 3) != gWorkingVersion)
            {
                string strTemp = Properties.Resources.strVersionError1;
                strTemp += nSlot;
                strTemp += Properties.Resources.strVersionError2;
                MessageBox.Show(strTemp, Properties.Resources.strVersionErrorTitle);
                return false;
            }
            return true;
        }
        #endregion

        #region - 210 Change Command
        /// <summary>
        /// Adds the progress image for write step pos (0..3) as a child of PBB[0], so PBB[0] must
        /// already exist. The four images sit side by side at x = 0, 113, 227 and 340 inside that
        /// frame. Any other pos does nothing. Each call creates a new PictureBox in the slot, so a
        /// repeated step adds another image at the same place.
        /// </summary>
        private void ChangeSettingImg(int pos)
        {
            switch (pos)
            {
                case 0:
                    PBB[1] = new PictureBox();
                    PBB[1].Top = 0;
                    PBB[1].Left = 0;
                    PBB[1].Parent = PBB[0];
                    PBB[1].SizeMode = PictureBoxSizeMode.AutoSize;
                    PBB[1].Image = Properties.Resources.RS232Step3_1;
                    break;
                case 1:
                    PBB[2] = new PictureBox();
                    PBB[2].Top = 0;
                    PBB[2].Left = 113;
                    PBB[2].Parent = PBB[0];
                    PBB[2].SizeMode = PictureBoxSizeMode.AutoSize;
                    PBB[2].Image = Properties.Resources.RS232Step3_2;
                    break;
                case 2:
                    PBB[3] = new PictureBox();
                    PBB[3].Top = 0;
                    PBB[3].Left = 227;
                    PBB[3].Parent = PBB[0];
                    PBB[3].SizeMode = PictureBoxSizeMode.AutoSize;
                    PBB[3].Image = Properties.Resources.RS232Step3_3;
                    break;
                case 3:
                    PBB[4] = new PictureBox();
                    PBB[4].Top = 0;
                    PBB[4].Left = 340;
                    PBB[4].Parent = PBB[0];
                    PBB[4].SizeMode = PictureBoxSizeMode.AutoSize;
                    PBB[4].Image = Properties.Resources.RS232Step3_4;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #endregion

        #region Form Var
        // UI
        public Form1()
        {
            // The designer code must run first: it creates panel1, which every later stage draws
            // on.
            InitializeComponent();
            // Turns off the Windows Forms check that throws when a control is touched from a
            // thread other than the one that created it.
            Control.CheckForIllegalCrossThreadCalls = false;
        }
        /*********************************************
        pos
        0 - A
        1 - B
        text
        - 0 = add
        - 1 = panid
        combo
        - 0 = ch
        - 1 = ti_level
        - 2 = parent
        - 3 = wake_up
        *********************************************/
        // Mode 1 output
        public static Button Step1Button1 = new Button();
        /// <summary>
        /// The first-stage controls are static and are disposed once a connection succeeds, so the
        /// port-selection stage is built only once per process.
        /// </summary>
        public static ComboBox Step1ComboBox1 = new ComboBox();
        public static ComboBox Step1ComboBox2 = new ComboBox();
        public static Button Step1Button2 = new Button();
        // Mode 2 output
        public static TextBox[,] Step2TextBox = new TextBox[2, 2];
        /// <summary>
        /// Indexed [column, field]. Column 0 is the master radio and column 1 the slave. Text field
        /// 0 is the read-only address and field 1 the PAN ID. Combo 0..3 hold the channel, baud,
        /// parity and wiring lists filled in Step1Button1_Click.
        /// </summary>
        public static ComboBox[,] Step2Combobox = new ComboBox[2, 4];
        public static Button[] Step2Button = new Button[2];
        /*********************************************
        pos
        0 = 00 RecVersion
        1 = 01 Setup_Data
        2 = 02 RS232_Data
        3 = 03 Change_Pair
        4 = Def Data
        *********************************************/
        public static Timer SetupTimer2 = new Timer();
        /// <summary>
        /// Sends nothing itself. It polls every 50 ms until both radios have BIT0 to BIT2 set, then
        /// swaps the read button over to setup.
        /// </summary>
        public static Timer SendCommand = new Timer();
        /// <summary>
        /// Reset to 0 when the second stage starts.
        /// </summary>
        public static int Round = 0;
        public string gStrShowDef;
        public static Button Step2Module1 = new Button();
        public static Button Step2Module2 = new Button();
        /// <summary>
        /// Slot 0 is the progress frame made by Step2Button1Setup; slots 1..4 are the step images
        /// ChangeSettingImg places inside it.
        /// </summary>
        public static PictureBox[] PBB = new PictureBox[5];

        #endregion
        #region Ctrl Var
        //紀錄收到完整的指令的procus 採用Or 可判斷是否五筆都收到
        //區分多種狀態的“量”
        public static int[] goodans = new int[2];
        /// <summary>
        /// Per-radio acknowledgement flags for the current write step (0 master, 1 slave). The
        /// reply handlers set them to 1, and each CheckSetting method clears both once it has
        /// acted.
        /// </summary>
        public static int[] ansflag = new int[2];
        /// <summary>
        /// Bits for goodans: BIT0 marks a passed 0x14 reply, BIT1 a DF reply, BIT2 an 04 reply and
        /// BIT3 a D1 reply with sub-code "01". SendCommand_Tick tests BIT0 to BIT2.
        /// </summary>
        public static int BIT0 = 0x01, BIT1 = 0x02, BIT2 = 0x04, BIT3 = 0x08, BIT4 = 0x10, BIT5 = 0x20, BIT6 = 0x40, BIT7 = 0x80;
        // version public
        public string[] gStrACK = new string[3];
        /// <summary>
        /// Like the other gStr arrays, this has three slots: 0 holds the presets from Form1_Load
        /// and cmd.ini, 1 the master's values and 2 the slave's.
        /// </summary>
        public string[] gStrEncry = new string[3];
        public string[] gStrEncryKey = new string[3];
        public string[] gStrCheckTime = new string[3];
        public string[] gStrLowRSSI = new string[3];
        public string[] gStrHighRSSI = new string[3];
        public string[] gStrFVersion = new string[3];
        public string[] gStrRVersion = new string[3];
        public string[] gStrBVersion = new string[3];
        /// <summary>
        /// DecodeCMD0x14 compares the first three characters of each radio's release version to
        /// this value.
        /// </summary>
        public string gWorkingVersion = "203";
        /// <summary>
        /// Inserted after the command code in the D000, D002 and D202 messages.
        /// </summary>
        public string gCMDVersion = "05";
        #endregion
        private bool[,] ansbool = new bool[4, 2];
        #region Form Event

        /// <summary>
        /// Builds the port-selection stage: two drop-down lists of COM ports, the connect button
        /// and the preset-viewer button. It then loads the link presets into slot 0 and applies
        /// overrides from cmd.ini in the working directory.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            #region - Mode 1
            // UI
            this.Text = Properties.Resources.FormTitleRS232;
            panel1.BackgroundImage = Properties.Resources.RS232Step1;

            int i, j;
            for (i = 0; i < 2; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    ansbool[j, i] = false;
                }
            }
            // ComboBox1
            Step1ComboBox1.Parent = panel1;
            Step1ComboBox1.Top = 235;
            Step1ComboBox1.Left = 234;

            // ComboBox2
            Step1ComboBox2.Parent = panel1;
            Step1ComboBox2.Top = 273;
            Step1ComboBox2.Left = 234;

            // Button1
            Step1Button1.Parent = panel1;
            Step1Button1.Top = 301;
            Step1Button1.Left = 383;
            Step1Button1.Click += new EventHandler(Step1Button1_Click);
            Step1Button1.Text = Properties.Resources.FormTitleRS232Button1;

            // Button2
            Step1Button2.Parent = panel1;
            Step1Button2.Top = 301;
            Step1Button2.Left = 300;
            Step1Button2.Click += new EventHandler(Step1Button2_Click);
            Step1Button2.Text = Properties.Resources.strDefValue;

            // 找出目前的COMPort
            string[] getPort = QZClass.Mise.GetTotalComNo(); 
          
            int n;
            // 各自先按照順序填入各個Combobox中
            for (n = 0; n < getPort.Length; n++)
            {
                // Both lists get the same ports. Sorting then puts them in string order, so
                // "COM10" comes before "COM2".
                Step1ComboBox1.Items.Add(getPort[n]);
                Step1ComboBox2.Items.Add(getPort[n]);
            }
            /**********************************************************/
            // 依照目前已經寫入combobox內部的各個port值, 進行排序
            Step1ComboBox1.Sorted = true;
            Step1ComboBox2.Sorted = true;
            /**********************************************************/
            Step1ComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            Step1ComboBox2.DropDownStyle = ComboBoxStyle.DropDownList;

            /**********************************************************/
            // 預先填入combobox1與combobox2
            if (Step1ComboBox1.Items.Count > 0)
            {
                // The master list defaults to the first sorted port whenever any port exists.
                Step1ComboBox1.Text = Step1ComboBox1.Items[0].ToString();
            }
            // The slave list defaults to the second port only when at least two ports exist, so
            // the two lists do not start on the same port. With one port the slave list stays
            // blank.
            if (Step1ComboBox2.Items.Count > 1)
            {
                Step1ComboBox2.Text = Step1ComboBox2.Items[1].ToString();
            }
            #endregion
            
            #region - Mode 2 = Disable
            // initial 0
            gStrACK[0] = "01";
            gStrEncry[0] = "01";
            gStrEncryKey[0] = "2233";
            gStrCheckTime[0] = "01F4";
            gStrLowRSSI[0] = "14";
            gStrHighRSSI[0] = "1E";
            gStrShowDef = "00";

            {
                // Open File cmd.ini
                FileInfo TempFile = new FileInfo("cmd.ini");
                // Without cmd.ini the built-in presets stay as set above.
                if (TempFile.Exists)
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader("cmd.ini"))
                    {
                        string strLine;
                        while ((strLine = sr.ReadLine()) != null)
                        {
                            // Lines are upper-cased first, so keys and hex digits are
                            // case-insensitive. Lines shorter than 10 characters are skipped,
                            // which also keeps the Substring(0, 10) test below in range.
                            strLine = strLine.ToUpper();
                            if (strLine.Length < 10)
                                continue;
                            // Def
                            if (strLine.Substring(0, 8) == "SHOWDEF=" && strLine.Length == 8 + 4)
                            {
                                string s = strLine.Substring(8 + 2, 2);
                                // Flag keys accept only "00" or "01"; any other value leaves the
                                // preset unchanged.
                                if (s == "01" || s == "00")
                                    gStrShowDef = s;
                            }
                            // ACK
                            if (strLine.Substring(0, 8) == "DATAACK=" && strLine.Length == 8 + 4)
                            {
                                string s = strLine.Substring(8 + 2, 2);
                                if (s == "01" || s == "00")
                                    gStrACK[0] = s;
                            }
                            // ENCRY
                            if (strLine.Substring(0, 6) == "ENCRY=" && strLine.Length == 6 + 4)
                            {
                                string s = strLine.Substring(6 + 2, 2);
                                if (s == "01" || s == "00")
                                    gStrEncry[0] = s;
                            }
                            // ENCRYKEY
                            if (strLine.Substring(0, 9) == "ENCRYKEY=" && strLine.Length == 9 + 6)
                            {
                                string s = strLine.Substring(9 + 2, 4);
                                // Numeric values must pass CheckStringNumber; a rejected value
                                // leaves the preset unchanged.
                                if (CheckStringNumber(s))
                                    gStrEncryKey[0] = s;
                            }
                            // CHECKTIME
                            if (strLine.Substring(0, 10) == "CHECKTIME=" && strLine.Length == 10 + 6)
                            {
                                string s = strLine.Substring(10 + 2, 4);
                                if (CheckStringNumber(s))
                                    gStrCheckTime[0] = s;
                            }
                            // LOWRSSI
                            if (strLine.Substring(0, 8) == "LOWRSSI=" && strLine.Length == 8 + 4)
                            {
                                string s = strLine.Substring(8 + 2, 2);
                                if (CheckStringNumber(s))
                                    gStrLowRSSI[0] = s;
                            }
                            // HIGHRSSI
                            if (strLine.Substring(0, 9) == "HIGHRSSI=" && strLine.Length == 9 + 4)
                            {
                                string s = strLine.Substring(9 + 2, 2);
                                if (CheckStringNumber(s))
                                    gStrHighRSSI[0] = s;
                            }
                        }
                    }
                }
                // With the viewers disabled, the preset button is removed before the form is
                // shown.
                if (gStrShowDef == "00")
                {
                    Step1Button2.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns true only when every character is 0-9 or A-F. Lower-case letters fail, which is
        /// why callers upper-case first, and an empty string passes. Example: "22G3" fails at 'G'.
        /// </summary>
        private bool CheckStringNumber(string temp)
        {
            int i;
            for (i = 0; i < temp.Length; i++)
            {
                char ch = temp[i];
                bool ishex = false;
                if (ch >= '0' && ch <= '9')
                {
                    ishex = true;
                }
                if (ch >= 'A' && ch <= 'F')
                {
                    ishex = true;
                }
                if (!ishex)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows one slot of link parameters in a message box. Pos 0 shows the presets under a
        /// pre-set header; pos 1 or 2 adds that radio's version fields first. Flags print yes only
        /// when they are exactly "01". Check time and RSSI values are prefixed with 0x because they
        /// are kept as raw hex text.
        /// </summary>
        private void ShowDefault(int pos, string showtitle)
        {
            string showstr = "";

            if (pos > 0)
            {
                showstr += "=====Version info=====\n";
                showstr += "Version = ";
                showstr += gStrFVersion[pos];
                showstr += "\n";
                showstr += "ReleaseVersion = ";
                showstr += gStrRVersion[pos];
                showstr += "\n";
                showstr += "BuildVersion = ";
                showstr += gStrBVersion[pos];
                showstr += "\n";
                showstr += "=====Parameters info=====\n";
            }
            else
            {
                showstr += "=====Pre-Set Parameters=====\n";
            }

            showstr += Properties.Resources.strDATAACK;
            if (gStrACK[pos] == "01")
            {
                // ACK
                showstr += Properties.Resources.strYes;
            }
            else
            {
                // KILL
                showstr += Properties.Resources.strNo;
            }
            showstr += "\n";
            showstr += Properties.Resources.strEncry;
            if (gStrEncry[pos] == "01")
            {
                // ENCRYP
                showstr += Properties.Resources.strYes;
            }
            else
            {
                // DECRYP
                showstr += Properties.Resources.strNo;
            }
            showstr += "\n";
            // ENCRYP KEY
            showstr += Properties.Resources.strEncryKey;
            showstr += gStrEncryKey[pos];
            showstr += "\n";
            // CHECK TIME
            showstr += Properties.Resources.strCheckTime;
            showstr += "0x";
            showstr += gStrCheckTime[pos];
            showstr += "\n";
            // LOW RSSI
            showstr += Properties.Resources.strLORSSI;
            showstr += "0x";
            showstr += gStrLowRSSI[pos];
            showstr += "\n";
            // HIGH RSSI
            showstr += Properties.Resources.strHIRSSI;
            showstr += "0x";
            showstr += gStrHighRSSI[pos];

            System.Windows.Forms.MessageBox.Show(showstr, showtitle);
        }
        #endregion

        #region Event Handle
        // MODE 1 Event
        private void Step1Button2_Click(object sender, EventArgs e)
        {
            // Slot 0 holds the presets, so this shows what the setup will write.
            ShowDefault(0, Properties.Resources.strDefTitle);
        }
        
        /// <summary>
        /// Connect button. It opens the master port from the first list and the slave port from the
        /// second, both at 9600 baud, and needs a zero status from both to continue. On success it
        /// replaces the first-stage controls with the second stage, starts both timers and sends
        /// the first read command to each radio. On failure it shows the library's last error text,
        /// or each positive status code when that text is empty.
        /// </summary>
        private void Step1Button1_Click(object sender, EventArgs e)
        {
            int nStatus1 = QZClass.MasterStream.Open(Step1ComboBox1.Text, 9600, 20);
            int nStatus2 = QZClass.SlaveStream.Open(Step1ComboBox2.Text, 9600, 20);
            if (nStatus1 == 0 && nStatus2 == 0)
            {
                // Disposing removes the first-stage controls from the panel before the second
                // stage is drawn on it.
                Step1Button1.Dispose();
                Step1Button2.Dispose();
                Step1ComboBox1.Dispose();
                Step1ComboBox2.Dispose();

                // Mode 2
                panel1.BackgroundImage = Properties.Resources.RS232Step2;
                int i, j;
                for (i = 0; i < 2; i++)
                {
                    for (j = 0; j < 2; j++)
                    {
                        Step2TextBox[i, j] = new TextBox();
                        Step2TextBox[i, j].Parent = panel1;
                        // Column i sits 131 pixels right of column 0; the address and PAN ID rows
                        // are 24 pixels apart.
                        Step2TextBox[i, j].Left = 156 + 131 * i;
                        Step2TextBox[i, j].Top = 187 + 24 * j;
                        Step2TextBox[i, j].Width = 120;
                        Step2TextBox[i, j].Height = 15;
                        if (j == 0)
                        {
                            // The address box cannot be edited: DecodeCMD0x14 fills it, and every
                            // later command embeds its text.
                            Step2TextBox[i, j].Enabled = false;
                        }
                    }
                    for (j = 0; j < 4; j++)
                    {
                        Step2Combobox[i, j] = new ComboBox();
                        Step2Combobox[i, j].Parent = panel1;
                        Step2Combobox[i, j].Left = 156 + 131 * i;
                        // Combo rows start below the text rows, 25 pixels apart, in the same two
                        // columns.
                        Step2Combobox[i, j].Top = 237 + 25 * j;
                        Step2Combobox[i, j].Width = 120;
                        Step2Combobox[i, j].DropDownStyle = ComboBoxStyle.DropDownList;
                    }
                }
                for (j = 0; j < 2; j++)
                {
                    Step2Button[j] = new Button();
                    Step2Button[j].Parent = panel1;
                    Step2Button[j].Left = 427;
                    Step2Button[j].Top = 275 + 33 * j;
                }
                // Only the close button is wired here; the read button gets its handler after the
                // first queries are sent.
                Step2Button[1].Click += new EventHandler(Step2Button1_click);
                if (gStrShowDef != "00")
                {
                    Step2Module1.Parent = panel1;
                    Step2Module1.Top = 209;
                    Step2Module1.Left = 427;
                    Step2Module1.Click += new EventHandler(Step2Module1_Click);
                    Step2Module1.Text = Properties.Resources.strModule1;
                    // The module viewers stay hidden until the matching radio's D1 reply with
                    // sub-code "01" has been decoded.
                    Step2Module1.Hide();
                    Step2Module2.Parent = panel1;
                    Step2Module2.Top = 242;
                    Step2Module2.Left = 427;
                    Step2Module2.Click += new EventHandler(Step2Module2_Click);
                    Step2Module2.Text = Properties.Resources.strModule2;
                    Step2Module2.Hide();
                }

                // Item 0 of every list is the "UnKnow" placeholder, so device codes map to index
                // code+1, or code for baud. The order must stay in step with DecodeCMD0xDF,
                // DecodeCMD0x04 and CheckSettingZigbee.
                string[] strChannelValue = new string[17] 
                {"UnKnow","00-2405MHz","01-2410MHz","02-2415MHz","03-2420MHz","04-2425MHz","05-2430MHz",
                "06-2435MHz","07-2440MHz","08-2445MHz","09-2450MHz","0A-2455MHz","0B-2460MHz","0C-2465MHz","0D-2470MHz","0E-2475MHz","0F-2480MHz"};

                string[] strBaudRateValue = new string[9] 
                {"UnKnow","1200", "2400", "9600", "14400", "19200"
                , "38400", "57600", "115200" };

                string[] strParityValue = new string[4] 
                { "UnKnow", "None", "Even", "Odd" };

                string[] strhardwarecontrol = new string[3] 
                { "UnKnow", "3Pin", "9Pin" };

                // Channel
                for (i = 0; i < strChannelValue.Length; i++)
                {
                    Step2Combobox[0, 0].Items.Add(strChannelValue[i]);
                    Step2Combobox[1, 0].Items.Add(strChannelValue[i]);
                }
                // BaudRate
                for (i = 0; i < strBaudRateValue.Length; i++)
                {
                    Step2Combobox[0, 1].Items.Add(strBaudRateValue[i]);
                    Step2Combobox[1, 1].Items.Add(strBaudRateValue[i]);
                }
                // Parity
                for (i = 0; i < strParityValue.Length; i++)
                {
                    Step2Combobox[0, 2].Items.Add(strParityValue[i]);
                    Step2Combobox[1, 2].Items.Add(strParityValue[i]);
                }
                // hardwarecontrol
                for (i = 0; i < strhardwarecontrol.Length; i++)
                {
                    Step2Combobox[0, 3].Items.Add(strhardwarecontrol[i]);
                    Step2Combobox[1, 3].Items.Add(strhardwarecontrol[i]);
                }

                Step2Button[0].Text = Properties.Resources.Step2Button1ReadData;
                // Close button英文字
                Step2Button[1].Text = Properties.Resources.Step2Button2Close;

                // Init
                Round = 0;
                SendCommand.Interval = 50;
                SendCommand.Tick += new System.EventHandler(this.SendCommand_Tick);
                // From here on, SendCommand_Tick watches goodans for BIT0 to BIT2 from both radios.
                SendCommand.Enabled = true;

                // Clears all progress bits so that only replies to the queries below can unlock
                // setup.
                goodans[0] = goodans[1] = 0;

                // Clear and send cmd
                string writestr;
                // The short form is sent when the viewers are off and the long form otherwise;
                // both radios get the same string.
                if (gStrShowDef == "00")
                {
                    writestr = "1300";
                }
                else
                {
                    writestr = "1300000000000000000000000f";
                }
                // The slave is queried first. The empty nested loop spins 5,000 × 1,000 iterations
                // as a pause before the master's query.
                QZClass.SlaveStream.SendQRCommand(writestr);
                int i1,j1;
                for (i1 = 0; i1 < 5000; i1++)
                {
                    for (j1 = 0; j1 < 1000; j1++)
                    {
                    }
                }
                QZClass.MasterStream.SendQRCommand(writestr);

                // Polling starts after both queries are sent.
                SetupTimer2.Interval = 100;
                SetupTimer2.Tick += new System.EventHandler(SetupTimer2_Tick);
                SetupTimer2.Enabled = true;
                // Subscribed only here, so the read button does nothing until the first read is
                // under way.
                Step2Button[0].Click += new EventHandler(Step2ButtonRead);
            }
            else
            {
                // Closes the port that did open, so it is not held until the next attempt.
                QZClass.MasterStream.close();
                QZClass.SlaveStream.close();
                // A non-empty QZLastError takes precedence over the status codes, and only one
                // message is shown then.
                if (QZClass.QZLastError == string.Empty)
                {
                    if (nStatus1 > 0)
                    {
                        MessageBox.Show(nStatus1.ToString() + Environment.NewLine
                        + Properties.Resources.ErrorMessageAtOpenComport,
                        Properties.Resources.ErrorTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    if (nStatus2 > 0)
                    {
                        MessageBox.Show(nStatus2.ToString() + Environment.NewLine
                        + Properties.Resources.ErrorMessageAtOpenComport,
                        Properties.Resources.ErrorTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(QZClass.QZLastError, Properties.Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void Step2Button1_click(object sender, EventArgs e)
        {
            Close();
        }

        // MODE 2
        private void Step2ButtonRead(object sender, EventArgs e)
        {
            // Re-read. It clears the progress bits so SendCommand_Tick waits for fresh replies,
            // then repeats the start-up query sequence: slave first, the same pause, then
            // master.
            goodans[0] = 0; goodans[1] = 0;
            string writestr;
            if (gStrShowDef == "00")
            {
                writestr = "1300";
            }
            else
            {
                writestr = "1300000000000000000000000f";
            }
            QZClass.SlaveStream.SendQRCommand(writestr);
            int i1, j1;
            for (i1 = 0; i1 < 5000; i1++)
            {
                for (j1 = 0; j1 < 1000; j1++)
                {
                }
            }
            QZClass.MasterStream.SendQRCommand(writestr);
        }
        
        private void Step2Module1_Click(object sender, EventArgs e)
        {
            // Slot 1 holds the master's values stored by DecodeCMD0xD101.
            ShowDefault(1, Properties.Resources.strM1Title);
        }

        private void Step2Module2_Click(object sender, EventArgs e)
        {
            // Slot 2 holds the slave's values.
            ShowDefault(2, Properties.Resources.strM2Title);
        }

        /// <summary>
        /// Runs every 100 ms and takes at most one message from each receive queue, slave first.
        /// Messages of 12 characters or fewer are dropped; otherwise the two hex digits at offset 6
        /// select the handler. Read replies decode into the controls and send the next query to the
        /// same radio. Write acknowledgements set that radio's ansflag entry and call the step's
        /// CheckSetting method, which continues only when both radios have answered.
        /// </summary>
        private void SetupTimer2_Tick(object sender, EventArgs e)
        {
            string str1, str2;
            if (QZClass.SlaveStreamData.Count() > 0)
            {
                str1 = QZClass.SlaveStreamData.Get();
                if (str1.Length > 12)
                {
                    // int.Parse throws a FormatException when these two characters are not hex
                    // digits.
                    switch (int.Parse(str1.Substring(6, 2), NumberStyles.AllowHexSpecifier))
                    {
                        case 0x04:
                            DecodeCMD0x04(1, str1);
                            // Each read reply sends the next request to the same radio, addressed
                            // by the text DecodeCMD0x14 placed in the address box.
                            QZClass.SlaveStream.SendQRCommand("D000" + gCMDVersion + Step2TextBox[1, 0].Text);
                            goodans[1] |= BIT2;
                            str1 = string.Empty;
                            break;
                        case 0xDF:
                            DecodeCMD0xDF(1, str1);
                            QZClass.SlaveStream.SendQRCommand("03" + Step2TextBox[1, 0].Text + "0002");
                            goodans[1] |= BIT1;
                            str1 = string.Empty;
                            break;
                        case 0x14:
                            // On a version mismatch the handler returns from the whole tick, so
                            // the master queue is not read until the next tick.
                            if (DecodeCMD0x14(1, 2, str1))
                            {
                                QZClass.SlaveStream.SendQRCommand("de" + Step2TextBox[1, 0].Text);
                                goodans[1] |= BIT0;
                                str1 = string.Empty;
                            }
                            else
                            {
                                return;
                            }
                            break;
                        // A 0xDD reply with status "00" counts as this radio's acknowledgement for
                        // the second write step.
                        case 0xDD:
                            // read
                            if (str1.Substring(24, 2) == "00")
                            {
                                ansflag[1] = 1;
                                CheckSettingRS232();
                            }
                            break;
                        // A 0x02 reply with status "00" counts as this radio's acknowledgement of
                        // the 01 command sent by Step2Button1Setup, and leads to the first write
                        // step.
                        case 0x02:
                            // read
                            if (str1.Substring(24, 2) == "00")
                            {
                                ansflag[1] = 1;
                                CheckSettingZigbee();
                            }
                            break;
                        case 0xD1:
                            // read
                            if (str1.Substring(8, 2) == "03" && str1.Substring(28, 2) == "00")
                            {
                                ansflag[1] = 1;
                                CheckSettingParData();
                            }
                            // default
                            if (str1.Substring(8, 2) == "01")
                            {
                                // The slave's values go to slot 2; the master branch uses slot 1.
                                if(DecodeCMD0xD101(2, str1))
                                {
                                    goodans[1] |= BIT3;
                                    if (gStrShowDef != "00")
                                        Step2Module2.Show();
                                }
                            }
                            break;
                        // A 0xD3 reply with sub-code "03" counts toward the final step.
                        case 0xD3:
                            // read
                            if (str1.Substring(8, 2) == "03")
                            {
                                ansflag[1] = 1;
                                CheckSettingMakePair();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Read even when the slave queue was empty on this tick, so the two radios are handled
            // independently.
            if (QZClass.MasterStreamData.Count() > 0)
            {
                str2 = QZClass.MasterStreamData.Get();
                if (str2.Length > 12)
                {
                    switch (int.Parse(str2.Substring(6, 2), NumberStyles.AllowHexSpecifier))
                    {
                        case 0x14:
                            // Unlike the slave branch, a failed check here just falls through to
                            // the end of the tick.
                            if (DecodeCMD0x14(0, 1, str2))
                            {
                                QZClass.MasterStream.SendQRCommand("de" + Step2TextBox[0, 0].Text);
                                goodans[0] |= BIT0;
                            }
                            break;
                        case 0xDF:
                            DecodeCMD0xDF(0, str2);
                            QZClass.MasterStream.SendQRCommand("03" + Step2TextBox[0, 0].Text + "0002");
                            goodans[0] |= BIT1;
                            break;
                        case 0x04:
                            DecodeCMD0x04(0, str2);
                            QZClass.MasterStream.SendQRCommand("D000" + gCMDVersion + Step2TextBox[0, 0].Text);
                            goodans[0] |= BIT2;
                            break;
                        case 0xDD:
                            // read
                            if (str2.Substring(24, 2) == "00")
                            {
                                ansflag[0] = 1;
                                CheckSettingRS232();
                            }
                            break;
                        case 0x02:
                            // read
                            if (str2.Substring(24, 2) == "00")
                            {
                                ansflag[0] = 1;
                                CheckSettingZigbee();
                            }
                            break;
                        case 0xD1:
                            // read
                            if (str2.Substring(8, 2) == "03" && str2.Substring(28, 2) == "00")
                            {
                                ansflag[0] = 1;
                                CheckSettingParData();
                            }
                            // default
                            if (str2.Substring(8, 2) == "01")
                            {
                                if (DecodeCMD0xD101(1, str2))
                                {
                                    goodans[0] |= BIT3;
                                    if (gStrShowDef != "00")
                                        Step2Module1.Show();
                                }
                            }
                            break;
                        case 0xD3:
                            // read
                            if (str2.Substring(8, 2) == "03")
                            {
                                ansflag[0] = 1;
                                CheckSettingMakePair();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        #endregion 

        /// <summary>
        /// Once both radios have BIT0 set from a passed 0x14 reply, and BIT1 and BIT2 from the DF and
        /// 04 replies that fill the rest of the values setup writes, it relabels the first button as
        /// the setup button, moves its Click handler from reading to Step2Button1Setup, and stops
        /// itself so the swap happens once.
        /// </summary>
        private void SendCommand_Tick(object sender, EventArgs e)
        {
            int nReady = BIT0 | BIT1 | BIT2;
            if ((goodans[0] & nReady) == nReady && (goodans[1] & nReady) == nReady)
            {
                Step2Button[0].Text = Properties.Resources.Step2Button1Master;
                // Removing a newly built delegate still detaches the existing handler, because
                // delegates compare equal by method and target.
                Step2Button[0].Click -= new System.EventHandler(Step2ButtonRead);
                Step2Button[0].Click += new EventHandler(Step2Button1Setup);
                SendCommand.Enabled = false;
            }
        }

        /// <summary>
        /// Starts the write sequence. Both PAN IDs must be exactly four characters, or it stops.
        /// Differing PAN IDs or channels, compared case-insensitively, only raise a Yes/No prompt,
        /// and No cancels. It then locks every setting control, creates PBB[0] for ChangeSettingImg
        /// to draw into, and sends the 01 command to both radios; their 0x02 acknowledgements lead
        /// to CheckSettingZigbee.
        /// </summary>
        private void Step2Button1Setup(object sender, EventArgs e)
        {
            string checkmsg = string.Empty;
            if (Step2TextBox[0, 1].Text.Length != 4 || Step2TextBox[1, 1].Text.Length != 4)
            {
                checkmsg += Properties.Resources.Step2ErrorPanidLenth + Environment.NewLine;
                MessageBox.Show(Properties.Resources.Step2ErrorPanidLenth, Properties.Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Question);
                return;
            }
            if (Step2TextBox[0, 1].Text.ToUpper() != Step2TextBox[1, 1].Text.ToUpper())
            {
                checkmsg += Properties.Resources.Step2ErrorPanid + Environment.NewLine;
            }
            if (Step2Combobox[0, 0].Text.ToUpper() != Step2Combobox[1, 0].Text.ToUpper())
            {
                checkmsg += Properties.Resources.Step2ErrorChannel;
            }
            if (checkmsg.Length > 0)
            {
                if (MessageBox.Show(checkmsg, Properties.Resources.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }

            // From here the user can no longer change the values, because every later step reads
            // them from these controls.
            panel1.BackgroundImage = Properties.Resources.RS232Step3;
            // Mask button1
            Step2Button[0].Enabled = false;
            int i, j;
            for (i = 0; i < 2; i++)
            {
                for (j = 0; j < 2; j++)
                {
                    Step2TextBox[i, j].Enabled = false;
                }
            }
            for (i = 0; i < 2; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    Step2Combobox[i, j].Enabled = false;
                }
            }
            // Update
            PBB[0] = new PictureBox();
            PBB[0].Top = 80;
            PBB[0].Left = 33;
            PBB[0].Parent = panel1;
            PBB[0].SizeMode = PictureBoxSizeMode.AutoSize;
            PBB[0].Image = Properties.Resources.RS232Step3_0;
           
            // Send Command => 01 byAdd 0002 PanID Channel (Level)
            ansflag[0] = 0;
            // Example: address A, PAN ID "1234" and "0B-2460MHz" produce "01" + A + "0002" +
            // "1234" + "0B" + "00".
            QZClass.MasterStream.SendQRCommand("01" + Step2TextBox[0, 0].Text + "0002" + Step2TextBox[0, 1].Text + Step2Combobox[0, 0].Text.Substring(0, 2) + "00");
            ansflag[1] = 0;
            QZClass.SlaveStream.SendQRCommand("01" + Step2TextBox[1, 0].Text + "0002" + Step2TextBox[1, 1].Text + Step2Combobox[1, 0].Text.Substring(0, 2) + "00");
        }
    }
}
