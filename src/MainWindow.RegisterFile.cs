/*
 * Handles chip-specific actions and the register-table import and export. Two buttons send fixed
 * command strings through Send while the port is open, pausing 100 ms after each; a closed port or
 * any exception only produces a message box. Export runs Write_to_file2, which lays out a header
 * and 60 address/data rows as tab-separated text once Data_Regedit reports success, then saves it
 * through a save dialog. Import reads a text file, and Recfile_read2 splits it on tabs and line
 * breaks, copying pairs 1..60 into the tb_addre0..59 and tb_dat0..59 boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Text.RegularExpressions;
                        
namespace SerialCom
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
     
    public partial class MainWindow : Window  
    {
        /// <summary>
        /// #################### （3）PB009芯片专项测试 ####################
        /// 芯片通信电源关闭
        /// </summary>
        private void btn_HVPPClose_Click(object sender, RoutedEventArgs e)
        {
            // Checked before sending, so a closed port shows a message instead of reaching Send.
            if (ComPort.IsOpen == true) //串口打开成功
            {
                try
                {
                    Send("$R,P,W,0003,0003,0000#");//芯片通信电源关闭
                    // The click handler runs on the UI thread, so the window stays unresponsive
                    // for these 100 ms before the log line is added.
                    System.Threading.Thread.Sleep(100);  // 延时100ms 
                    GUI_RecText("芯片通信电源关闭！\n", true);
                }
                catch (Exception)
                {
                    // Any exception from sending or logging ends here with the same generic
                    // message; the exception details are not shown.
                    System.Windows.MessageBox.Show("数据 错误！", "错误");
                }
            }
            else  //串口未连接
            {
                System.Windows.MessageBox.Show("串口未连接！", "错误");
            }
        }
        
        /// <summary>
        /// #################### SPI专项测试 ####################
        /// SPI 接口或I2C 接口输出
        /// </summary>
        private void btn_SPI_pro_Click(object sender, RoutedEventArgs e)
        {
            if (ComPort.IsOpen == true) //串口打开成功
            {
                try
                {
                    // The two commands go out in this order, and each is followed by a 100 ms
                    // pause.
                    Send("$C,I,W,000C,0009,00B3#");//SPI 接口或I2C 接口输出
                    System.Threading.Thread.Sleep(100);  // 延时100ms 
                    Send("$C,I,W,000C,000A,0005#");
                    System.Threading.Thread.Sleep(100);  // 延时100ms 
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("数据 错误！", "错误");
                }
            }
            else  //串口未连接
            {
                System.Windows.MessageBox.Show("串口未连接！", "错误");
            }
        }

        /// <summary>
        ///  写入TXT文件函数
        /// </summary>
        // 写文件数据转换
        private void Write_to_file2()
        {
            // Cleared first so a failed validation leaves an empty string, which
            // btn_Register_out_Click treats as no data.
            File_Writetxt2 = "";
            // Only a return value of exactly 1 fills the table; any other value leaves
            // File_Writetxt2 empty.
            if (Data_Regedit() == 1)   //寄存器数据验证正确
            {
                #region 文件数据转换
                //parameter
                WriteTofile2[0] = "Address";
                // Slot 0 above and slots 1..3 here make up the 14-character header line
                // "Address\tData\r\n".
                WriteTofile2[1] = "\t";
                WriteTofile2[2] = "Data";
                WriteTofile2[3] = "\r\n";

                //Cfg
                for (int i = 1; i < 61; i++)
                {
                    // Row i (1..60) occupies slots 4i..4i+3 and takes entry i-1 of the address and
                    // data arrays; row 60 ends at slot 243, the last of the 244.
                    WriteTofile2[4 * i] = Reg_sendaddr[i - 1];
                    WriteTofile2[1 + 4 * i] = "\t";
                    WriteTofile2[2 + 4 * i] = Reg_senddata[i - 1];
                    WriteTofile2[3 + 4 * i] = "\r\n";
                }

                // 写入文件 
                foreach (String ii in WriteTofile2)
                {
                    // A null slot adds nothing when concatenated, so an empty register entry still
                    // leaves its tab and line break, keeping every row two columns wide.
                    File_Writetxt2 = File_Writetxt2 + ii;
                }
                #endregion
            }
        }
                
        // 输出         
        private void btn_Register_out_Click(object sender, RoutedEventArgs e)
        {
            Write_to_file2();
            // 3 + 4 × 6 = 27. A failed validation gives length 0 and stops here, while a filled
            // table is at least 14 + 60 × 3 = 194 characters even with every cell empty, so it
            // always passes.
            if (File_Writetxt2.Length <= (3 + 4 * 6))
            {
                System.Windows.MessageBox.Show("数据为空，无法保存！");
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "TXT文本|*.txt";
            // ShowDialog returns false when the user cancels, and only true leads to writing the
            // file.
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                // WriteAllText replaces any existing file at that path with the whole table.
                System.IO.File.WriteAllText(saveFileDialog.FileName, File_Writetxt2);
                System.Windows.MessageBox.Show("保存成功！");
            }
        }

        /// <summary>
        ///  读取TXT文件函数
        /// </summary>
        private void Recfile_read2(string txtData)            //文件读取
        {
            // Text of 0 or 1 characters goes straight to the message in the else branch.
            if (txtData.Length > 1)
            {
                // Turning CRLF into LF first lets a single split on tab and LF separate every cell
                // without leaving stray carriage returns.
                txtData = Regex.Replace(txtData, "\r\n", "\n");          //字符串替换
                // For a file written by Write_to_file2, this gives the header pair at 0 and 1, row
                // k's address and data at 2k and 2k+1, and one empty token after the final line
                // break: 123 tokens in all.
                string[] split = txtData.Split(new Char[] { '\t', '\n' });
                // 2 × 60 + 2 = 122 tokens are needed so that index 121, the data of row 60,
                // exists; a shorter file is rejected before any box changes.
                if (split.Length < 2 * 60 + 2)
                {
                    System.Windows.MessageBox.Show("文件内容为空，无法读取！");
                    return;
                }

                #region 具体化参数测试
                //Cfg数据写入 
                tb_addre0.Text = split[2 * 1 + 0]; //Addr
                // Pairs are read by position only: row 1 (split[2], split[3]) fills
                // tb_addre0/tb_dat0, and row 60 (split[120], split[121]) fills
                // tb_addre59/tb_dat59. An extra tab or blank line in the file therefore shifts
                // every later pair. The header tokens at 0 and 1 are skipped without being
                // checked.
                tb_dat0.Text = split[2 * 1 + 1];   //Data

                tb_addre1.Text = split[2 * 2 + 0];
                tb_dat1.Text = split[2 * 2 + 1];

                tb_addre2.Text = split[2 * 3 + 0];
                tb_dat2.Text = split[2 * 3 + 1];

                tb_addre3.Text = split[2 * 4 + 0];
                tb_dat3.Text = split[2 * 4 + 1];

                tb_addre4.Text = split[2 * 5 + 0];
                tb_dat4.Text = split[2 * 5 + 1];

                tb_addre5.Text = split[2 * 6 + 0];
                tb_dat5.Text = split[2 * 6 + 1];

                tb_addre6.Text = split[2 * 7 + 0];
                tb_dat6.Text = split[2 * 7 + 1];

                tb_addre7.Text = split[2 * 8 + 0];
                tb_dat7.Text = split[2 * 8 + 1];

                tb_addre8.Text = split[2 * 9 + 0];
                tb_dat8.Text = split[2 * 9 + 1];

                tb_addre9.Text = split[2 * 10 + 0];
                tb_dat9.Text = split[2 * 10 + 1];

                tb_addre10.Text = split[2 * 11 + 0];
                tb_dat10.Text = split[2 * 11 + 1];

                tb_addre11.Text = split[2 * 12 + 0];
                tb_dat11.Text = split[2 * 12 + 1];

                tb_addre12.Text = split[2 * 13 + 0];
                tb_dat12.Text = split[2 * 13 + 1];

                tb_addre13.Text = split[2 * 14 + 0];
                tb_dat13.Text = split[2 * 14 + 1];

                tb_addre14.Text = split[2 * 15 + 0];
                tb_dat14.Text = split[2 * 15 + 1];

                tb_addre15.Text = split[2 * 16 + 0];
                tb_dat15.Text = split[2 * 16 + 1];

                tb_addre16.Text = split[2 * 17 + 0];
                tb_dat16.Text = split[2 * 17 + 1];

                tb_addre17.Text = split[2 * 18 + 0];
                tb_dat17.Text = split[2 * 18 + 1];

                tb_addre18.Text = split[2 * 19 + 0];
                tb_dat18.Text = split[2 * 19 + 1];

                tb_addre19.Text = split[2 * 20 + 0];
                tb_dat19.Text = split[2 * 20 + 1];

                tb_addre20.Text = split[2 * 21 + 0];
                tb_dat20.Text = split[2 * 21 + 1];

                tb_addre21.Text = split[2 * 22 + 0];
                tb_dat21.Text = split[2 * 22 + 1];

                tb_addre22.Text = split[2 * 23 + 0];
                tb_dat22.Text = split[2 * 23 + 1];

                tb_addre23.Text = split[2 * 24 + 0];
                tb_dat23.Text = split[2 * 24 + 1];

                tb_addre24.Text = split[2 * 25 + 0];
                tb_dat24.Text = split[2 * 25 + 1];

                tb_addre25.Text = split[2 * 26 + 0];
                tb_dat25.Text = split[2 * 26 + 1];

                tb_addre26.Text = split[2 * 27 + 0];
                tb_dat26.Text = split[2 * 27 + 1];

                tb_addre27.Text = split[2 * 28 + 0];
                tb_dat27.Text = split[2 * 28 + 1];

                tb_addre28.Text = split[2 * 29 + 0];
                tb_dat28.Text = split[2 * 29 + 1];

                tb_addre29.Text = split[2 * 30 + 0];
                tb_dat29.Text = split[2 * 30 + 1];

                tb_addre30.Text = split[2 * 31 + 0];
                tb_dat30.Text = split[2 * 31 + 1];

                tb_addre31.Text = split[2 * 32 + 0];
                tb_dat31.Text = split[2 * 32 + 1];

                tb_addre32.Text = split[2 * 33 + 0];
                tb_dat32.Text = split[2 * 33 + 1];

                tb_addre33.Text = split[2 * 34 + 0];
                tb_dat33.Text = split[2 * 34 + 1];

                tb_addre34.Text = split[2 * 35 + 0];
                tb_dat34.Text = split[2 * 35 + 1];

                tb_addre35.Text = split[2 * 36 + 0];
                tb_dat35.Text = split[2 * 36 + 1];

                tb_addre36.Text = split[2 * 37 + 0];
                tb_dat36.Text = split[2 * 37 + 1];

                tb_addre37.Text = split[2 * 38 + 0];
                tb_dat37.Text = split[2 * 38 + 1];

                tb_addre38.Text = split[2 * 39 + 0];
                tb_dat38.Text = split[2 * 39 + 1];

                tb_addre39.Text = split[2 * 40 + 0];
                tb_dat39.Text = split[2 * 40 + 1];

                tb_addre40.Text = split[2 * 41 + 0];
                tb_dat40.Text = split[2 * 41 + 1];

                tb_addre41.Text = split[2 * 42 + 0];
                tb_dat41.Text = split[2 * 42 + 1];

                tb_addre42.Text = split[2 * 43 + 0];
                tb_dat42.Text = split[2 * 43 + 1];

                tb_addre43.Text = split[2 * 44 + 0];
                tb_dat43.Text = split[2 * 44 + 1];

                tb_addre44.Text = split[2 * 45 + 0];
                tb_dat44.Text = split[2 * 45 + 1];

                tb_addre45.Text = split[2 * 46 + 0];
                tb_dat45.Text = split[2 * 46 + 1];

                tb_addre46.Text = split[2 * 47 + 0];
                tb_dat46.Text = split[2 * 47 + 1];

                tb_addre47.Text = split[2 * 48 + 0];
                tb_dat47.Text = split[2 * 48 + 1];

                tb_addre48.Text = split[2 * 49 + 0];
                tb_dat48.Text = split[2 * 49 + 1];

                tb_addre49.Text = split[2 * 50 + 0];
                tb_dat49.Text = split[2 * 50 + 1];

                tb_addre50.Text = split[2 * 51 + 0];
                tb_dat50.Text = split[2 * 51 + 1];

                tb_addre51.Text = split[2 * 52 + 0];
                tb_dat51.Text = split[2 * 52 + 1];

                tb_addre52.Text = split[2 * 53 + 0];
                tb_dat52.Text = split[2 * 53 + 1];

                tb_addre53.Text = split[2 * 54 + 0];
                tb_dat53.Text = split[2 * 54 + 1];

                tb_addre54.Text = split[2 * 55 + 0];
                tb_dat54.Text = split[2 * 55 + 1];

                tb_addre55.Text = split[2 * 56 + 0];
                tb_dat55.Text = split[2 * 56 + 1];

                tb_addre56.Text = split[2 * 57 + 0];
                tb_dat56.Text = split[2 * 57 + 1];

                tb_addre57.Text = split[2 * 58 + 0];
                tb_dat57.Text = split[2 * 58 + 1];

                tb_addre58.Text = split[2 * 59 + 0];
                tb_dat58.Text = split[2 * 59 + 1];

                // This is the last row used; any tokens after index 121 are ignored.
                tb_addre59.Text = split[2 * 60 + 0];
                tb_dat59.Text = split[2 * 60 + 1];

                #endregion
            }
            else
            {
                // Reached for text of 0 or 1 characters; a longer but too-short file gets the same
                // message from the token-count check.
                System.Windows.MessageBox.Show("文件内容为空，无法读取！");
            }
        }

        // 输入
        private void btn_Register_in_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created for each import, with the same .txt filter used for export.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "TXT文本|*.txt";
            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                // The whole file is kept in File_Readtxt2 and then parsed; nothing happens if the
                // dialog was cancelled.
                File_Readtxt2 = System.IO.File.ReadAllText(openFileDialog.FileName);
                Recfile_read2(File_Readtxt2);
            }
        }

    }
}
