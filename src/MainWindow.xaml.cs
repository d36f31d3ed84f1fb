/*
 * Partial MainWindow code for a WPF tool that drives a chip programmer over a serial port. It
 * opens and closes the port, sends text commands on worker threads, turns register bytes read back
 * from the chip into readable settings in the log box and option controls, and mirrors every log
 * line into a hidden, read-only text file. Register values arrive through CheckIntoData, which
 * files them into Read_ChipData and companion arrays by address. PowerOn_DatareadCheck then
 * compares two reads before PrintfData or PowerOn_Readcheck uses them. Window_Loaded has to run
 * first, because it creates the log file, fills the option lists, sets port timeouts and hooks up
 * the receive handlers. Flag_SETview decides whether decoded values are pushed back into the
 * controls.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;//系统文件引用
namespace SerialCom
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ticking the box enables the matching selector and lets check_all re-evaluate the master
        /// box. Unticking disables the selector and always clears Cb_All, because not every option
        /// is selected any more.
        /// </summary>
        private void cb_PWM_FQ()
        {
            if (Cb_PWM_FQ.IsChecked == true)
            {
                tb_PWM_FQ.IsEnabled = true; check_all();
            }
            else { tb_PWM_FQ.IsEnabled = false; Cb_All.IsChecked = false; }

        }

        private void cb_PWM_POL()
        {
            if (Cb_PWM_POL.IsChecked == true)
            {
                tb_PWM_POL.IsEnabled = true; check_all();
            }
            else { tb_PWM_POL.IsEnabled = false; Cb_All.IsChecked = false; }

        }

        private void cb_PWM_SEL()
        {
            if (Cb_PWM_SEL.IsChecked == true)
            {
                tb_PWM_SEL.IsEnabled = true;
                check_all();
            }
            else { tb_PWM_SEL.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        /// <summary>
        /// Same enable/disable pattern for the hysteresis selector, whose value ReadData_HYST
        /// decodes from bits spread over two registers.
        /// </summary>
        private void cb_HYST()
        {
            if (Cb_HYST.IsChecked == true)
            {
                tb_HYST.IsEnabled = true;
                check_all();
            }
            else { tb_HYST.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_CALFREQ()
        {
            if (Cb_CALFREQ.IsChecked == true)
            {
                tb_CALFREQ.IsEnabled = true;
                check_all();
            }
            else { tb_CALFREQ.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_BW()
        {
            if (Cb_BW.IsChecked == true)
            {
                tb_BW.IsEnabled = true;
                check_all();
            }
            else { tb_BW.IsEnabled = false; Cb_All.IsChecked = false; }

        }
        private void cb_userid()
        {
            if (Cb_USER_ID.IsChecked == true)
            {
                tb_USERID.IsEnabled = true;
                check_all();
            }
            else { tb_USERID.IsEnabled = false; Cb_All.IsChecked = false; }

        }

        /// <summary>
        /// Fills each option selector with string items and picks a default by setting
        /// SelectedValue to one of the same strings.
        /// </summary>
        private void ITEMS_init()
        {
            // The order of the Z pulse items follows the 3-bit code decoded in ReadData_ZPLU:
            // codes 0x00 to 0x60, in steps of 0x10, give these seven entries in turn.
            tb_Zpulse.Items.Add("1 LSB");
            tb_Zpulse.Items.Add("2 LSB");
            tb_Zpulse.Items.Add("4 LSB");
            tb_Zpulse.Items.Add("8 LSB");
            tb_Zpulse.Items.Add("12 LSB");
            tb_Zpulse.Items.Add("16 LSB");
            tb_Zpulse.Items.Add("180°");
            tb_Zpulse.SelectedValue = "1 LSB";
            tb_DIR.Items.Add("逆时针");
            tb_DIR.Items.Add("顺时针");
            tb_DIR.SelectedValue = "逆时针";
            tb_ZEDGE.Items.Add("Z的上升沿对齐0°");
            tb_ZEDGE.Items.Add("Z的下降沿对齐0°");
            tb_ZEDGE.SelectedValue = "Z的上升沿对齐0°";
            tb_ZPHASE.Items.Add("A上升沿");
            tb_ZPHASE.Items.Add("A下降沿");
            tb_ZPHASE.Items.Add("B上升沿");
            tb_ZPHASE.Items.Add("B下降沿");
            tb_ZPHASE.SelectedValue = "A上升沿";
            // The ranges in these labels match the decoded values in PrintfData: Read_ABZ spans 1
            // to 1024 and Read_UVW spans 1 to 16.
            tb_UorA.Items.Add("AB(1~1024)");
            tb_UorA.Items.Add("UVW 极对数(1~16)");
            tb_UorA.SelectedValue = "AB(1~1024)";
            tb_PWM_SEL.Items.Add("模拟输出");
            tb_PWM_SEL.Items.Add("PWM输出");
            tb_PWM_SEL.SelectedValue = "模拟输出";
            // The hysteresis items are listed in code order 0 to 6, as decoded in ReadData_HYST,
            // which is why 0 LSB comes after 8 LSB.
            tb_HYST.Items.Add("1 LSB");
            tb_HYST.Items.Add("2 LSB");
            tb_HYST.Items.Add("4 LSB");
            tb_HYST.Items.Add("8 LSB");
            tb_HYST.Items.Add("0 LSB");
            tb_HYST.Items.Add("0.25 LSB");
            tb_HYST.Items.Add("0.5 LSB");
            tb_HYST.SelectedValue = "1 LSB";
            // Each calibration range is half the one before it, from [3200, 6400) down to [25,
            // 50), eight entries in all.
            tb_CALFREQ.Items.Add("[3200, 6400)");
            tb_CALFREQ.Items.Add("[1600, 3200)");
            tb_CALFREQ.Items.Add("[800, 1600)");
            tb_CALFREQ.Items.Add("[400, 800)");
            tb_CALFREQ.Items.Add("[200, 400)");
            tb_CALFREQ.Items.Add("[100, 200)");
            tb_CALFREQ.Items.Add("[50, 100)");
            tb_CALFREQ.Items.Add("[25, 50)");
            tb_CALFREQ.SelectedValue = "[3200, 6400)";
            tb_BW.Items.Add("基础值");
            tb_BW.Items.Add("2倍基础值");
            tb_BW.Items.Add("4倍基础值");
            tb_BW.Items.Add("8倍基础值");
            tb_BW.Items.Add("16倍基础值");
            tb_BW.Items.Add("32倍基础值");
            tb_BW.Items.Add("64倍基础值");
            tb_BW.Items.Add("128倍基础值");
            tb_BW.SelectedValue = "基础值";
            tb_PWM_FQ.Items.Add("1000Hz");
            tb_PWM_FQ.Items.Add("500Hz");
            tb_PWM_FQ.SelectedValue = "1000Hz";
            tb_PWM_POL.Items.Add("高电平有效");
            tb_PWM_POL.Items.Add("低电平有效");
            tb_PWM_POL.SelectedValue = "高电平有效";
            // Runs after every default is set, so PWM_SELChange2 sees the default output mode
            // selection.
            PWM_SELChange2();
        }
        /* --------------- 软件初始化 ---------------- */
        /************ 时钟和计时模块 ****************/

        private void ShowTime()     /* 打印时间 */
        {
            // The format includes seconds, so the label changes on every tick of the one-second
            // timer started in Window_Loaded.
            Lbtime_show.Content = DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss");
        }
        private void AddTime_Torectext()       /* 时间记录，加时间打印信息 */
        {
            // Appends an HH:mm:ss marker framed by dashes. Because it goes through GUI_RecText, it
            // also lands in the log file.
            GUI_RecText(DateTime.Now.ToString("--HH:mm:ss--\n"), true);
        }
        /// <summary>
        /// Tick handler for ShowTimer. The sender and event arguments are not used.
        /// </summary>
        public void ShowCurTimer(System.Object sender, System.EventArgs e)   /* 时间显示 */
        {
            ShowTime();
        }
        /*****************Btn_result结果选择位置**********************/
        /*传入0 浅灰色，初始化状态
         传入1 绿色，编程成功状态
         传入2 红色，编程失败状态
         启动时为0*/
        private void Btn_rResultChoose(byte rChoose)
        {
            // Any value other than 0, 1 or 2 matches no case and leaves the button unchanged.
            switch (rChoose)
            {
                case 0:
                    btn_rResult.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xe6, 0xe6, 0xe6));
                    btn_rResult.Content = "";
                    break;

                case 1:
                    btn_rResult.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x64, 0xff, 0x64));
                    btn_rResult.Content = "成功";
                    break;

                case 2:
                    btn_rResult.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xff, 0x58, 0x58));
                    btn_rResult.Content = "失败";
                    break;
            }
        }
        /************************************ 软件初始化 ************************************/
        /* ---------------- GUI窗口载入 ---------------- */
        //弹出栏被加载完毕，对控件元素做初始化
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The name carries a yyyyMMddHHmmss timestamp, so each start of the program writes to
            // a new log: MT6701CT_, fourteen digits, an underscore, then log.txt.
            logFile_Name = "MT6701CT_" + DateTime.Now.ToString("yyyyMMddHHmmss_") + "log.txt";//创建临时读写路径
            logFile_path = Environment.CurrentDirectory;
            // logFile.FileName ends up as the full log path. File_ComLog rebuilds that path from
            // logFile_path and logFile_Name on every write.
            logFile.InitialDirectory = logFile_path;
            logFile.FileName = logFile_Name;
            logFile.Filter = "TXT文本|*.txt";
            logFile.RestoreDirectory = true;
            // From here on, logFile_path names the PB009log subfolder of the working directory,
            // not the working directory itself.
            logFile_path = System.IO.Path.Combine(logFile_path, "PB009log");//确认此目录文件夹已创建完毕
            DirectoryInfo TempFolder = new DirectoryInfo(logFile_path);
            if (!TempFolder.Exists)
            {
                TempFolder.Create();
            }
            Directory.CreateDirectory(logFile_path);
            FileInfo TemFile = new FileInfo(logFile_path);
            TemFile.Attributes = FileAttributes.Hidden;//此文件夹隐藏，防止用户误删除
            logFile.FileName = System.IO.Path.Combine(logFile_path, logFile_Name);
            FileInfo txtFile = new FileInfo(logFile.FileName);
            // A leftover file with the same name is made writable first, because File.Delete fails
            // on a read-only file.
            if (File.Exists(logFile.FileName))
            {
                txtFile.Attributes = FileAttributes.Normal;
                txtFile.IsReadOnly = false;
                File.Delete(logFile.FileName);
            }
            // File.Create returns an open stream. Disposing it at once releases the handle, so
            // AppendAllText can open the file.
            File.Create(logFile.FileName).Dispose();
            File.AppendAllText(logFile.FileName, DateTime.Now.ToString("---yyyy/MM/dd/HH/mm---\n"));
            // txtFile was built before the file existed, but setting its attributes acts on the
            // path, so the new file becomes hidden and read-only. File_ComLog clears read-only
            // around each append.
            txtFile.Attributes = FileAttributes.Hidden;//此文件隐藏，防止用户误删除
            txtFile.IsReadOnly = true;

            //获取电脑系统上的所有端口数组
            ports = SerialPort.GetPortNames();
            //判断端口是否存在
            if (ports.Length > 0)
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    // Each port name is wrapped in a customer object, so the combo box can bind to
                    // its com member for both display and value.
                    comList.Add(new customer { com = ports[i] });
                }
                //把端口数组绑定到asyailableCOMCbobox 控件上
                AvailableComCbobox.ItemsSource = comList;
                AvailableComCbobox.DisplayMemberPath = "com";
                AvailableComCbobox.SelectedValuePath = "com";
                // The first listed port is preselected.
                AvailableComCbobox.SelectedValue = ports[0];
            }
            else
            {
                // With no ports the combo box stays unbound. Button_Open then finds SelectedValue
                // null and refuses to connect.
                MessageBox.Show("无可用端口");
            }
            Register.Visibility = Visibility.Hidden;//默认寄存器界面隐藏
            //窗口activated的时间太短，改成dispatcher
            this.Dispatcher.BeginInvoke(new Action(() => { TabCon_6701.SelectedIndex = 0; }), null);
            Flag_TabCon = false;
            ShowTimer = new System.Windows.Threading.DispatcherTimer();
            ShowTimer.Tick += new EventHandler(ShowCurTimer);   /*定时器的事件处理函数*/
            ShowTimer.Interval = new TimeSpan(0, 0, 0, 1, 0); /*时间间隔1秒*/
            ShowTimer.Start();               /*开始计时并显示当前时间*/
            // Called once directly so the label shows the time immediately, instead of after the
            // first one-second tick.
            ShowTime();
            ITEMS_init();
            // The result button starts in its neutral grey state, and AuToProgramSet(0) runs
            // before any port is opened.
            Btn_rResultChoose(0);
            AuToProgramSet(0);
            // These are set before any Open: reads and writes time out after 8000 ms, and both
            // buffers are 1024 bytes. Com_OPEN only sets the line parameters.
            ComPort.ReadTimeout = 8000;
            ComPort.WriteTimeout = 8000;
            ComPort.ReadBufferSize = 1024;
            ComPort.WriteBufferSize = 1024;
            // Buttons start disabled. The power button stays off until COM_OpenSuccess enables it.
            Button_ALLisfalse();
            btn_Power.IsEnabled = false;
            // Received data is handled both by the ComReceive event and by a separate ComRec
            // thread started here. That thread is a foreground thread, since IsBackground is never
            // set.
            ComPort.DataReceived += new SerialDataReceivedEventHandler(ComReceive);
            new Thread(ComRec).Start();
        }

        //关闭窗口前确认是否关闭
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("确认是否要退出？", "退出", System.Windows.MessageBoxButton.YesNo);
            // Choosing No cancels the close. Yes lets it continue to Window_Closed.
            if (messageBoxResult == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }


        // 关闭窗口的状态
        private void Window_Closed(object sender, EventArgs e)
        {

            Application.Current.Shutdown();
            // Environment.Exit follows Shutdown so that foreground threads, such as the ComRec
            // thread, cannot keep the process alive after the window is gone.
            Environment.Exit(0);
        }

        /* --------------- 串口打开与连接状态 --------------- */
        private void COM_OpenSuccess()  //串口连接成功状态
        {
            // Switches the open button to its disconnect label and marks the port as open.
            // WaitClose, which Com_Close raises while it waits, is cleared for the new connection.
            openBtn.Content = "断开编程器"; openBtn.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xdf, 0x0, 0x0, 0x0));
            OpenImage.Source = new BitmapImage(new Uri("image\\On.png", UriKind.Relative));
            ComPortIsOpen = true;
            WaitClose = false;
            btn_Power.IsEnabled = true;
            AvailableComCbobox.Background = new SolidColorBrush(Color_ChangeString("#FF2D2E2F"));
            AvailableComCbobox.Foreground = new SolidColorBrush(Color_ChangeString("#DFFF5858"));
            // Disabling the port selector prevents choosing another port while connected.
            AvailableComCbobox.IsEnabled = false;
            // Passing false replaces the log box text with a single newline, clearing earlier
            // output before the connection banner. The newline still goes to the log file.
            GUI_RecText("\n", false);
            AddTime_Torectext();
            GUI_RecText("确认编程产品型号:MT6701CT\n设置通信模式:IIC两线制\n设置编程电压:5.0V\n编程器已连接\n等待编程...\n", true);
            if (Flag_MDorAU)
            {
                // The write button is enabled here only when Flag_MDorAU is true.
                btn_write.IsEnabled = true;
            }
            /* 打开串口的同时发送指令让编程器进入编程模式 */
            try
            {
                // Send only starts a thread, so the 100 ms sleep gives that thread time to write.
                // A Send made while Sending is still true would be dropped.
                Send("$V,C,I,6701,0005,0005#");
                Thread.Sleep(100);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("数据发送失败！", "错误");
            }
        }

        //串口连接
        private void Com_OPEN()   
        {
            try
            {
                // SelectedValue is the port name string because SelectedValuePath is com. A null
                // selection would throw and land in the catch, but Button_Open checks for null
                // first.
                ComPort.PortName = AvailableComCbobox.SelectedValue.ToString();
                // Line settings are fixed at 115200 baud, 8 data bits, no parity and one stop bit.
                ComPort.BaudRate = 115200;
                ComPort.Parity = Parity.None;//无校验
                ComPort.DataBits = 8;
                ComPort.StopBits = StopBits.One;
                ComPort.Open();
            }
            catch
            {
                MessageBox.Show("打开失败！\n请检查端口号！");
                // On any failure to open, for example a port already in use, the user is told and
                // GetPort is called. The port stays closed.
                GetPort();
            }
        }

        //串口断开
        private void Com_Close()   
        {
            try
            {
                //关闭
                autoSendTick.Stop();
                ComPort.DiscardOutBuffer();
                ComPort.DiscardInBuffer();
                WaitClose = true;

                // WaitClose is raised before this loop. The loop keeps pumping the UI queue while
                // Listening is true, so Close is only called once Listening has been cleared.
                while (Listening)
                {
                    DispatcherHelper.DoEvents();//让系统执行没执行完的任务
                }
                ComPort.Close();
                WaitClose = false;
                SetAfterClose();
            }
            catch
            {
                // If the exception came with the port already closed, it is handled as a lost
                // connection through SetComLose. Otherwise the close failed with the port still
                // open.
                if (!ComPort.IsOpen)
                {
                    SetComLose();
                }
                else
                {
                    MessageBox.Show("断开失败，原因未知！");
                }
            }
        }

        /* 对各个按键进行定义 */
        //打开，连接
        private void Button_Open(object sender, RoutedEventArgs e)  
        {
            // The cached hardware version and Flag_Reg are cleared on every press, whether
            // connecting or disconnecting.
            Hardware_Version = "";
            Flag_Reg = false;

            if (AvailableComCbobox.SelectedValue == null)
            {
                System.Windows.MessageBox.Show("无可用端口，连接失败!");
                return;
            }
            // ComPortIsOpen, which COM_OpenSuccess sets, decides the direction of the toggle, not
            // ComPort.IsOpen.
            if (!ComPortIsOpen)//如果点击之前为断开状态，进行Open操作
            {
                //打开串口
                Com_OPEN();         /* 打开串口，尝试连接 */

                /* 判断，如果打开了，进行通信 */
                if (ComPort.IsOpen)
                {
                    /* 执行读取硬件确认状态 */
                    try
                    {
                        // This query goes out on a worker thread through Send. The pause lets it
                        // be written before the port is closed below.
                        Send("$V,V,V,0000,0000,0000#");
                        Thread.Sleep(100);
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("数据错误！", "错误");
                        // Returning here skips the Com_Close call below.
                        return;
                    }
                }
                // Every run of the connect path that gets here closes the port again, including
                // when Open failed. ComPortIsOpen is not set anywhere in this method.
                Thread.Sleep(100);
                Com_Close();
            }
            else
            {
                /* 此时按下界面上的“Close”按钮，断开编程连接  */ 
                power_off();   //关闭供电
                Com_Close();    //关闭串口
            }
        }

        //UI侧消息打印，根据标志位判断追加还是覆盖
        private void GUI_RecText(string gtext, bool gAppend)//是否追加
        {
            // Both branches do the same focus, scroll and logging steps; only append versus
            // replace differs. Every text passed in is also written to the log file, including
            // text that replaces the box contents.
            if (gAppend)
            {
                UIAction(delegate
                {
                    Keyboard.Focus(recTBox);
                    recTBox.AppendText(gtext);
                    // Both recScrol and recTBox are scrolled to the end so the newest text stays
                    // in view.
                    recScrol.ScrollToBottom();
                    recTBox.ScrollToEnd();
                    File_ComLog(gtext);
                });
            }
            else
            {
                UIAction(delegate
                {
                    Keyboard.Focus(recTBox);//先将焦点设置到打印界面
                    recTBox.Text = gtext;
                    recScrol.ScrollToBottom();
                    recTBox.ScrollToEnd();
                    File_ComLog(gtext);
                });
            }
        }
        //写入日志文件
        private void File_ComLog(string Writelog)
        {
            // The work runs synchronously on the window's dispatcher, so a caller on a worker
            // thread waits until the text is written. lock(this) also serialises writers with
            // ComSend, which takes the same lock.
            this.Dispatcher.Invoke(new Action(() =>
            {
                 lock (this)
                {
                    DirectoryInfo TempFolder = new DirectoryInfo(logFile_path);
                    // If the log folder has gone missing while running, it is recreated and hidden
                    // again. This relies on logFile_path already pointing at the PB009log folder,
                    // as set in Window_Loaded.
                    if (!TempFolder.Exists)
                    {
                        TempFolder.Create();
                        Directory.CreateDirectory(logFile_path);
                        FileInfo TemFile = new FileInfo(logFile_path);
                        TemFile.Attributes = FileAttributes.Hidden;
                    }
                    logFile.FileName = System.IO.Path.Combine(logFile_path, logFile_Name);
                    FileInfo txtFile = new FileInfo(logFile.FileName);
                    if (File.Exists(logFile.FileName))
                    {
                        // The file is kept read-only between writes, so each append clears the
                        // flag and then sets it back.
                        txtFile.IsReadOnly = false;
                        File.AppendAllText(logFile.FileName, Writelog);
                        txtFile.IsReadOnly = true;
                    }
                    else
                    {
                        // A missing file is recreated with a header line that, unlike the one in
                        // Window_Loaded, includes seconds. It is then made read-only and hidden.
                        File.Create(logFile.FileName).Dispose();
                        File.AppendAllText(logFile.FileName, DateTime.Now.ToString("---yyyy/MM/dd/HH/mm/ss---\n"));
                        File.AppendAllText(logFile.FileName, Writelog);
                        txtFile.IsReadOnly = true;
                        txtFile.Attributes |= FileAttributes.Hidden;
                    }
                }
            }));
        }

        // 串口发送
        //串口发送有线程加锁
        private void Send(string text)  
        {
            // While a previous send is in progress, the new text is dropped, not queued. Sending
            // is only set once the worker thread holds the lock in ComSend.
            if (Sending)
            {
                return;
            }
            _ComSend = new Thread(ComSend);
            // Each send thread gets a SendSet of its own, so a second Send that starts before
            // the first thread reads its command cannot overwrite it.
            SendSet = new SendSetting();
            SendSet.SendSetData = text;//传入发送的指令
            // Every call through Send sets SendSetMode to false. ComSend reads only SendSetData.
            SendSet.SendSetMode = false;
            _ComSend.Start(SendSet);
        }
        private void ComSend(object obj)    // 实现串口发送
        {
            lock (this)
            {
                Sending = true;
                byte[] data = null;
                string text = ((SendSetting)obj).SendSetData;
                // The commands passed in this file are plain ASCII, so each character becomes one
                // byte.
                data = System.Text.Encoding.Default.GetBytes(text);
                try
                {
                    // Example: 2500 bytes give num_chunk 2. Full chunks are written from offsets 0
                    // and 1000, then the remaining 500 bytes from offset 2000. Exactly 1000 bytes
                    // writes one chunk and skips the remainder step, and an empty string writes
                    // nothing.
                    int num_chunk = data.Length / 1000;  //解决com大数据一次性发送出错的问题，最大一次性1000byte

                    for (int i = 0; i < num_chunk; i++)
                    {
                        ComPort.Write(data, i * 1000, 1000);
                        UIAction(delegate { });
                    }
                    if ((data.Length % 1000) != 0)
                    {
                        ComPort.Write(data, num_chunk * 1000, data.Length % 1000);
                        UIAction(delegate { });
                    }
                }
                catch (Exception)
                {
                    // A failed write is reported on the UI. If the port has gone, SetComLose
                    // handles the lost connection; otherwise a generic message is shown.
                    UIAction(delegate
                    {
                        if (!ComPort.IsOpen)
                        {
                            SetComLose();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("数据发送失败，原因未知！");
                        }
                    });
                }
                // Sending is cleared before the thread ends, so the next Send is accepted.
                Sending = false;
                Thread.CurrentThread.Abort();
            }
        }


        /* ---------------- 编程读取操作相关 ---------------- */
        //打印读出的ABZ状态
        private void ReadData_ABZ()     
        {
            // Read_ABZ has already been computed by PrintfData or UpData before this runs.
            GUI_RecText("ABZ分辨率: " + System.Convert.ToString(Read_ABZ) + "\n\n", true);
            // With Flag_SETview set, the decoded value is pushed back into the controls. The same
            // pattern repeats in each ReadData_ method; here cb_UorA is also called so the view
            // matches the chip.
            if (Flag_SETview == true)
            {
                tb_UorA.SelectedValue = "AB(1~1024)";    /*tb_UorA 选择AB输出*/
                tb_UVW.Text = System.Convert.ToString(Read_ABZ);
                cb_UorA();
            }
           
        }
        //打印读出的UVW状态
        private void ReadData_UVW()      
        {
            // Bit 6 (0x40) of Read_ChipData[1], which holds register 0x29, selects the UVW
            // display. When the bit is clear, the AB resolution is shown instead; for example,
            // 0x40 shows UVW and 0x00 goes to ReadData_ABZ.
            if ((Read_ChipData[1] & 0x40) == 0x40)   /*判断是否 ABZ模式，否则就是UVW模式*/
            {
                // Both outcomes of this bit 7 test on Read_ChipData[0] (register 0x25) print and
                // select the same things, so the bit does not change what is shown.
                if ((Read_ChipData[0] & 0x80) == 0x80)  /* 判断是偶数0 还是奇数1？*/
                {
                    GUI_RecText("UVW极对数: " + System.Convert.ToString(Read_UVW) + "\n\n", true);//打印数据状态
                    if (Flag_SETview == true)
                    {
                        tb_UorA.SelectedValue = "UVW 极对数(1~16)";    //选择输出UVW模式

                        tb_UVW.Text = System.Convert.ToString(Read_UVW);    //获取到的数据状态
                        cb_UorA();
                    }
                }
                else
                {
                    GUI_RecText("UVW极对数: " + System.Convert.ToString(Read_UVW) + "\n\n", true);
                    if (Flag_SETview == true)
                    {
                        tb_UorA.SelectedValue = "UVW 极对数(1~16)";    /*编程器界面也选择UVW模式*/

                        tb_UVW.Text = System.Convert.ToString(Read_UVW);    /*在文本框中输出极对数*/
                        cb_UorA();
                    }
                }
            }
            else
            {
                ReadData_ABZ();
            }
        }

        //打印读出的ZPLU状态
        private void ReadData_ZPLU()    
        {
            GUI_RecText("Z脉冲宽度: ", true);
            // Bits 6 to 4 of Read_ChipData[4] (register 0x32) hold the Z pulse code. For example,
            // 0x35 masks to 0x30 and shows 8 LSB. All eight masked values are covered, and 0x70
            // shows 1 LSB like 0x00.
            switch (Read_ChipData[4] & 0x70)
            {
                case 0x00:
                    GUI_RecText("1 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "1 LSB";
                    }
                    break;
                case 0x10:
                    GUI_RecText("2 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "2 LSB";
                    }
                    break;
                case 0x20:
                    GUI_RecText("4 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "4 LSB";
                    }
                    break;
                case 0x30:
                    GUI_RecText("8 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "8 LSB";
                    }
                    break;
                case 0x40:
                    GUI_RecText("12 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "12 LSB";
                    }
                    break;
                case 0x50:
                    GUI_RecText("16 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "16 LSB";
                    }
                    break;
                case 0x60:
                    GUI_RecText("180°", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "180°";
                    }
                    break;
                case 0x70:
                    GUI_RecText("1 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_Zpulse.SelectedValue = "1 LSB";
                    }
                    break;
            }
            GUI_RecText("\n\n", true);
            recScrol.ScrollToBottom();
        }

        //打印读出的DIR状态
        private void ReadData_DIR()      
        {
            // Bit 1 (0x02) of register 0x29 gives the direction: set shows clockwise and clear
            // shows counterclockwise.
            if ((Read_ChipData[1] & 0x02) == 0x02)
            {
                GUI_RecText("磁铁旋转方向: 顺时针\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_DIR.SelectedValue = "顺时针";
                }
            }
            else
            {
                GUI_RecText("磁铁旋转方向: 逆时针\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_DIR.SelectedValue = "逆时针";
                }
            }
        }

        //打印读出的PWM_POL状态
        private void ReadData_PWMPOL()    
        {
            // Bit 6 of Read_ChipData[7] (register 0x38): set means active low, clear means active
            // high.
            if ((Read_ChipData[7] & 0x40) == 0x40)
            {
                GUI_RecText("PWM有效电平: 低电平有效\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_PWM_POL.SelectedValue = "低电平有效";
                }
            }
            else
            {
                GUI_RecText("PWM有效电平: 高电平有效\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_PWM_POL.SelectedValue = "高电平有效";
                }
            }
        }

        //打印读出的PWM_FQ状态
        private void ReadData_PWMFQ()     
        {
            // Bit 7 of register 0x38: set gives 500 Hz, clear gives 1000 Hz.
            if ((Read_ChipData[7] & 0x80) == 0x80)
            {
                GUI_RecText("PWM输出频率: 500Hz\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_PWM_FQ.SelectedValue = "500Hz";
                }
            }
            else
            {
                GUI_RecText("PWM输出频率: 1000Hz\n\n", true);
                if (Flag_SETview == true)
                {
                    tb_PWM_FQ.SelectedValue = "1000Hz";
                }
            }
        }

        //打印读出的PWM_SEL状态
        private void ReadData_PWMSEL()     
        {
            // Bit 5 of register 0x38 picks the output mode. Masking leaves only 0x00 or 0x20, so
            // exactly one case runs.
            switch (Read_ChipData[7] & 0x20)
            {
                case 0x00:
                    GUI_RecText("输出数据模式: 模拟输出\n\n", true);
                    if (Flag_SETview == true)
                    {
                        tb_PWM_SEL.SelectedValue = "模拟输出";
                    }
                    break;
                case 0x20:
                    GUI_RecText("输出数据模式: PWM输出\n\n", true);
                    if (Flag_SETview == true)
                    {
                        tb_PWM_SEL.SelectedValue = "PWM输出";
                    }
                    /* PWM_SEL 是1时，打印读出的PWM_FQ和PWM_POL状态*/
                    ReadData_PWMFQ();
                    ReadData_PWMPOL();
                    break;
            }
        }

        //打印读出的HYST状态
        private void ReadData_HYST()    
        {
            ushort HYST_Data = 0;
            // The 3-bit code takes bit 7 of register 0x32 as bit 2 and bits 7 and 6 of register
            // 0x34 as bits 1 and 0. Example: Read_ChipData[4] = 0x80 and Read_ChipData[6] = 0x40
            // give 4 | 1 = 5, shown as 0.25 LSB.
            HYST_Data = (ushort)(((Read_ChipData[4] & 0x80) >> 5) | ((Read_ChipData[6] & 0xC0) >> 6));
            GUI_RecText("芯片磁滞: ", true);
            switch (HYST_Data)
            {
                case 0:
                    GUI_RecText("1 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "1 LSB";
                    }
                    break;
                case 1:
                    GUI_RecText("2 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "2 LSB";
                    }
                    break;
                case 2:
                    GUI_RecText("4 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "4 LSB";
                    }
                    break;
                case 3:
                    GUI_RecText("8 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "8 LSB";
                    }
                    break;
                case 4:
                    GUI_RecText("0 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "0 LSB";
                    }
                    break;
                case 5:
                    GUI_RecText("0.25 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "0.25 LSB";
                    }
                    break;
                case 6:
                    GUI_RecText("0.5 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "0.5 LSB";
                    }
                    break;
                case 7:
                    // Code 7 is shown as 1 LSB, the same as code 0.
                    GUI_RecText("1 LSB", true);
                    if (Flag_SETview == true)
                    {
                        tb_HYST.SelectedValue = "1 LSB";
                    }
                    break;
            }
            GUI_RecText("\n\n", true);
        }

        //打印磁铁位置
        private void ReadData_Zero()    
        {
            GUI_RecText("磁铁当前位置: " + Read_Zdeg.ToString("f3") + "°\n\n", true);
            // The position text box is updated regardless of Flag_SETview, with three decimals as
            // in the log line.
            tb_zero_po.Text = Read_Zdeg.ToString("f3");
        }

        //打印读出数据
        private void PrintfData()      
        {
            // Flag_MDorAU changes only the separators here. When it is false, a time stamp is
            // added before the block.
            if (Flag_MDorAU)
            {
                GUI_RecText("\n------------------------\n", true);
            }
            else
            {
                AddTime_Torectext();
                GUI_RecText("\n------------------------\n\n", true);
            }
            // The angle is a 14-bit count: register 0x03 supplies the upper 8 bits and the top 6
            // bits of register 0x04 the rest, scaled by 360/16384. Example: 0x80 and 0x00 give 128
            // * 64 = 8192, and 8192 * 360 / 16384 = 180.000 degrees.
            Read_Zdeg = (float)((((Read_ChipData[11] * 0x40 + Read_ChipData[12] / 4) * 360)) / 16384.0);
            // The AB resolution is the 10-bit value made from the low two bits of register 0x30
            // and all of 0x31, plus one. For example, 0x03 and 0xFF give 3 * 256 + 255 + 1 = 1024,
            // and two zeros give 1.
            Read_ABZ = (uint)((((Read_ChipData[2] & 0x03) * 0x100) + Read_ChipData[3]) + 1);
            // The pole pair count is the upper nibble of register 0x30 plus one, so 0x00 to 0xF0
            // give 1 to 16.
            Read_UVW = (uint)((Read_ChipData[2] >> 4) + 1);
            // This call order fixes the order of lines in the log: output mode, Z pulse,
            // direction, PWM settings, hysteresis, then position.
            ReadData_UVW();
            ReadData_ZPLU();
            ReadData_DIR();
            ReadData_PWMSEL();
            ReadData_HYST();
            ReadData_Zero();//打印磁角度
            if (Flag_MDorAU)
            {
                GUI_RecText("------------------------\n", true);
            }
            else
            {
                GUI_RecText("\n------------------------\n", true);
            }
            recScrol.ScrollToBottom();
        }

        //读取芯片数据进行上电判断
        private void PowerOn_DatareadCheck()     
        {
            // Read_Count drives a two-pass check. The first call stores a copy of the read and
            // calls Vo_Read_ChipData; the second call compares against that copy.
            if (Read_Count == 0)//第一次读取
            {
                // This keeps a copy of the first read, because CheckIntoData goes on filling
                // Read_ChipData during the second read.
                Read_ChipData_power = (byte[])Read_ChipData.Clone();
                Read_Count = 1;
                // Flag_PowerOnCheck stays false between the two reads, so the data does not count
                // as confirmed yet.
                Flag_PowerOnCheck = false;
                Vo_Read_ChipData();
            }
            else if (Read_Count == 1)//第二次读取
            {
                // The second read, compared below with the copy of the first.
                Read_ChipData_poweron = Read_ChipData;
                // Only slots 0 to 10 (registers 0x25 to 0x40 in CheckIntoData's mapping) are
                // compared. The position bytes in slots 11 and 12 are left out, so a change in
                // position between reads does not fail the check.
                for (int l = 0; l < 11; l++)
                {
                    PowerOnCheck[l] = false;
                }
                for (int l = 0; l < 11; l++)//逐次判断两次的读取结果是否一样，不一样为false
                {
                    if (Read_ChipData_power[l] == Read_ChipData_poweron[l])
                    {
                        PowerOnCheck[l] = true;
                    }
                }
                // The flag starts true and is ANDed with each slot result, so a single mismatch
                // among the 11 bytes makes it false.
                Flag_PowerOnCheck = true;
                for (int l = 0; l < 11; l++)           //两次读取数据一致，将Flag判断标志位置为true，存储该数据为Read_ChipData_Last
                {
                    Flag_PowerOnCheck &= PowerOnCheck[l];
                }
                if (Flag_PowerOnCheck == true)
                {
                    // When the reads match, Flag_MDorAU chooses between PowerOn_Readcheck and
                    // printing the decoded data.
                    if (Flag_MDorAU)
                    {
                        PowerOn_Readcheck();
                    }
                    else
                    {
                        PrintfData();
                    }
                }
                else   //数据读取异常，弹出对话框控制窗口，提示检查芯片数据读取异常
                {
                    // On a mismatch the result button turns red, power is switched off, and a
                    // message box blocks until it is dismissed.
                    GUI_RecText("芯片数据读取异常\n请检查芯片连接环境\n\n", true);
                    Btn_rResultChoose(2);
                    power_off();
                    MessageBox.Show("芯片数据读取异常\n请检查芯片连接环境\n\n");
                }
            }
        }

        //串口将数据传入界面侧进行打印
        private void UpData()      
        {
                // UI_PrintfData is given the same array, not a copy. The three derived values use
                // the same formulas as PrintfData but print nothing.
                UI_PrintfData = Read_ChipData;
                Read_Zdeg = (float)((((Read_ChipData[11] * 0x40 + Read_ChipData[12] / 4) * 360)) / 16384.0);
                Read_ABZ = (uint)((((Read_ChipData[2] & 0x03) * 0x100) + Read_ChipData[3]) + 1);
                Read_UVW = (uint)((Read_ChipData[2] >> 4) + 1);
        }
        /// <summary>
        /// Returns true only when all four tests pass. Register 0x24 masked with 0x30 must equal
        /// exactly 0x10, register 0x27 must have all bits of 0xD8 set, and registers 0x28 and 0x29
        /// must each have bit 2 (0x04) set. Example: 0x24 = 0x1F passes its test, while 0x30 fails.
        /// </summary>
        private bool PowerOn_Checkregister()      
        {
            byte Read0_24 = 0, Read0_27 = 0, Read0_28 = 0, Read0_29 = 0;
            Read0_24 = Read_OtherCheckData[0];
            Read0_27 = Read_OtherCheckData[1];
            Read0_28 = Read_OtherCheckData[2];
            // Register 0x29 comes from Read_ChipData[1], following CheckIntoData's slot mapping.
            // None of the update flags are consulted, so the last stored values are tested.
            Read0_29 = Read_ChipData[1];
            if ((Read0_24 & 0x30) == 0x10)
            {
                if ((Read0_27 & 0xD8) == 0xD8)
                {
                    if ((Read0_28 & 0x04) == 0x04)
                    {
                        if ((Read0_29 & 0x04) == 0x04)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// This maps a register address from the programmer to its slot in the read arrays and
        /// marks that slot as updated. Addresses not listed are ignored. 0x22 sets the chip ID but
        /// has no update flag.
        /// 0x113, the self-calibration status, is only printed.
        /// </summary>
        private void CheckIntoData(ushort Read_Addr, byte Read_Data)   
        {
            /* 只有读出了存储相关的地址数据，才会更新条件相关的空间 */
            switch (Read_Addr)                                  /* 面的寄存器部分只需要用上OTP以下的寄存器*/
            {
                case 0x25:
                    Read_ChipData[0] = Read_Data;
                    Flag_ReadUpdata[0] = true;
                    break;
                case 0x29:
                    Read_ChipData[1] = Read_Data;
                    Flag_ReadUpdata[1] = true;
                    break;
                case 0x30:
                    Read_ChipData[2] = Read_Data;
                    Flag_ReadUpdata[2] = true;
                    break;
                case 0x31:
                    Read_ChipData[3] = Read_Data;
                    Flag_ReadUpdata[3] = true;
                    break;
                case 0x32:
                    Read_ChipData[4] = Read_Data;
                    Flag_ReadUpdata[4] = true;
                    break;
                case 0x33:
                    Read_ChipData[5] = Read_Data;
                    Flag_ReadUpdata[5] = true;
                    break;
                case 0x34:
                    Read_ChipData[6] = Read_Data;
                    Flag_ReadUpdata[6] = true;
                    break;
                case 0x38:
                    Read_ChipData[7] = Read_Data;
                    Flag_ReadUpdata[7] = true;
                    break;
                case 0x3E:
                    Read_ChipData[8] = Read_Data;
                    Flag_ReadUpdata[8] = true;
                    break;
                case 0x3F:
                    Read_ChipData[9] = Read_Data;
                    Flag_ReadUpdata[9] = true;
                    break;
                case 0x40:
                    Read_ChipData[10] = Read_Data;
                    Flag_ReadUpdata[10] = true;
                    break;
                // The position registers 0x03 and 0x04 fill slots 11 and 12, which PrintfData and
                // UpData combine into the angle.
                case 0x03:
                    Read_ChipData[11] = Read_Data;
                    Flag_ReadUpdata[11] = true;
                    break;
                case 0x04:
                    Read_ChipData[12] = Read_Data;
                    Flag_ReadUpdata[12] = true;
                    break;
                case 0x22:
                    Read_ChipID = Read_Data;
                    break;
                // Registers 0x24, 0x27 and 0x28 go into a separate array that
                // PowerOn_Checkregister reads.
                case 0x24:
                    Read_OtherCheckData[0] = Read_Data;
                    Flag_Read_OtherCheckData[0] = true;
                    break;
                case 0x27:
                    Read_OtherCheckData[1] = Read_Data;
                    Flag_Read_OtherCheckData[1] = true;
                    break;
                case 0x28:
                    Read_OtherCheckData[2] = Read_Data;
                    Flag_Read_OtherCheckData[2] = true;
                    break;
                // This address is above 0xFF, which is why the address parameter is a ushort. The
                // value is printed as two hex digits; for example, 5 shows as 0x05.
                case 0x113:
                    GUI_RecText("自校准结果: 0x" + Read_Data.ToString("X2") + "\n\n", true);
                    break;
            }
        }

    }
}
