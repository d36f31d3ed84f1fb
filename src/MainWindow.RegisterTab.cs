/*
 * Handles the register tab and the mode switching of the main window. Sixty address and sixty data
 * text boxes form three pages of 20 rows. Data_Regedit copies them into the shared Reg_sendaddr
 * and Reg_senddata arrays, pads each value to four characters and checks its length. The write and
 * read handlers then build one text frame per filled row and pass it to Send, pausing 100 ms after
 * each frame, but only when ComPort is open and Data_Regedit returned 1. The remaining handlers
 * show fixed help dialogs, show or hide the PWM settings, switch between the automatic mode and
 * the password-gated manual mode, and send a fixed power-on frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO.Ports;
using System.Timers;
using SerialComWindow;

namespace SerialCom
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
      

        /// <summary>
        /// Collects and checks every register row before sending, and returns 1 on success or 0
        /// after showing an error box. Text box N always maps to array index N. Index N belongs to
        /// page N / 20 + 1, row N % 20 + 1, which is the page and row the error messages report.
        /// Only the length is checked here; the characters themselves are passed on as typed.
        /// </summary>
        int Data_Regedit()
        {

            // Assignments are grouped by row across the three pages, but the order does not
            // matter: every index from 0 to 59 is written exactly once before the loop below reads
            // it.
            Reg_sendaddr[0] = tb_addre0.Text;
            Reg_sendaddr[20] = tb_addre20.Text;
            Reg_sendaddr[40] = tb_addre40.Text;
            Reg_sendaddr[1] = tb_addre1.Text;
            Reg_sendaddr[21] = tb_addre21.Text;
            Reg_sendaddr[41] = tb_addre41.Text;
            Reg_sendaddr[2] = tb_addre2.Text;
            Reg_sendaddr[22] = tb_addre22.Text;
            Reg_sendaddr[42] = tb_addre42.Text;
            Reg_sendaddr[3] = tb_addre3.Text;
            Reg_sendaddr[23] = tb_addre23.Text;
            Reg_sendaddr[43] = tb_addre43.Text;
            Reg_sendaddr[4] = tb_addre4.Text;
            Reg_sendaddr[24] = tb_addre24.Text;
            Reg_sendaddr[44] = tb_addre44.Text;
            Reg_sendaddr[5] = tb_addre5.Text;
            Reg_sendaddr[25] = tb_addre25.Text;
            Reg_sendaddr[45] = tb_addre45.Text;
            Reg_sendaddr[6] = tb_addre6.Text;
            Reg_sendaddr[26] = tb_addre26.Text;
            Reg_sendaddr[46] = tb_addre46.Text;
            Reg_sendaddr[7] = tb_addre7.Text;
            Reg_sendaddr[27] = tb_addre27.Text;
            Reg_sendaddr[47] = tb_addre47.Text;
            Reg_sendaddr[8] = tb_addre8.Text;
            Reg_sendaddr[28] = tb_addre28.Text;
            Reg_sendaddr[48] = tb_addre48.Text;
            Reg_sendaddr[9] = tb_addre9.Text;
            Reg_sendaddr[29] = tb_addre29.Text;
            Reg_sendaddr[49] = tb_addre49.Text;

            Reg_sendaddr[10] = tb_addre10.Text;
            Reg_sendaddr[30] = tb_addre30.Text;
            Reg_sendaddr[50] = tb_addre50.Text;
            Reg_sendaddr[11] = tb_addre11.Text;
            Reg_sendaddr[31] = tb_addre31.Text;
            Reg_sendaddr[51] = tb_addre51.Text;
            Reg_sendaddr[12] = tb_addre12.Text;
            Reg_sendaddr[32] = tb_addre32.Text;
            Reg_sendaddr[52] = tb_addre52.Text;
            Reg_sendaddr[13] = tb_addre13.Text;
            Reg_sendaddr[33] = tb_addre33.Text;
            Reg_sendaddr[53] = tb_addre53.Text;
            Reg_sendaddr[14] = tb_addre14.Text;
            Reg_sendaddr[34] = tb_addre34.Text;
            Reg_sendaddr[54] = tb_addre54.Text;
            Reg_sendaddr[15] = tb_addre15.Text;
            Reg_sendaddr[35] = tb_addre35.Text;
            Reg_sendaddr[55] = tb_addre55.Text;
            Reg_sendaddr[16] = tb_addre16.Text;
            Reg_sendaddr[36] = tb_addre36.Text;
            Reg_sendaddr[56] = tb_addre56.Text;
            Reg_sendaddr[17] = tb_addre17.Text;
            Reg_sendaddr[37] = tb_addre37.Text;
            Reg_sendaddr[57] = tb_addre57.Text;
            Reg_sendaddr[18] = tb_addre18.Text;
            Reg_sendaddr[38] = tb_addre38.Text;
            Reg_sendaddr[58] = tb_addre58.Text;
            Reg_sendaddr[19] = tb_addre19.Text;
            Reg_sendaddr[39] = tb_addre39.Text;
            Reg_sendaddr[59] = tb_addre59.Text;

            // Left-pads each address to four characters, so "A" becomes "000A" and "1F2" becomes
            // "01F2". Values that already have four characters are left unchanged.
            for (int i = 0; i < 60; i++)
            {
                // An empty box has length 0 and matches none of these cases, so it stays "". The
                // send handlers use that empty string to skip the row.
                if (Reg_sendaddr[i].Length == 1)
                {
                    Reg_sendaddr[i] = "000" + Reg_sendaddr[i];
                }
                else if (Reg_sendaddr[i].Length == 2)
                {
                    Reg_sendaddr[i] = "00" + Reg_sendaddr[i];
                }
                else if (Reg_sendaddr[i].Length == 3)
                {
                    Reg_sendaddr[i] = "0" + Reg_sendaddr[i];
                }

                // After padding, only text that was typed longer than four characters can exceed
                // four, for example "12345". The method stops at the first such row, so later rows
                // are not checked.
                if (Reg_sendaddr[i].Length > 4)
                {
                    // Turns the flat index back into a page and row for the message. For example,
                    // i = 45 fails both tests and reaches the last branch, which reports page 3,
                    // row 45 - 40 + 1 = 6.
                    if (i < 20)
                    {
                        MessageBox.Show("第1页第" + (i + 1) + "行输入地址有误！", "错误");
                        return 0;
                    }
                    else if (i >= 20 && i < 40)
                    {
                        MessageBox.Show("第2页第" + (i - 20 + 1) + "行输入地址有误！", "错误");
                        return 0;
                    }
                    else
                    {
                        MessageBox.Show("第3页第" + (i - 40 + 1) + "行输入地址有误！", "错误");
                        return 0;
                    }
                }
            }

            // Data boxes are read only after every address has passed. If an address check fails,
            // Reg_senddata keeps whatever the previous call left in it.
            Reg_senddata[0] = tb_dat0.Text;
            Reg_senddata[20] = tb_dat20.Text;
            Reg_senddata[40] = tb_dat40.Text;
            Reg_senddata[1] = tb_dat1.Text;
            Reg_senddata[21] = tb_dat21.Text;
            Reg_senddata[41] = tb_dat41.Text;
            Reg_senddata[2] = tb_dat2.Text;
            Reg_senddata[22] = tb_dat22.Text;
            Reg_senddata[42] = tb_dat42.Text;
            Reg_senddata[3] = tb_dat3.Text;
            Reg_senddata[23] = tb_dat23.Text;
            Reg_senddata[43] = tb_dat43.Text;
            Reg_senddata[4] = tb_dat4.Text;
            Reg_senddata[24] = tb_dat24.Text;
            Reg_senddata[44] = tb_dat44.Text;
            Reg_senddata[5] = tb_dat5.Text;
            Reg_senddata[25] = tb_dat25.Text;
            Reg_senddata[45] = tb_dat45.Text;
            Reg_senddata[6] = tb_dat6.Text;
            Reg_senddata[26] = tb_dat26.Text;
            Reg_senddata[46] = tb_dat46.Text;
            Reg_senddata[7] = tb_dat7.Text;
            Reg_senddata[27] = tb_dat27.Text;
            Reg_senddata[47] = tb_dat47.Text;
            Reg_senddata[8] = tb_dat8.Text;
            Reg_senddata[28] = tb_dat28.Text;
            Reg_senddata[48] = tb_dat48.Text;
            Reg_senddata[9] = tb_dat9.Text;
            Reg_senddata[29] = tb_dat29.Text;
            Reg_senddata[49] = tb_dat49.Text;

            Reg_senddata[10] = tb_dat10.Text;
            Reg_senddata[30] = tb_dat30.Text;
            Reg_senddata[50] = tb_dat50.Text;
            Reg_senddata[11] = tb_dat11.Text;
            Reg_senddata[31] = tb_dat31.Text;
            Reg_senddata[51] = tb_dat51.Text;
            Reg_senddata[12] = tb_dat12.Text;
            Reg_senddata[32] = tb_dat32.Text;
            Reg_senddata[52] = tb_dat52.Text;
            Reg_senddata[13] = tb_dat13.Text;
            Reg_senddata[33] = tb_dat33.Text;
            Reg_senddata[53] = tb_dat53.Text;
            Reg_senddata[14] = tb_dat14.Text;
            Reg_senddata[34] = tb_dat34.Text;
            Reg_senddata[54] = tb_dat54.Text;
            Reg_senddata[15] = tb_dat15.Text;
            Reg_senddata[35] = tb_dat35.Text;
            Reg_senddata[55] = tb_dat55.Text;
            Reg_senddata[16] = tb_dat16.Text;
            Reg_senddata[36] = tb_dat36.Text;
            Reg_senddata[56] = tb_dat56.Text;
            Reg_senddata[17] = tb_dat17.Text;
            Reg_senddata[37] = tb_dat37.Text;
            Reg_senddata[57] = tb_dat57.Text;
            Reg_senddata[18] = tb_dat18.Text;
            Reg_senddata[38] = tb_dat38.Text;
            Reg_senddata[58] = tb_dat58.Text;
            Reg_senddata[19] = tb_dat19.Text;
            Reg_senddata[39] = tb_dat39.Text;
            Reg_senddata[59] = tb_dat59.Text;


            // Applies the same padding and over-length rule to the data values, with the same page
            // and row reporting. An empty data box also stays "".
            for (int i = 0; i < 60; i++)
            {
                if (Reg_senddata[i].Length == 1)
                {
                    Reg_senddata[i] = "000" + Reg_senddata[i];
                }
                else if (Reg_senddata[i].Length == 2)
                {
                    Reg_senddata[i] = "00" + Reg_senddata[i];
                }
                else if (Reg_senddata[i].Length == 3)
                {
                    Reg_senddata[i] = "0" + Reg_senddata[i];
                }

                if (Reg_senddata[i].Length > 4)
                {
                    if (i < 20)
                    {
                        MessageBox.Show("第1页第" + (i + 1) + "行输入数据有误！", "错误");
                        return 0;
                    }
                    else if (i >= 20 && i < 40)
                    {
                        MessageBox.Show("第2页第" + (i - 20 + 1) + "行输入数据有误！", "错误");
                        return 0;
                    }
                    else
                    {
                        MessageBox.Show("第3页第" + (i - 40 + 1) + "行输入数据有误！", "错误");
                        return 0;
                    }
                }
            }
            // Reached only when all 60 addresses and all 60 data values are empty or at most four
            // characters long.
            return 1;
        }
        //寄存器数据写入
        private void btn_SPI_W_Click(object sender, RoutedEventArgs e)
        {
            // Flag_Reg is set before the port check, so it becomes true even when the port is
            // closed or validation fails.
            Flag_Reg = true;
            if (ComPort.IsOpen)
            {
                // Validation also covers rows that will be skipped, so one over-long box anywhere
                // blocks the whole write.
                if (Data_Regedit() == 1)
                {

                    try
                    {
                        // Rows are sent in index order: page 1 rows 1 to 20, then page 2, then
                        // page 3.
                        for (int i = 0; i < 60; i++)
                        {
                            // A row is written only when it has both an address and a data value.
                            // A row with only one of them is silently skipped.
                            if (Reg_sendaddr[i] != "" && Reg_senddata[i] != "")
                            {
                                // For example, address "A" and data "12" are padded to "000A" and
                                // "0012" and produce the frame "$C,I,W,000C,000A,0012#".
                                Send("$C,I,W," + "000C" + "," + Reg_sendaddr[i] + "," + Reg_senddata[i] + "#");
                                // The sleep runs on the UI thread. With all 60 rows filled, the
                                // window stays unresponsive for about 6 seconds.
                                Thread.Sleep(100);
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // An exception from Send ends the loop at that row. Frames sent before it
                        // have already gone out and are not undone.
                        MessageBox.Show("发送数据时发生错误！", "错误提示");
                    }
                }
            }
            else
            {
                MessageBox.Show("串口未打开！", "错误提示");
            }
        }
        //寄存器数据读取
        private void btn_SPI_R_Click(object sender, RoutedEventArgs e)
        {
            Flag_Reg = true;
            if (ComPort.IsOpen)
            {
                // The data boxes are validated here as well, even though reads do not use them, so
                // an over-long data entry also blocks a read.
                if (Data_Regedit() == 1)
                {
                    try
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            // Only the address decides whether a row is read. Its data box may be
                            // empty.
                            if (Reg_sendaddr[i] != "")
                            {
                                // The data field is always FFFF. For example, address "A" produces
                                // "$C,I,R,000C,000A,FFFF#".
                                Send("$C,I,R," + "000C" + "," + Reg_sendaddr[i] + ",FFFF#");
                                Thread.Sleep(100);
                            }
                        }

                    }
                    catch (Exception)
                    {
                        MessageBox.Show("发送数据时发生错误！", "错误提示");
                    }
                }
            }
            else
            {
                MessageBox.Show("串口未打开！", "错误提示");
            }
        }

        /// <summary>
        /// Empties all 120 address and data boxes. Reg_sendaddr and Reg_senddata keep their last
        /// values until Data_Regedit runs again.
        /// </summary>
        private void sendClearBtn_Click(object sender, RoutedEventArgs e)
        {
            tb_addre0.Text = ""; tb_addre10.Text = ""; tb_addre20.Text = "";
            tb_addre1.Text = ""; tb_addre11.Text = ""; tb_addre21.Text = "";
            tb_addre2.Text = ""; tb_addre12.Text = ""; tb_addre22.Text = "";
            tb_addre3.Text = ""; tb_addre13.Text = ""; tb_addre23.Text = "";
            tb_addre4.Text = ""; tb_addre14.Text = ""; tb_addre24.Text = "";
            tb_addre5.Text = ""; tb_addre15.Text = ""; tb_addre25.Text = "";
            tb_addre6.Text = ""; tb_addre16.Text = ""; tb_addre26.Text = "";
            tb_addre7.Text = ""; tb_addre17.Text = ""; tb_addre27.Text = "";
            tb_addre8.Text = ""; tb_addre18.Text = ""; tb_addre28.Text = "";
            tb_addre9.Text = ""; tb_addre19.Text = ""; tb_addre29.Text = "";

            tb_addre30.Text = ""; tb_addre40.Text = ""; tb_addre50.Text = "";
            tb_addre31.Text = ""; tb_addre41.Text = ""; tb_addre51.Text = "";
            tb_addre32.Text = ""; tb_addre42.Text = ""; tb_addre52.Text = "";
            tb_addre33.Text = ""; tb_addre43.Text = ""; tb_addre53.Text = "";
            tb_addre34.Text = ""; tb_addre44.Text = ""; tb_addre54.Text = "";
            tb_addre35.Text = ""; tb_addre45.Text = ""; tb_addre55.Text = "";
            tb_addre36.Text = ""; tb_addre46.Text = ""; tb_addre56.Text = "";
            tb_addre37.Text = ""; tb_addre47.Text = ""; tb_addre57.Text = "";
            tb_addre38.Text = ""; tb_addre48.Text = ""; tb_addre58.Text = "";
            tb_addre39.Text = ""; tb_addre49.Text = ""; tb_addre59.Text = "";


            tb_dat0.Text = ""; tb_dat10.Text = ""; tb_dat20.Text = "";
            tb_dat1.Text = ""; tb_dat11.Text = ""; tb_dat21.Text = "";
            tb_dat2.Text = ""; tb_dat12.Text = ""; tb_dat22.Text = "";
            tb_dat3.Text = ""; tb_dat13.Text = ""; tb_dat23.Text = "";
            tb_dat4.Text = ""; tb_dat14.Text = ""; tb_dat24.Text = "";
            tb_dat5.Text = ""; tb_dat15.Text = ""; tb_dat25.Text = "";
            tb_dat6.Text = ""; tb_dat16.Text = ""; tb_dat26.Text = "";
            tb_dat7.Text = ""; tb_dat17.Text = ""; tb_dat27.Text = "";
            tb_dat8.Text = ""; tb_dat18.Text = ""; tb_dat28.Text = "";
            tb_dat9.Text = ""; tb_dat19.Text = ""; tb_dat29.Text = "";

            tb_dat30.Text = ""; tb_dat40.Text = ""; tb_dat50.Text = "";
            tb_dat31.Text = ""; tb_dat41.Text = ""; tb_dat51.Text = "";
            tb_dat32.Text = ""; tb_dat42.Text = ""; tb_dat52.Text = "";
            tb_dat33.Text = ""; tb_dat43.Text = ""; tb_dat53.Text = "";
            tb_dat34.Text = ""; tb_dat44.Text = ""; tb_dat54.Text = "";
            tb_dat35.Text = ""; tb_dat45.Text = ""; tb_dat55.Text = "";
            tb_dat36.Text = ""; tb_dat46.Text = ""; tb_dat56.Text = "";
            tb_dat37.Text = ""; tb_dat47.Text = ""; tb_dat57.Text = "";
            tb_dat38.Text = ""; tb_dat48.Text = ""; tb_dat58.Text = "";
            tb_dat39.Text = ""; tb_dat49.Text = ""; tb_dat59.Text = "";
        }

        /// <summary>
        /// Each help image shows a fixed modal message box when clicked. None of these handlers
        /// change any state or talk to the port.
        /// </summary>
        private void img_help0_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   请确保您现在连接的是PB009编程器，且预编程芯片为MT6701CT，否则此软件将无法正常使用，甚至容易损坏芯片！\n\n" +
                "   每次更换芯片时，请确保芯片电源处于关闭状态，以保证芯片不会因热插拔而损坏，该状态可在软件界面随时更改，并参照编程器蓝色指示灯是否亮起确认其状态！\n\n" +
                "   每一颗被编程的芯片需要严格遵守 “芯片正常接入编程器” → “芯片上电” → “参数编程” → “芯片断电” 的顺序操作，严禁在电源开启的状态下直接换不同的芯片进行编程，否则将对芯片性能造成永久性的损伤！\n\n" +
                "   手动调试界面进入密码为'123456'，请谨慎进入使用，切记该界面不得用于小批量甚至是批量出货生产！\n\n" +
                "   由于芯片IIC通信协议的特殊性,本套件并未对小批量甚至量产出货生产情况做相关优化,故不建议将本软件及配套编程器套件直接用于小批量甚至量产出货生产！\n\n" +
                "   特殊情况预将本套件用于小批量或量产生产时,请先与我司相关人员协商以确定用于生产的最优方案！\n\n", "注意事项！", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// The help text here and in the following handlers describes the chip settings offered by
        /// the neighbouring controls, including their ranges and some register bit positions.
        /// </summary>
        private void img_help1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   配置芯片AB输出的分辨率，1~1024线任意可配\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "AB分辨率", MessageBoxButton.OK, MessageBoxImage.Question);

        }

        private void img_help2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   配置芯片管脚输出为ABZ/UVW/-A-B-Z三种信号中的一种\n" +
                            "   当配置为ABZ输出时，可设置其AB分辨率为1~1024中的任意线数值\n" +
                            "   当配置为UVW输出时，可设置信号极对数1~16中的任意级数\n" +
                            "   当配置为-A-B-Z信号输出时,可设置其-A-B分辨率为1~1024中的任意线数值\n\n" +
                            "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "输出模式选择", MessageBoxButton.OK, MessageBoxImage.Question);

        }

        private void img_help3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   将芯片当前检测到的磁场角度值重置为0°\n" +
                            "   点击“当前角度”按钮可获取当前磁场角度值，该角度值框为只读\n\n" +
                            "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "零位", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help4_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   将芯片当前检测到的磁场角度值重置为输入框中的设置角度值\n   角度值输入范围为-360~360°\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "零位偏置", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help5_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择设置磁铁相对芯片的旋转方向\n" +
                "   该方向的选择会影响ABZ/UVW信号的输出相位\n" +
                "   本产品定义当磁铁在芯片上方，同时从磁铁上方俯视磁铁及芯片\n" +
                "   此时若磁铁逆时针旋转则芯片输出为正向（B在A前）\n\n" +
                "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！",
                "旋转方向", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help6_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片Z信号的脉冲宽度\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "Z脉冲宽度", MessageBoxButton.OK, MessageBoxImage.Question);

        }

        private void img_help7_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片信号上升沿/下降沿与0°位置对齐\n   Z_EDGE = 0x00A[3]\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "Z脉冲边沿与0°关系", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help8_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片Z脉冲边沿与那个A/B的脉冲边沿对齐\n" +
                "   Z_PHASE[1:0] = 0x00B[7:6]\n" +
                "   该配置效果与Z_EDGE及磁铁旋转方向均相关\n" +
                "   需根据实际配置情况调试以确定使用效果\n\n" +
                "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！",
                "Z脉冲与AB的相位关系", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help9_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   可设置0~255之间的任意值作为芯片的标识编号\n" +
                "   USER_ID[7:0] = 0x001[7:0]\n" +
                "   此配置仅做为识别/区分芯片用，不影响芯片实际输出\n\n" +
                "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！",
                "用户编号", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help10_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片OUT引脚的输出信号义\n   该引脚信号可配置为模拟输出及PWM输出模式\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "输出模式选择", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help11_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片PWM输出信号的波形频率\n   1000Hz/500Hz 两档可选\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "PWM频率", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help12_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片PWM输出信号的极性\n   高电平有效:即高电平时间占整个周期时间的百分比为当前有效数据\n   低电平有效:即低电平时间占整个周期时间的百分比为当前有效数据\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "PWM极性", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help13_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片的响应速度(刚性)\n" +
                "   基础值响应速度最慢,128倍基础值响应速度最快\n" +
                "   目前出厂配置默认为32倍基础值\n" +
                "   BW[2:0] = 0x011[2:0]\n\n" +
                "   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！",
                "刚性", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help14_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   选择配置芯片的磁场滞后效应效果，分辨率为360/2^12 出厂默认为1LSB\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "迟滞", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help15_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   开启自动校准功能\n   该按钮仅对芯片CAN_EN管脚输入逻辑高电平\n" +
                            "   此时外部需要使用匀速转动的1对极磁场，转动完整的64个及以上周期   \n" +
                            "磁场旋转速度需与芯片配置相符\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "开启自校准", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help16_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   该按钮可查询芯片自校准结果\n   自校准结果以实际返回值为准0x113[7:6]\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "自校准结果查询", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help17_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   此按钮可将上述编程参数顺序写入芯片中，并固化\n   因芯片EEPROM固化时间较长(3-5s),请点击此按钮后耐心等待编程完成,切勿\n   连续多次点击此按钮！\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "参数编程", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        private void img_help18_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("   进行自动校准时需要设置此参数以配合电机实际转动的速度\n   0x00E[6:4]\n" +
                            "   强烈建议将此速度与电机实际转速设置为同一值以保证校准性能\n" +
                            "   注意转速区间值包含下边界不包含上边界！\n\n   详细定义请查阅本产品规格书,如有异议,请以产品规格书为准！", "自校准转速", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        /// <summary>
        /// Used by the selection handler, and maps text to visibility the opposite way from
        /// PWM_SELChange2. When the text reads analog output ("模拟输出"), the PWM frequency and
        /// polarity controls and their help icons are shown. When it reads PWM output ("PWM输出"),
        /// they are hidden.
        /// </summary>
        private void PWM_SELChange()
        {
            string strPWM_SET = tb_PWM_SEL.Text;
            // If the text matches neither case, for example while it is empty, no visibility is
            // changed.
            switch (strPWM_SET)
            {
                case "模拟输出":
                    {
                        Cb_PWM_FQ.Visibility = Visibility.Visible;
                        tb_PWM_FQ.Visibility = Visibility.Visible;
                        img_help11.Visibility = Visibility.Visible;
                        Cb_PWM_POL.Visibility = Visibility.Visible;
                        tb_PWM_POL.Visibility = Visibility.Visible;
                        img_help12.Visibility = Visibility.Visible;
                    }
                    break;
                case "PWM输出":
                    {
                        Cb_PWM_FQ.Visibility = Visibility.Hidden;
                        tb_PWM_FQ.Visibility = Visibility.Hidden;
                        img_help11.Visibility = Visibility.Hidden;
                        Cb_PWM_POL.Visibility = Visibility.Hidden;
                        tb_PWM_POL.Visibility = Visibility.Hidden;
                        img_help12.Visibility = Visibility.Hidden;
                    }
                    break;
            }
        }
        /// <summary>
        /// Uses the direct mapping: analog output hides the six PWM frequency and polarity
        /// controls, and PWM output shows them. Any other text leaves them unchanged.
        /// </summary>
        private void PWM_SELChange2()
        {
            string strPWM_SET = tb_PWM_SEL.Text;
            switch (strPWM_SET)
            {
                case "模拟输出":
                    {
                        Cb_PWM_FQ.Visibility = Visibility.Hidden;
                        tb_PWM_FQ.Visibility = Visibility.Hidden;
                        img_help11.Visibility = Visibility.Hidden;
                        Cb_PWM_POL.Visibility = Visibility.Hidden;
                        tb_PWM_POL.Visibility = Visibility.Hidden;
                        img_help12.Visibility = Visibility.Hidden;
                    }
                    break;
                case "PWM输出":
                    {
                        Cb_PWM_FQ.Visibility = Visibility.Visible;
                        tb_PWM_FQ.Visibility = Visibility.Visible;
                        img_help11.Visibility = Visibility.Visible;
                        Cb_PWM_POL.Visibility = Visibility.Visible;
                        tb_PWM_POL.Visibility = Visibility.Visible;
                        img_help12.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }
        /// <summary>
        /// Reacts to a change of the output-mode selection by calling the inverted mapping in
        /// PWM_SELChange. The visibility that results depends on what tb_PWM_SEL.Text holds at the
        /// moment this event is raised.
        /// </summary>
        private void tb_PWM_SEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PWM_SELChange();
        }

        /// <summary>
        /// Opens InfoWindow as a modal child of this window and passes in a preset string through
        /// getVers. After the dialog closes, getVers is read back and the check passes only when it
        /// converts to one fixed number.
        /// </summary>
        private bool Password_Check(string sPassWord)
        {
            InfoWindow infoWin = new InfoWindow();
            infoWin.Owner = this;
            infoWin.getVers = sPassWord;
            infoWin.ShowDialog();
            // Convert.ToUInt16 needs getVers to hold a whole number from 0 to 65535 when the
            // dialog closes.
            if (Convert.ToUInt16(infoWin.getVers) == 1111)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Switches the window to automatic programming mode. It sets Flag_MDorAU to true and
        /// Flag_TabCon to false, changes the title and the write button label, and hides the
        /// register panel and the read and power controls. sWinPow chooses whether the power is
        /// also switched off.
        /// </summary>
        void AuToProgramSet(ushort sWinPow)
        {
            Menu_Titel.Header = "自动编程界面";
            btn_write.Content = "一键编程";
            Flag_MDorAU = true;
            Register.Visibility = Visibility.Hidden;
            // BeginInvoke queues the tab change instead of running it now. TabCon_6701 therefore
            // switches to its first tab only after the current handler has returned.
            this.Dispatcher.BeginInvoke((Action)delegate ()
            {
                TabCon_6701.SelectedIndex = 0;
            });
            Flag_TabCon = false;
            btn_Read.Visibility = Visibility.Hidden;
            btn_Power.Visibility = Visibility.Hidden;
            LabPower.Visibility = Visibility.Hidden;
            Keyboard.Focus(btn_rResult);
            // A caller passing 0 leaves the power state and the result selection untouched. Any
            // nonzero value, such as the 1 used by the menu handler, calls power_off and
            // Btn_rResultChoose(0).
            if (sWinPow != 0)
            {
                power_off();
                Btn_rResultChoose(0);
            }
            // The blank line, timestamp and message record the mode change in the receive log on
            // every call.
            GUI_RecText("\n", false);
            AddTime_Torectext();
            GUI_RecText("进入自动编程界面！\n", true);
        }
        /// <summary>
        /// Enters manual debugging mode only after Password_Check succeeds. On failure nothing
        /// changes except the keyboard focus.
        /// </summary>
        void MDProgramSet()
        {
            bool Flag_MdBack = false;
            // The initial false is overwritten at once by the dialog result.
            Flag_MdBack = Password_Check("123456");
            Keyboard.Focus(btn_rResult);
            if (Flag_MdBack)
            {
                // Focus is moved to the port selector and then straight back, so btn_rResult is
                // the control that ends up focused.
                Keyboard.Focus(AvailableComCbobox);
                Menu_Titel.Header = "手动调试界面";
                btn_write.Content = "参数编程";
                // This branch shows the read and power controls but does not change the visibility
                // of the Register panel, which stays as the automatic mode left it.
                Flag_MDorAU = false;
                btn_Read.Visibility = Visibility.Visible;
                btn_Power.Visibility = Visibility.Visible;
                LabPower.Visibility = Visibility.Visible;
                Keyboard.Focus(btn_rResult);
                // Unlike the automatic mode, the manual mode always switches the power off when it
                // is entered.
                power_off();
                Btn_rResultChoose(0);
                GUI_RecText("\n", false);
                AddTime_Torectext();
                GUI_RecText("进入手动调试界面！\n", true);
            }
        }
        private void Menu_MD_Click(object sender, RoutedEventArgs e)
        {
            MDProgramSet();
        }

        private void Menu_Au_Click(object sender, RoutedEventArgs e)
        {
            // Passes 1, so switching to automatic mode from the menu always powers off and resets
            // the result selection.
            AuToProgramSet(1);
        }

        /// <summary>
        /// Marking every key as handled stops the open button from reacting to the keyboard.
        /// </summary>
        private void openBtn_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handling the tunneling PreviewKeyDown also keeps the KeyDown handlers on the button and
        /// its ancestors from running, unless they are registered to receive handled events.
        /// </summary>
        private void openBtn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sends one fixed command frame when the port is open, then logs that the chip
        /// communication power is on.
        /// </summary>
        private void btn_HVPPOpen_Click(object sender, RoutedEventArgs e)
        {
            if (ComPort.IsOpen)
            {                       
                try
                {
                    // The frame is fixed, and the log line is written only if Send did not throw.
                    Send("$R,P,W,0003,0003,0005#");
                    Thread.Sleep(100);
                    GUI_RecText("芯片通信电源开启！\n", true);
                }
                catch (Exception)
                {
                    // Any exception from Send or the log call lands here, and no log line is
                    // written.
                    MessageBox.Show("数据 错误！", "错误");
                }
            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }
        }
    }
}
