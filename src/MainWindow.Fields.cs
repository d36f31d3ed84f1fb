/*
 * Holds the window's shared state: the serial port with the queue, send thread, flags and timers
 * that move data between it and the UI; byte and flag arrays mirroring chip registers; programming
 * parameters; and buffers for register text files. The checkbox helpers keep each option's input
 * enabled only while its box is ticked. They also keep the select-all box consistent: unticking an
 * option clears it, and ticking one re-checks whether all fourteen are ticked. Two button helpers
 * enable or disable the five chip-operation buttons as a group.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Collections;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
                        
namespace SerialCom
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
     
    public partial class MainWindow : Window  
    {
        /* --------------- 串口与收发 --------------- */
        SerialPort ComPort = new SerialPort();
        Queue recQueue = Queue.Synchronized(new Queue());   //串口事件线程与ComRec线程共用的接收队列
        string received = "";
        Thread _ComSend;
        bool Sending = false, Listening = false, WaitClose = false, ComPortIsOpen = false;
        System.Timers.Timer autoSendTick = new System.Timers.Timer();
        DispatcherTimer ShowTimer;
        string[] ports;
        ObservableCollection<customer> comList = new ObservableCollection<customer>();
        SendSetting SendSet = new SendSetting();

        /// <summary>
        /// Send 传给发送线程 ComSend 的指令
        /// </summary>
        class SendSetting
        {
            public string SendSetData;
            public bool SendSetMode;
        }

        /* --------------- 芯片数据 --------------- */
        // 0..10 对应寄存器 0x25,0x29,0x30,0x31,0x32,0x33,0x34,0x38,0x3E,0x3F,0x40；11、12 为角度寄存器 0x03、0x04
        byte[] Read_ChipData = new byte[13];
        /// <summary>
        /// Sized like Read_ChipData, so the same 0..12 index can address each copy.
        /// </summary>
        byte[] Read_ChipData_power = new byte[13];
        byte[] Read_ChipData_poweron = new byte[13];
        byte[] Read_ChipData_read = new byte[13];
        byte[] UI_PrintfData = new byte[13];
        byte[] Dat_readback = new byte[13];
        byte[] Dat_write = new byte[8];
        byte[] Hex_GUIData = new byte[13];
        byte[] Read_OtherCheckData = new byte[3];   //寄存器 0x24,0x27,0x28
        byte Read_ChipID = 0;                       //寄存器 0x22
        /// <summary>
        /// Eleven addresses in the same order as indices 0..10 of the chip-data arrays; for
        /// example, SEND_ADDR_HEX[7] is "0038", for register 0x38. The angle registers at 11 and 12
        /// have no entry here.
        /// </summary>
        string[] SEND_ADDR_HEX = { "0025", "0029", "0030", "0031", "0032", "0033", "0034", "0038", "003E", "003F", "0040" };
        /// <summary>
        /// Has 13 slots, two more than SEND_ADDR_HEX, so indices 11 and 12 have no matching address
        /// string.
        /// </summary>
        string[] SEND_DATA_HEX = new string[13];

        /* --------------- 标志位 --------------- */
        bool[] SEND_DATA_EN = new bool[13];
        bool[] SEND_DATA_CK = new bool[8];
        bool[] Flag_DataCheck = new bool[12];
        bool[] Flag_ReadUpdata = new bool[13];
        bool[] Flag_Read_OtherCheckData = new bool[3];
        bool[] PowerOnCheck = new bool[11];
        bool Flag_SETview = false, Flag_Reg = false, Flag_MDorAU = true, Flag_TabCon = false, Flag_SELAngle = false;
        bool Flag_Check = false, Flag_DatUPD = false, Flag_PowerOnCheck = false, Check_as = false;
        bool BtnPowerIsOpen = false, BtnCalIsOpen = false;
        byte Read_Count = 0;

        /* --------------- 编程参数 --------------- */
        float Read_Zdeg = 0, ReZero = 0;
        double ReCheckZero = 0, Zero_deg = 0, ZERO_POS_Offset = 0;
        uint Read_ABZ = 0, Read_UVW = 0;
        ushort Hex_Zero = 0, ABZ_RES = 0, ABZ1_RES = 0, UVW_RES = 0, tUSER_ID = 0;
        byte Hex_ABZ = 0, Hex_UVW = 0, Hex_DIR = 0, Hex_ZWID = 0, Hex_HYST = 0, Hex_PWMSEL = 0, Hex_PWMFQ = 0, Hex_PWMPOL = 0;

        /* --------------- 文件与日志 --------------- */
        string[] Reg_sendaddr = new string[60];
        /// <summary>
        /// Together with Reg_sendaddr, this forms the 60-row register table; Write_to_file2 reads
        /// entries 0..59 of both.
        /// </summary>
        string[] Reg_senddata = new string[60];
        string[] WriteTofile = new string[68];
        /// <summary>
        /// 244 slots = 4 header cells plus 60 rows × 4 cells (address, tab, data, line break),
        /// filled by Write_to_file2.
        /// </summary>
        string[] WriteTofile2 = new string[244];
        string File_Writetxt = "", File_Writetxt2 = "", File_Readtxt = "", File_Readtxt2 = "", Hardware_Version = "";
        Microsoft.Win32.SaveFileDialog logFile = new Microsoft.Win32.SaveFileDialog();
        string logFile_path, logFile_Name;

        public MainWindow()
        {
            // Builds the controls declared in MainWindow.xaml; the named checkboxes, text boxes
            // and buttons used below exist only after this call.
            InitializeComponent();
        }

        //"#AARRGGBB" 转换为颜色
        private Color Color_ChangeString(string sColor)
        {
            // ColorConverter throws rather than returning a default when the string is not a
            // recognised colour, so callers must pass a valid value such as "#FF00FF00".
            return (Color)ColorConverter.ConvertFromString(sColor);
        }

        /* --------------- 勾选项 --------------- */
        //所有选项都勾选时，全选也勾选
        private void check_all()
        {
            // IsChecked is bool?, so comparing with true counts an indeterminate (null) box as
            // unticked. This method only ever sets Cb_All to true; clearing it is left to each
            // option's unticked branch.
            if (Cb_UVW.IsChecked == true && Cb_Zdeg.IsChecked == true && Cb_Zoffset.IsChecked == true && Cb_DIR.IsChecked == true
                && Cb_Zplu.IsChecked == true && Cb_ZEDGE.IsChecked == true && Cb_ZPHASE.IsChecked == true && Cb_USER_ID.IsChecked == true
                && Cb_PWM_SEL.IsChecked == true && Cb_PWM_FQ.IsChecked == true && Cb_PWM_POL.IsChecked == true && Cb_BW.IsChecked == true
                && Cb_HYST.IsChecked == true && Cb_CALFREQ.IsChecked == true)
            {
                Cb_All.IsChecked = true;
            }
        }

        //全选：所有选项跟随全选的状态
        private void cb_all()
        {
            // Copies Cb_All's state, null included, onto all fourteen options. It then runs each
            // option's handler so the enabled state of its inputs follows the new tick state.
            bool? bAll = Cb_All.IsChecked;
            Cb_UVW.IsChecked = bAll; Cb_Zdeg.IsChecked = bAll; Cb_Zoffset.IsChecked = bAll; Cb_DIR.IsChecked = bAll;
            Cb_Zplu.IsChecked = bAll; Cb_ZEDGE.IsChecked = bAll; Cb_ZPHASE.IsChecked = bAll; Cb_USER_ID.IsChecked = bAll;
            Cb_PWM_SEL.IsChecked = bAll; Cb_PWM_FQ.IsChecked = bAll; Cb_PWM_POL.IsChecked = bAll; Cb_BW.IsChecked = bAll;
            Cb_HYST.IsChecked = bAll; Cb_CALFREQ.IsChecked = bAll;
            // Handlers such as cb_UVW re-tick Cb_All through check_all when their box is ticked
            // and clear it when unticked, so the select-all box ends up matching the options.
            cb_UVW(); cb_Zdeg(); cb_Zoffset(); cb_DIR(); cb_Zplu(); cb_Zedge(); cb_Zphase(); cb_userid();
            cb_PWM_SEL(); cb_PWM_FQ(); cb_PWM_POL(); cb_BW(); cb_HYST(); cb_CALFREQ();
        }

        //输出模式改变后，按新模式重新检查分辨率
        private void cb_UorA()
        {
            // An empty resolution box is skipped, so uvw_textchange only runs when there is a
            // value to re-check against the new mode.
            if (tb_UVW.Text != "")
            {
                uvw_textchange();
            }
        }

        private void cb_UVW()
        {
            // Both the mode selector tb_UorA and the resolution box tb_UVW follow this one
            // checkbox.
            if (Cb_UVW.IsChecked == true)
            {
                tb_UorA.IsEnabled = true;
                tb_UVW.IsEnabled = true;
                check_all();
            }
            else { tb_UorA.IsEnabled = false; tb_UVW.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        /// <summary>
        /// Follows the cb_UVW pattern for a single input, tb_Zpulse; the handlers below do the same
        /// for their own boxes.
        /// </summary>
        private void cb_Zplu()
        {
            if (Cb_Zplu.IsChecked == true)
            {
                tb_Zpulse.IsEnabled = true;
                check_all();
            }
            else { tb_Zpulse.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_Zedge()
        {
            if (Cb_ZEDGE.IsChecked == true)
            {
                tb_ZEDGE.IsEnabled = true;
                check_all();
            }
            else { tb_ZEDGE.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_Zphase()
        {
            if (Cb_ZPHASE.IsChecked == true)
            {
                tb_ZPHASE.IsEnabled = true;
                check_all();
            }
            else { tb_ZPHASE.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_Zdeg()
        {
            if (Cb_Zdeg.IsChecked == true)
            {
                tb_zero_po.IsEnabled = true;
                check_all();
            }
            else { tb_zero_po.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_Zoffset()
        {
            if (Cb_Zoffset.IsChecked == true)
            {
                tb_zero_of.IsEnabled = true;
                check_all();
            }
            else { tb_zero_of.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_DIR()
        {
            if (Cb_DIR.IsChecked == true)
            {
                tb_DIR.IsEnabled = true;
                check_all();
            }
            else { tb_DIR.IsEnabled = false; Cb_All.IsChecked = false; }

        }

        /* --------------- 操作按键 --------------- */
        private void Button_ALLisfalse()
        {
            // Button_ALListrue re-enables exactly these five buttons, so the two lists must be
            // kept in step.
            btn_write.IsEnabled = false;
            btn_Read.IsEnabled = false;
            btn_Zero_deg.IsEnabled = false;
            btn_Cal_EN.IsEnabled = false;
            btn_CAL_READ.IsEnabled = false;
        }
        private void Button_ALListrue()
        {
            btn_write.IsEnabled = true;
            btn_Read.IsEnabled = true;
            btn_Zero_deg.IsEnabled = true;
            btn_Cal_EN.IsEnabled = true;
            btn_CAL_READ.IsEnabled = true;
        }
    }
}
