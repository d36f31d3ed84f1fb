/*
 * Handles the serial link to a programmer that reads, writes and burns the registers of a chip,
 * plus chip power control and saving and loading settings as text files. ComReceive runs on the
 * serial event thread and only queues raw byte chunks. ComRec drains that queue and posts each
 * chunk to the dispatcher, where a marker in the text routes it to Receive_Data, Receive_Version
 * or Receive_Burn. Those handlers share the received buffer and the Flag_Check, Flag_SELAngle and
 * Flag_Reg mode flags, and power_on and Vo_Read_ChipData reset those flags before a read starts.
 * The save methods and Recfile_read share one tab-separated text layout.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SerialComWindow;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media.Effects;//块效应使用
using System.Windows.Input;
using System.Windows.Threading;
using System.Text.RegularExpressions;


namespace SerialCom
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region  检查编程数据是否全部正确
        /// <summary>
        /// Returns true only when every enabled slot (SEND_DATA_EN) of Dat_readback equals the same
        /// slot of Dat_write; disabled slots never cause a failure. Slot 5 is not compared as a raw
        /// byte. It is replaced by a pass/fail marker built from the zero angle.
        /// </summary>
        private bool Check_Program_Mcu()
        {
            Check_as = true;
            if (SEND_DATA_EN[5] == true)
            {
                // Joins the two bytes into a 14-bit count (byte 11 gives the high bits, the top
                // six bits of byte 12 give the low bits, via integer division by 4) and scales it
                // to degrees. Example: byte 11 = 64 and byte 12 = 0 give 4096, and 4096 * 360 /
                // 16384 = 90.0.
                ReZero = (float)((Read_ChipData[11] * 64 + Read_ChipData[12] / 4) * 360) / 16384;
                // Zero_deg is in 4096-count units, so 1024 is 90.0 degrees, which gives a
                // difference of 0 against the example above. Because the angles wrap, a difference
                // near 360 is as close as one near 0.
                ReCheckZero = Math.Abs((Zero_deg * 360d / 4096d) - ReZero);
                // Any difference between 0.5 and 359.5 degrees counts as a mismatch and writes
                // 0xA5 into slot 5. Smaller or wrap-around differences write 0x00, and that value
                // is then compared with Dat_write[5] like any other slot.
                if (ReCheckZero >= 0.5 & ReCheckZero <= 359.5)
                {
                    Dat_readback[5] = 0xA5;
                }
                else
                {
                    Dat_readback[5] = 0x00;
                }
            }
            // Sets every slot to pass first, so slots that are not enabled stay true and do not
            // affect the AND below.
            for (int i = 0; i < 8; i++)
            {
                SEND_DATA_CK[i] = true;
            }
            for (int i = 0; i < 8; i++)
            {
                if (SEND_DATA_EN[i] == true)
                {
                    if (Dat_readback[i] == Dat_write[i])
                    {
                        SEND_DATA_CK[i] = true;
                    }
                    else
                    {
                        SEND_DATA_CK[i] = false;
                    }
                }
            }
            // Check_as starts true, so one false slot makes the whole result false.
            for (int i = 0; i < 8; i++)
            {
                Check_as &= SEND_DATA_CK[i];
            }
            return Check_as;
        }
        #endregion



        #region  串口数据接收
        /// <summary>
        /// Reply fragments are appended to received until it holds "Read" and ends with the
        /// reply's newline. The text is then split on tabs and newlines: field 1 is the register
        /// address and field 2 the data, both in hex, and received is emptied for the next reply.
        /// A reply with fewer fields, or fields that are not hex, throws here.
        /// </summary>
        private void Receive_Data(string Recdat)
        {
            received += Recdat;
            if (received.Contains("Read") && received.EndsWith("\n"))
            {
                // Starts true and is then ANDed with the per-register flags of the current mode,
                // so it stays true only if every register in that mode's set has been refreshed.
                Flag_DatUPD = true;
                // Removes the prefix so that, after the split, index 1 is the address and index 2
                // is the data.
                received = System.Text.RegularExpressions.Regex.Replace(received, "IIC Read", "");
                UInt16 ReadAdd;
                Byte ReadDat;
                string[] split = received.Split('\t', '\n');
                received = "";
                ReadAdd = Convert.ToUInt16(split[1], 16);
                ReadDat = Convert.ToByte(split[2], 16);
                // Stores the value for that register address. The mode checks below then decide
                // whether a full read set is complete.
                CheckIntoData(ReadAdd, ReadDat);
                // Write-verify mode. It needs all 13 register flags and the 3 extra check flags.
                if (Flag_Check == true)
                {
                    Check_as = false;
                    for (int i = 0; i < 13; i++)
                    {
                        Flag_DatUPD &= Flag_ReadUpdata[i];
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        Flag_DatUPD &= Flag_Read_OtherCheckData[i];
                    }
                    if (Flag_DatUPD == true)
                    {
                        Flag_Check = false;
                        // 完成写入过程            
                        if (Read_Count == 0x02)
                        {
                            Read_ChipData_read = Read_ChipData;
                            Dat_readback = Read_ChipData_read;
                            // Only the high nibble of byte 4 takes part in the comparison.
                            Dat_readback[4] = (byte)(Read_ChipData_read[4] & 0xF0);
                            // Slot 5 is cleared here, so when slot 5 is not enabled,
                            // Check_Program_Mcu compares 0x00 against Dat_write[5].
                            Dat_readback[5] = 0x00;
                            if (Check_Program_Mcu() == true)
                            {                      // 其余数据对比发送数据正确
                                UpData();// 刷新数据
                                GUI_RecText("\n\n写入数据校验通过！\n\n芯片数据烧录...\n\n", true);
                                if (ComPort.IsOpen)
                                {
                                    try
                                    {
                                        // The burn command goes out only after the readback
                                        // matches. Its reply contains "固化" and is handled by
                                        // Receive_Burn.
                                        Send("$P,R,O,6701,FFFF,FFFF#");
                                        // This runs on the dispatcher thread (ComRec posts it
                                        // there), so the sleep also pauses UI updates and the
                                        // handling of queued replies.
                                        Thread.Sleep(300);
                                        // Clearing all three mode flags sends later IIC replies to
                                        // the power-on branch, and lets ComRec route chunks by
                                        // marker again.
                                        Flag_SELAngle = false;
                                        Flag_Reg = false;
                                        Flag_SETview = false;//计数归零
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show("数据 错误！", "错误");
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("串口未连接！", "错误");
                                }
                            }
                            else       //写入不正确
                            {
                                Thread.Sleep(50);
                                GUI_RecText("\n\n数据写入异常！\n", true);
                                // Shows the failed result state. Receive_Burn uses 1 for success
                                // and 0 for pending.
                                Btn_rResultChoose(2);

                                // The chip is powered down before the modal message, so it is not
                                // left powered while the dialog waits.
                                power_off();               //断电命令                                      
                                MessageBox.Show("\n\n数据写入异常！\n");
                            }
                        }
                    }
                }
                else if (Flag_SELAngle == true)
                {
                    for (int i = 11; i < 13; i++)
                    {
                        Flag_DatUPD &= Flag_ReadUpdata[i];
                    }
                    if (Flag_DatUPD == true)
                    {
                        UpData();//刷新角度数据

                        // An ID of 0x00 or 0xFF is treated as no chip answering, and power is
                        // removed.
                        if (Read_ChipID != 0x00 && Read_ChipID != 0xFF)
                        {                                           
                            // Uses the same 14-bit-to-degrees scaling as Check_Program_Mcu. For
                            // example, bytes 64 and 0 give 90.0 degrees.
                            Read_Zdeg = (float)((Read_ChipData[11] * 64 + Read_ChipData[12] / 4) * 360) / 16384; 
                            AddTime_Torectext();
                            ReadData_Zero();
                            recScrol.ScrollToBottom();
                        }
                        else
                        {
                            GUI_RecText("芯片读取异常\n请检查芯片连接\n\n", true);
                            power_off();
                            MessageBox.Show("芯片读取异常\n请检查芯片连接！");
                        }
                    }
                }
                // 上电读取 
                else
                {
                    #region            //IF 条件寄存器读取正确                       
                    // Power-on read mode (no mode flag set). This is the path taken after
                    // power_on, which clears Flag_Check and Flag_SELAngle before starting
                    // Vo_Read_ChipData.
                    for (int i = 0; i < 13; i++)
                    {
                        Flag_DatUPD &= Flag_ReadUpdata[i];
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        Flag_DatUPD &= Flag_Read_OtherCheckData[i];
                    }
                    if (Flag_DatUPD == true)
                    {
                        UpData();//刷新数据
                        // The UI is filled from the chip only if the register check passes.
                        // Otherwise the chip is powered off.
                        if (PowerOn_Checkregister() == true)//检查数据正确
                        {
                            PowerOn_DatareadCheck(); //刷新到界面
                        }
                        else
                        {
                            GUI_RecText("芯片读取异常\n请检查芯片连接\n\n", true);
                            AddTime_Torectext();
                            power_off();
                            MessageBox.Show("芯片读取异常\n请检查芯片连接！");
                        }
                    }
                    #endregion
                }
            }
        }
        #endregion 

        #region  串口数据接收2
        /// <summary>
        /// Collects a version reply, which may arrive in several chunks, until a '%' appears. It
        /// then strips every '%', shows the text and uses it to decide whether to keep the port
        /// open.
        /// </summary>
        private void Receive_Version(string Recdat)
        {
            received += Recdat;
            if (received.Contains("%"))
            {
                Hardware_Version = System.Text.RegularExpressions.Regex.Replace(received, "%", "");
                received = "";
                Hardware.Text = Hardware_Version;
                
                // Any version text containing "19.0" is accepted. Anything else closes the port
                // again after the warning.
                if (Hardware_Version.Contains("19.0"))
                {
                    //COM串口═══════════
                    Com_OPEN();
                    COM_OpenSuccess();
                }
                else
                {
                    MessageBox.Show("编程器链接失败!\n请检查固件版本号！", "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Com_Close(); 
                }
            }
        }
        #endregion

        #region  数据写入打印数据
        /// <summary>
        /// Handles replies to the burn command sent from Receive_Data. A chunk with neither the
        /// success nor the failure word leaves received in place, so the next chunk routed here is
        /// tested together with it.
        /// </summary>
        private void Receive_Burn(string Recdat)
        {
            received += Recdat;
            // Waits 200 ms on the dispatcher thread for each chunk, before testing what has
            // arrived so far.
            Thread.Sleep(200);
            if (received.Contains("成功"))
            {
                received = "";
                Btn_rResultChoose(1);
                GUI_RecText("数据烧录成功！\n", true);
                power_off();
                // Prints the burned data only after power has been removed.
                PrintfData();
            }
            else if (received.Contains("失败"))
            {
                received = "";
                Btn_rResultChoose(2);
                GUI_RecText("芯片烧录失败，请检查通信端口连接！\n", true);
                power_off();
                MessageBox.Show("芯片烧录失败，请检查通信端口连接！\n");
            }
            else
            {
                // Shows the pending state while the final word has not arrived yet.
                Btn_rResultChoose(0);
            }
        }
        #endregion

        #region 串口接收数据
        /// <summary>
        /// Runs on the serial port's event thread. It does no parsing; it only moves the bytes that
        /// are available into recQueue for ComRec.
        /// </summary>
        private void ComReceive(object sender, SerialDataReceivedEventArgs e)
        {
            // While SetComLose is closing the link, incoming events are ignored.
            if (WaitClose)
                return;
            byte[] buffer;
            Action action = null;
            // A short pause so that more bytes of the same reply are in the driver buffer before
            // BytesToRead is sampled. A reply can still be split across several chunks, which the
            // handlers' received buffer allows for.
            Thread.Sleep(10);//防止数据串口读取数据不完整,之后再确定
            try
            {
                buffer = new byte[ComPort.BytesToRead];
                ComPort.Read(buffer, 0, buffer.Length);
                recQueue.Enqueue(buffer);
            }
            catch
            {
                // action is always null here. The lambda is built only to run on the UI thread
                // through UIAction, because SetComLose and MessageBox touch the window.
                if (action == null)
                {
                    action = () =>
                    {
                        // A read failure on a port that has closed (for example, an unplugged
                        // adapter) is treated as a lost link. Otherwise only a message is shown.
                        if (!ComPort.IsOpen)
                        {
                            SetComLose();
                        }
                        else
                        {
                            MessageBox.Show("接收失败，原因未知！");
                        }
                    };
                }
                UIAction(action);
            }
        }


        /// <summary>
        /// Background consumer loop that never returns. It polls recQueue every 50 ms when the
        /// queue is empty, and handles each chunk on the UI thread in the order the chunks were
        /// queued.
        /// </summary>
        private void ComRec()
        {
            // Captured by every posted lambda and changed only inside them, so the routing choice
            // carries over from one chunk to the next.
            byte route = 0;
            while (true)//循环中不可kill线程
            {
                if (recQueue.Count > 0)
                {
                    byte[] rec = (byte[])recQueue.Dequeue();
                    // Encoding.Default is the system code page on .NET Framework, and that code
                    // page must be able to decode the non-ASCII reply words the handlers search
                    // for.
                    string recData = Encoding.Default.GetString(rec);
                    UIAction(() =>
                    {
                        // When Flag_Reg is false, chunks are parsed. When it is true, the incoming
                        // text is only shown raw (see the else branch).
                        if (Flag_Reg == false)
                        {
                            // The route is kept across chunks. A chunk without any
                            // marker is sent to the handler chosen for the previous chunk, which
                            // lets later fragments of a reply reach the same place. A chunk with
                            // a marker starts a new reply, so what is left in received is dropped.
                            if (recData.Contains("IIC") || recData.Contains("%") || recData.Contains("固化"))
                                received = "";
                            if (recData.Contains("IIC"))
                                route = 1;
                            // If a chunk holds more than one marker, the later test wins: the burn
                            // marker over '%', and '%' over "IIC".
                            if (recData.Contains("%"))
                                route = 2;
                            if (recData.Contains("固化"))
                                route = 3;

                            // Before any marker has been seen, route is 0 and the chunk is not
                            // handled, though it is still logged below.
                            switch (route)
                            {
                                case 1:
                                    // Each handler appends the chunk to received and empties
                                    // it once it has acted on a whole reply.
                                    Receive_Data(recData);
                                    break;
                                case 2:
                                    Receive_Version(recData);
                                    break;
                                case 3:
                                    Receive_Burn(recData);
                                    break;
                            }
                        }
                        else
                        {
                            // Raw display mode. The chunk replaces received with "IIC" removed, so
                            // any partial reply held by the handlers is lost.
                            received = System.Text.RegularExpressions.Regex.Replace(recData, "IIC", "");
                            GUI_RecText(received, true);
                            recScrol.ScrollToBottom();
                        }
                        // Every chunk is logged raw, whatever the mode or route.
                        File_ComLog(recData);
                    });
                }
                else
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Posts the action to the application dispatcher and returns without waiting. Because of
        /// this, ComReceive and ComRec never block on the UI, and posted actions run later in the
        /// order they were posted.
        /// </summary>
        private void UIAction(Action action)
        {
            // Installs a dispatcher context on the calling thread each time, so
            // SynchronizationContext.Current is not null even on the serial and worker threads.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(_ => action(), null);
        }
        #endregion

        #region 串口返回或点击关闭时
        /// <summary>
        /// Puts the window into its disconnected state. The open button and icon are reset, the
        /// port list is unlocked, all action buttons and the power button are disabled, and a
        /// timestamped note goes to the receive box.
        /// </summary>
        private void SetAfterClose()
        {
            openBtn.Content = "连接编程器";
            openBtn.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            OpenImage.Source = new BitmapImage(new Uri("image\\Off.png", UriKind.Relative));
            AvailableComCbobox.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            AvailableComCbobox.Foreground = new SolidColorBrush(Color_ChangeString("#FFFFFFFF"));
            ComPortIsOpen = false;
            Button_ALLisfalse();
            btn_Power.IsEnabled = false;
            AvailableComCbobox.IsEnabled = true;
            GUI_RecText("\n", false);
            AddTime_Torectext();
            GUI_RecText("编程器已断开！\n", true);
        }

        /// <summary>
        /// Runs on the UI thread after a lost connection. WaitClose makes ComReceive drop new
        /// events while this method waits for any listener still running.
        /// </summary>
        private void SetComLose()
        {
            autoSendTick.Stop();
            WaitClose = true;
            // Pumps the dispatcher while Listening is true, so work that the listener waits on can
            // finish instead of deadlocking this loop.
            while (Listening)
            {
                DispatcherHelper.DoEvents();//万一界面还有监听线程在执行，等它执行完
            }
            WaitClose = false;
            // Refreshes the port list before resetting the UI, so the user sees which ports remain
            // after a disconnect.
            GetPort();
            SetAfterClose();
        }
        #endregion
        /// <summary>
        /// Rescans the ports each time the list is opened, so adapters plugged in after start-up
        /// appear.
        /// </summary>
        private void AvailableComCbobox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            GetPort();
        }

        private void GetPort()
        {
            // The list is cleared even when no ports are found. In that case ItemsSource and the
            // member paths are not updated.
            comList.Clear();
            AvailableComCbobox.DisplayMemberPath = "com1";
            ports = SerialPort.GetPortNames();

            if (ports.Length > 0)
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    comList.Add(new customer() { com = ports[i] });
                }
                AvailableComCbobox.ItemsSource = comList;
                AvailableComCbobox.DisplayMemberPath = "com";
                AvailableComCbobox.SelectedValuePath = "com";
            }
        }
        private void recClearBtn_Click(object sender, RoutedEventArgs e)
        {
            GUI_RecText("", false);
        }
        /// <summary>
        /// Builds File_Writetxt: a "Status&lt;tab&gt;Data" header line, then 16 lines of checkbox
        /// state and text value. WriteTofile cells 4i to 4i+3 hold row i-1, so the header uses
        /// cells 0 to 3 and the rows use cells 4 to 67.
        /// </summary>
        private void Write_to_file()
        {
            string[] TXT_CB_Bool = new string[16];
            string[] TXT_DATA_string = new string[16];
            // Convert.ToString on a bool? gives "True" or "False", and gives an empty string when
            // IsChecked is null. Recfile_read cannot parse an empty string back into a bool.
            TXT_CB_Bool[0] = Convert.ToString(Cb_All.IsChecked);
            TXT_CB_Bool[1] = Convert.ToString(Cb_UVW.IsChecked);
            TXT_CB_Bool[2] = Convert.ToString(Cb_UVW.IsChecked);
            TXT_CB_Bool[3] = Convert.ToString(Cb_Zdeg.IsChecked);
            TXT_CB_Bool[4] = Convert.ToString(Cb_Zoffset.IsChecked);
            TXT_CB_Bool[5] = Convert.ToString(Cb_DIR.IsChecked);
            TXT_CB_Bool[6] = Convert.ToString(Cb_Zplu.IsChecked);
            TXT_CB_Bool[7] = Convert.ToString(Cb_ZEDGE.IsChecked);
            TXT_CB_Bool[8] = Convert.ToString(Cb_ZPHASE.IsChecked);
            TXT_CB_Bool[9] = Convert.ToString(Cb_USER_ID.IsChecked);
            TXT_CB_Bool[10] = Convert.ToString(Cb_PWM_SEL.IsChecked);
            TXT_CB_Bool[11] = Convert.ToString(Cb_PWM_FQ.IsChecked);
            TXT_CB_Bool[12] = Convert.ToString(Cb_PWM_POL.IsChecked);
            TXT_CB_Bool[13] = Convert.ToString(Cb_BW.IsChecked);
            TXT_CB_Bool[14] = Convert.ToString(Cb_HYST.IsChecked);
            TXT_CB_Bool[15] = Convert.ToString(Cb_CALFREQ.IsChecked);
            TXT_DATA_string[0] = tb_UVW.Text;
            TXT_DATA_string[1] = tb_UorA.Text;
            TXT_DATA_string[2] = tb_UVW.Text;
            TXT_DATA_string[3] = tb_zero_po.Text;
            TXT_DATA_string[4] = tb_zero_of.Text;
            TXT_DATA_string[5] = tb_DIR.Text;
            TXT_DATA_string[6] = tb_Zpulse.Text;
            TXT_DATA_string[7] = tb_ZEDGE.Text;
            TXT_DATA_string[8] = tb_ZPHASE.Text;
            TXT_DATA_string[9] = tb_USERID.Text;
            TXT_DATA_string[10] = tb_PWM_SEL.Text;
            TXT_DATA_string[11] = tb_PWM_FQ.Text;
            TXT_DATA_string[12] = tb_PWM_POL.Text;
            TXT_DATA_string[13] = tb_BW.Text;
            TXT_DATA_string[14] = tb_HYST.Text;
            TXT_DATA_string[15] = tb_CALFREQ.Text;
            File_Writetxt = "";
            WriteTofile[0] = "Status";
            WriteTofile[1] = "\t";
            WriteTofile[2] = "Data";
            WriteTofile[3] = "\r\n";
            // The loop starts at 1 because cells 0 to 3 hold the header. Example: i = 1 writes row
            // 0 to cells 4, 5, 6 and 7.
            byte i;
            for (i = 1; i < 17; i++)
            {
                WriteTofile[4 * i] = TXT_CB_Bool[i - 1];
                WriteTofile[1 + 4 * i] = "\t";
                WriteTofile[2 + 4 * i] = TXT_DATA_string[i - 1];
                WriteTofile[3 + 4 * i] = "\r\n";
            }
            foreach (string ss in WriteTofile)
            {
                File_Writetxt += ss;
            }
        }
        /// <summary>
        /// Reads the layout written by Write_to_file. After splitting on tabs and newlines, fields
        /// 0 and 1 are the header, and row i has its status at 2i+2 and its value at 2i+3. A file
        /// with fewer than 34 fields throws, and FileOpen shows a message. When several blocks were
        /// appended by SaveOld, only the first block is read.
        /// </summary>
        private void Recfile_read(string txtData)
        {
            string[] TXT_CB_Bool = new string[16];
            string[] TXT_DATA_string = new string[16];
            if (txtData.Length > 1)
            {
                // Windows line ends are normalised first. Otherwise each '\r' would remain
                // attached to a field and the values would not parse.
                txtData = System.Text.RegularExpressions.Regex.Replace(txtData, "\r\n", "\n");
                string[] split = txtData.Split('\t', '\n');
                TXT_CB_Bool[0] = split[2];
                TXT_DATA_string[0] = split[3];
                TXT_CB_Bool[1] = split[4];
                TXT_DATA_string[1] = split[5];
                TXT_CB_Bool[2] = split[6];
                TXT_DATA_string[2] = split[7];
                TXT_CB_Bool[3] = split[8];
                TXT_DATA_string[3] = split[9];
                TXT_CB_Bool[4] = split[10];
                TXT_DATA_string[4] = split[11];
                TXT_CB_Bool[5] = split[12];
                TXT_DATA_string[5] = split[13];
                TXT_CB_Bool[6] = split[14];
                TXT_DATA_string[6] = split[15];
                TXT_CB_Bool[7] = split[16];
                TXT_DATA_string[7] = split[17];
                TXT_CB_Bool[8] = split[18];
                TXT_DATA_string[8] = split[19];
                TXT_CB_Bool[9] = split[20];
                TXT_DATA_string[9] = split[21];
                TXT_CB_Bool[10] = split[22];
                TXT_DATA_string[10] = split[23];
                TXT_CB_Bool[11] = split[24];
                TXT_DATA_string[11] = split[25];
                TXT_CB_Bool[12] = split[26];
                TXT_DATA_string[12] = split[27];
                TXT_CB_Bool[13] = split[28];
                TXT_DATA_string[13] = split[29];
                TXT_CB_Bool[14] = split[30];
                TXT_DATA_string[14] = split[31];
                TXT_CB_Bool[15] = split[32];
                TXT_DATA_string[15] = split[33];
                // Convert.ToBoolean accepts "True" and "False" in any case. Other text throws, and
                // the exception reaches FileOpen's catch.
                Cb_All.IsChecked = Convert.ToBoolean(TXT_CB_Bool[0]);
                Cb_UVW.IsChecked = Convert.ToBoolean(TXT_CB_Bool[1]);
                Cb_UVW.IsChecked = Convert.ToBoolean(TXT_CB_Bool[2]);
                Cb_Zdeg.IsChecked = Convert.ToBoolean(TXT_CB_Bool[3]);
                Cb_Zoffset.IsChecked = Convert.ToBoolean(TXT_CB_Bool[4]);
                Cb_DIR.IsChecked = Convert.ToBoolean(TXT_CB_Bool[5]);
                Cb_Zplu.IsChecked = Convert.ToBoolean(TXT_CB_Bool[6]);
                Cb_ZEDGE.IsChecked = Convert.ToBoolean(TXT_CB_Bool[7]);
                Cb_ZPHASE.IsChecked = Convert.ToBoolean(TXT_CB_Bool[8]);
                Cb_USER_ID.IsChecked = Convert.ToBoolean(TXT_CB_Bool[9]);
                Cb_PWM_SEL.IsChecked = Convert.ToBoolean(TXT_CB_Bool[10]);
                Cb_PWM_FQ.IsChecked = Convert.ToBoolean(TXT_CB_Bool[11]);
                Cb_PWM_POL.IsChecked = Convert.ToBoolean(TXT_CB_Bool[12]);
                Cb_BW.IsChecked = Convert.ToBoolean(TXT_CB_Bool[13]);
                Cb_HYST.IsChecked = Convert.ToBoolean(TXT_CB_Bool[14]);
                Cb_CALFREQ.IsChecked = Convert.ToBoolean(TXT_CB_Bool[15]);
                tb_UVW.Text = TXT_DATA_string[0];
                tb_UorA.Text = TXT_DATA_string[1];
                tb_UVW.Text = TXT_DATA_string[2];
                tb_zero_po.Text = TXT_DATA_string[3];
                tb_zero_of.Text = TXT_DATA_string[4];
                tb_DIR.Text = TXT_DATA_string[5];
                tb_Zpulse.Text = TXT_DATA_string[6];
                tb_ZEDGE.Text = TXT_DATA_string[7];
                tb_ZPHASE.Text = TXT_DATA_string[8];
                tb_USERID.Text = TXT_DATA_string[9];
                tb_PWM_SEL.Text = TXT_DATA_string[10];
                tb_PWM_FQ.Text = TXT_DATA_string[11];
                tb_PWM_POL.Text = TXT_DATA_string[12];
                tb_BW.Text = TXT_DATA_string[13];
                tb_HYST.Text = TXT_DATA_string[14];
                tb_CALFREQ.Text = TXT_DATA_string[15];

                // Runs the checkbox handlers after all values are loaded, so controls that depend
                // on the checkboxes match the loaded state.
                check_all();
                cb_UorA(); cb_UorA(); cb_UVW(); cb_Zplu(); cb_Zedge(); cb_Zphase(); cb_CALFREQ();
                cb_Zoffset(); cb_DIR(); cb_PWM_FQ(); cb_PWM_POL(); cb_PWM_SEL(); cb_HYST();
                cb_BW(); cb_userid(); cb_Zdeg(); PWM_SELChange2(); 
                // With the programmer connected, only the write button is re-enabled in the
                // Flag_MDorAU mode. In the other mode, buttons are disabled only when the chip is
                // unpowered. Without a connection, all buttons are disabled.
                if (ComPortIsOpen == true)
                {
                    if (Flag_MDorAU == true)
                    {
                        Button_ALLisfalse();
                        btn_write.IsEnabled = true;
                    }
                    else
                    {
                        if (BtnPowerIsOpen == false)
                        {
                            Button_ALLisfalse();
                        }
                    }

                }
                else
                {
                    Button_ALLisfalse();
                }
            }
            else
            {
                MessageBox.Show("TXT文件为空，读取失败！");
            }
        }
        /// <summary>
        /// Any error from reading the file or from Recfile_read (too few fields, bad booleans)
        /// shows the same format message, and the controls may keep values set before the error.
        /// </summary>
        private void FileOpen(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();  // 实例化一个文件对话框类 
            openFileDialog.Filter = "TXT文本|*.txt";
            if (openFileDialog.ShowDialog() == true) // 判断是否选择了文件  
            {
                try
                {
                    File_Readtxt = File.ReadAllText(openFileDialog.FileName);   // 打开文件并且读取  
                    Recfile_read(File_Readtxt);
                }
                catch (Exception)
                {
                    MessageBox.Show("TXT文件格式错误，读取失败！");
                }
            }


        }
        /// <summary>
        /// Asks in a modal window whether to write a new file or append to an existing one. Any
        /// other mode value, such as a closed window, saves nothing.
        /// </summary>
        private void FileSave(object sender, RoutedEventArgs e)
        {
            SaveModWindow saveModWin = new SaveModWindow();
            saveModWin.Owner = this;
            saveModWin.ShowDialog();
            if (saveModWin.mode == "new")
                SaveNew();
            else if (saveModWin.mode == "old")
                SaveOld();
        }
        private void SaveNew_Click(object sender, RoutedEventArgs e)
        {
            SaveNew();
        }
        private void SaveOld_Click(object sender, RoutedEventArgs e)
        {
            SaveOld();
        }
        /// <summary>
        /// Writes the settings block to a chosen file, replacing its contents, then appends a
        /// dashed separator line with the current time.
        /// </summary>
        private void SaveNew()
        {
            Write_to_file();
            if (File_Writetxt.Length > 27)
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = "TXT文本|*.txt";    //设置另存为的文件类型  
                if (saveFile.ShowDialog() == true)
                {
                    File.WriteAllText(saveFile.FileName, File_Writetxt);
                    File.AppendAllText(saveFile.FileName, "\r\n------" + DateTime.Now.ToString() + "\r\n");
                    MessageBox.Show("保存成功！");
                }
            }
            else
            {
                MessageBox.Show("数据为空，无法保存！");
            }
        }
        /// <summary>
        /// Appends the settings block to an existing file without a separator. Recfile_read reads
        /// only the first block of such a file.
        /// </summary>
        private void SaveOld()
        {
            Write_to_file();
            if (File_Writetxt.Length > 27)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();  // 实例化一个文件对话框类 
                openFileDialog.Filter = "TXT文本|*.txt";
                if (openFileDialog.ShowDialog() == true) // 判断是否选择了文件  
                {
                    // Passing false here is the same form recClearBtn_Click uses to clear the box,
                    // so the box shows only the saved length.
                    GUI_RecText(File_Writetxt.Length.ToString(), false);
                    File.AppendAllText(openFileDialog.FileName, File_Writetxt);
                    MessageBox.Show("Added successful！");
                }
            }
            else
            {
                MessageBox.Show("The data is empty，cannot be saved!");
            }
        }
        /// <summary>
        /// The info window opens only while the programmer port is open.
        /// </summary>
        private void info_click(object sender, RoutedEventArgs e)
        {
            if (ComPort.IsOpen)
            {
                InfoWindow infoWin = new InfoWindow();
                infoWin.Owner = this;   // 'this'指当前的窗体是主窗体
                infoWin.ShowDialog();
            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }

        /// <summary>
        /// Sends the whole set of register read requests that the power-on and write-verify checks
        /// in Receive_Data wait for. The requests go to fixed addresses and then to the 11
        /// addresses in SEND_ADDR_HEX. Each flag is cleared around its request, so the completion
        /// test in Receive_Data cannot pass on data from an earlier read.
        /// </summary>
        private void Vo_Read_ChipData()
        {
            byte i = 0;
            if (ComPort.IsOpen)
            {
                try
                {
                    // The sleeps add up to 2000 ms (200 + 7 x 100 + 11 x 100) on the calling
                    // thread. When called from a button handler, replies posted to the dispatcher
                    // are handled only after the method returns.
                    Thread.Sleep(200);
                    Send("$C,I,R,000C,0022,FFFF#");
                    Thread.Sleep(100);
                    Send("$C,I,R,000C,0022,FFFF#");
                    Thread.Sleep(100);
                    Send("$C,I,R,000C,0024,FFFF#");
                    Thread.Sleep(100);
                    Flag_Read_OtherCheckData[0] = false;
                    Send("$C,I,R,000C,0027,FFFF#");
                    Thread.Sleep(100); Flag_Read_OtherCheckData[1] = false;
                    Send("$C,I,R,000C,0028,FFFF#");
                    Thread.Sleep(100);
                    Flag_Read_OtherCheckData[2] = false;
                    Flag_ReadUpdata[11] = false;
                    Send("$C,I,R,000C,0003,FFFF#");
                    Thread.Sleep(100);
                    Flag_ReadUpdata[12] = false;
                    Send("$C,I,R,000C,0004,FFFF#");
                    Thread.Sleep(100);
                    // The loop clears flags 0 to 10. Flags 11 and 12 are cleared above, so all 13
                    // flags that Receive_Data checks are reset before the replies arrive.
                    for (i = 0; i < 11; i++)
                    {
                        Flag_ReadUpdata[i] = false;
                        Send("$C,I,R,000C," + SEND_ADDR_HEX[i] + ",FFFF#");
                        Thread.Sleep(100);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("数据发送异常！", "错误");
                }
            }
        }
        /// <summary>
        /// Powering up with only the first supply command, and without reading the chip, is the
        /// variant btn_Power_Click uses when Flag_TabCon is set. It still clears the mode flags,
        /// enables the controls and shows the power-on state.
        /// </summary>
        private void power_on_CHIPONLY()
        {
            if (ComPort.IsOpen)
            {
                try
                {
                    GUI_RecText("\n", true);
                    AddTime_Torectext();
                    GUI_RecText("芯片电源上电！\n", true);
                    Thread.Sleep(100);
                    Send("$R,P,W,0003,0001,0005#");
                    Thread.Sleep(300);
                    Flag_SELAngle = false;
                    Flag_Reg = false;
                    Flag_SETview = false;//计数归零
                    Button_ALListrue();
                    cb_DIR();
                    cb_UVW();
                    cb_Zplu();
                    cb_Zedge();
                    cb_Zphase();
                    cb_Zdeg();
                    cb_Zoffset();
                    cb_PWM_FQ();
                    cb_PWM_POL();
                    cb_PWM_SEL();
                    cb_HYST();
                    cb_BW();
                    cb_userid();
                    cb_CALFREQ();
                    BtnPowerIsOpen = true;
                    Color color = (Color)ColorConverter.ConvertFromString("#FFFF5858");
                    LabPower.Content = "电源 开";
                    LabPower.Foreground = new SolidColorBrush(color);
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/powon2.png", System.UriKind.Absolute));
                    btn_Power.Background = imageBrush;
                }
                catch (Exception)
                {
                    MessageBox.Show("数据发送异常！", "错误");
                }

            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }

        /// <summary>
        /// Sends the two supply-off commands in reverse order of power_on and marks the chip
        /// unpowered. Unlike power_off, it does not re-enable the write button.
        /// </summary>
        private void power_off_CHIPONLY()
        {
            if (ComPort.IsOpen)
            {
                try
                {
                    Thread.Sleep(100);
                    Send("$R,P,W,0003,0003,0000#");
                    Thread.Sleep(200);
                    Send("$R,P,W,0003,0001,0000#");
                    Button_ALLisfalse();
                    GUI_RecText("\n", true);
                    AddTime_Torectext();
                    GUI_RecText("芯片电源断电！\n", true);
                    BtnPowerIsOpen = false;
                    Flag_Reg = false;
                    Color color = (Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                    LabPower.Content = "电源 关";
                    LabPower.Foreground = new SolidColorBrush(color);
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/powof2.png", System.UriKind.Absolute));
                    btn_Power.Background = imageBrush;
                }
                catch (Exception)
                {
                    MessageBox.Show("数据 错误！", "错误");
                }
            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }

        /// <summary>
        /// Used after errors, at the end of a burn and from the power button. It switches both
        /// supply outputs off, disables the controls and clears Flag_Reg so that ComRec parses
        /// replies again.
        /// </summary>
        private void power_off()
        {
            if (ComPort.IsOpen)
            {
                try
                {
                    Thread.Sleep(100);
                    Send("$R,P,W,0003,0003,0000#");
                    Thread.Sleep(200);
                    Send("$R,P,W,0003,0001,0000#");
                    Button_ALLisfalse();
                    GUI_RecText("\n", true);
                    AddTime_Torectext();
                    GUI_RecText("芯片电源断电！\n", true);
                    // In the Flag_MDorAU mode, the write button stays usable while the chip is
                    // unpowered.
                    if (Flag_MDorAU == true)
                    {
                        btn_write.IsEnabled = true;
                    }
                    BtnPowerIsOpen = false;
                    Flag_Reg = false;
                    Color color = (Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                    LabPower.Content = "电源 关";
                    LabPower.Foreground = new SolidColorBrush(color);
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/powof2.png", System.UriKind.Absolute));
                    btn_Power.Background = imageBrush;
                }
                catch (Exception)
                {
                    MessageBox.Show("数据 错误！", "错误");
                }
            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }
        /// <summary>
        /// Switches both supply outputs on, then resets the mode flags and Read_Count so that the
        /// replies to Vo_Read_ChipData take the power-on branch of Receive_Data.
        /// </summary>
        private void power_on()
        {
            if (ComPort.IsOpen)
            {
                try
                {
                    Thread.Sleep(100);
                    GUI_RecText("\n", false);
                    AddTime_Torectext();
                    GUI_RecText("芯片电源上电！\n", true);
                    // Clears the previous pass/fail display before a new cycle.
                    Btn_rResultChoose(0);
                    Send("$R,P,W,0003,0001,0005#");
                    Thread.Sleep(200);
                    Send("$R,P,W,0003,0003,0005#");
                    Thread.Sleep(300);
                    Flag_SELAngle = false;
                    Flag_Reg = false;
                    Flag_SETview = false;//计数归零
                    Read_Count = 0;
                    Flag_PowerOnCheck = false;
                    Flag_Check = false;
                    // Runs before the checkbox handlers, so the 2-second request sequence finishes
                    // before the controls are enabled.
                    Vo_Read_ChipData();
                    Button_ALListrue();
                    cb_DIR();
                    cb_UVW();
                    cb_Zplu();
                    cb_Zedge();
                    cb_Zphase();
                    cb_Zdeg();
                    cb_Zoffset();
                    cb_PWM_FQ();
                    cb_PWM_POL();
                    cb_PWM_SEL();
                    cb_HYST();
                    cb_BW();
                    cb_userid();
                    cb_CALFREQ();
                    BtnPowerIsOpen = true;
                    Color color = (Color)ColorConverter.ConvertFromString("#FFFF5858");
                    LabPower.Content = "电源 开";
                    LabPower.Foreground = new SolidColorBrush(color);
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/powon2.png", System.UriKind.Absolute));
                    btn_Power.Background = imageBrush;
                }
                catch (Exception)
                {
                    MessageBox.Show("数据发送异常！", "错误");
                }

            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }
        /// <summary>
        /// Toggles power based on BtnPowerIsOpen, and Flag_TabCon picks the chip-only variants. The
        /// power-off branch does not test the port here because both power-off methods test it
        /// themselves.
        /// </summary>
        private void btn_Power_Click(object sender, RoutedEventArgs e)
        {
            if (BtnPowerIsOpen == false)
            {
                if (ComPort.IsOpen)
                {
                    if (Flag_TabCon == true) power_on_CHIPONLY();
                    else power_on();
                }
                else
                {
                    MessageBox.Show("串口未连接！", "错误");
                }
            }
            else
            {
                if (Flag_TabCon == true) power_off_CHIPONLY();
                else power_off();
            }
        }

        /// <summary>
        /// Opens the web page in the system's default handler through Process.Start.
        /// </summary>
        private void btn_logo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/list/169/");
        }
    }
}
