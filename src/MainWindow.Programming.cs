/*
 * Builds the register bytes for a chip from the checked options on the programming page and sends
 * them over the serial port as text commands. Data_Deal copies the bytes last read from the chip,
 * rewrites only the bit fields whose checkbox is ticked, and marks each entry that changed.
 * PowerOn_Readcheck then writes the marked entries and the zero position through Send and starts a
 * read-back. Text-box handlers check the resolution, zero offset and user ID as they are edited,
 * and key filters limit what can be typed. Other handlers run the zero-angle read, calibration,
 * calibration read, close, minimise, window dragging and the register tab.
 */
using System;
using Microsoft.Win32;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;


namespace SerialCom
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns 1 when at least one option was applied and the bytes in Dat_write and
        /// SEND_DATA_HEX are ready, and 0 when nothing applied or a selection text is not
        /// recognised. It does not clear Flag_DataCheck, so callers reset those flags first, as
        /// PowerOn_Readcheck does.
        /// </summary>
        private int Data_Deal()
        {
            int i = 0;

            // Every option edits this copy of the chip bytes in place, so bits that no ticked
            // option touches keep the value read from the chip. SEND_DATA_EN is cleared so that
            // only the options below mark entries for sending.
            for (i = 0; i < 13; i++)
            {
                Hex_GUIData[i] = Read_ChipData[i];
                SEND_DATA_EN[i] = false;
            }

            if (Cb_UVW.IsChecked == true)
            {
                // The mode text picks where the resolution goes. Example for AB with ABZ_RES =
                // 1024: Hm_RES = 1023 = 0x3FF, Lm_RES = 0xFF, and bits 0–1 of byte 2 become 0x03
                // while its bits 2–7 stay. Byte 3 gets 0xFF, byte 0 bit 7 is cleared and byte 1
                // bit 6 is cleared.
                if (tb_UorA.Text == "AB(1~1024)")
                {
                    Flag_DataCheck[0] = true;
                    Flag_DataCheck[1] = false;
                    Flag_DataCheck[2] = false;

                    UInt16 Hm_RES;
                    UInt16 Lm_RES;
                    Hm_RES = Convert.ToUInt16((ABZ_RES - 1));
                    Lm_RES = Convert.ToUInt16(Hm_RES & 0xFF);
                    Hex_ABZ = (byte)((Hm_RES >> 8) & 0x03 | (Hex_GUIData[2] & 0xFC));

                    Hex_GUIData[0] = (byte)(Hex_GUIData[0] & 0x7F);
                    Hex_GUIData[1] = (byte)(Hex_GUIData[1] & 0xBF);
                    Hex_GUIData[2] = Hex_ABZ;
                    Hex_GUIData[3] = (byte)Lm_RES;

                    SEND_DATA_EN[0] = true;
                    SEND_DATA_EN[1] = true;
                    SEND_DATA_EN[2] = true;
                    SEND_DATA_EN[3] = true;
                }
                else if (tb_UorA.Text == "UVW 极对数(1~16)")
                {
                    Flag_DataCheck[0] = false;
                    Flag_DataCheck[1] = true;
                    Flag_DataCheck[2] = false;

                    Int16 Hm_RES;
                    Hm_RES = Convert.ToInt16((UVW_RES - 1));
                    Hex_UVW = (byte)((Hm_RES << 4) | (Hex_GUIData[2] & 0x0F));

                    Hex_GUIData[0] = (byte)(Hex_GUIData[0] & 0x7F);
                    Hex_GUIData[1] = (byte)(Hex_GUIData[1] | 0x40);
                    Hex_GUIData[2] = Hex_UVW;

                    SEND_DATA_EN[0] = true;
                    SEND_DATA_EN[1] = true;
                    SEND_DATA_EN[2] = true;
                }
                else if (tb_UorA.Text == "-A-B(1~1024)")
                {
                    Flag_DataCheck[0] = false;
                    Flag_DataCheck[1] = false;
                    Flag_DataCheck[2] = true;

                    UInt16 Hm_RES;
                    UInt16 Lm_RES;
                    Hm_RES = Convert.ToUInt16((ABZ1_RES - 1));
                    Lm_RES = Convert.ToUInt16(Hm_RES & 0xFF);
                    Hex_ABZ = (byte)((Hm_RES >> 8) & 0x03 | (Hex_GUIData[2] & 0xFC));

                    Hex_GUIData[0] = (byte)(Hex_GUIData[0] | 0x80);
                    Hex_GUIData[1] = (byte)(Hex_GUIData[1] | 0x40);
                    Hex_GUIData[2] = Hex_ABZ;
                    Hex_GUIData[3] = (byte)Lm_RES;

                    SEND_DATA_EN[0] = true;
                    SEND_DATA_EN[1] = true;
                    SEND_DATA_EN[2] = true;
                    SEND_DATA_EN[3] = true;

                }
                else
                {
                    // An unrecognised mode text clears all three mode flags and changes no bytes.
                    // The method can still return 1 if another option is ticked.
                    Flag_DataCheck[0] = false;
                    Flag_DataCheck[1] = false;
                    Flag_DataCheck[2] = false;
                }
            }
            // Direction is bit 1 of byte 1. An unknown direction text returns 0 at once, before
            // SEND_DATA_HEX is rebuilt, so the strings from the previous call stay in place.
            if (Cb_DIR.IsChecked == true)
            {
                Flag_DataCheck[3] = true;

                switch (tb_DIR.Text)
                {
                    case "逆时针": Hex_DIR = 0x00; break;
                    case "顺时针": Hex_DIR = 0x02; break;
                    default:
                        return 0;
                }

                Hex_GUIData[1] = (byte)((Hex_GUIData[1] & 0xFD) | Hex_DIR);

                SEND_DATA_EN[1] = true;
            }

            // The Z pulse width takes bits 4–6 of byte 4. The mask 0x8F keeps bit 7, which is
            // hysteresis, and the low nibble. Example: "4 LSB" gives 0x20, so a byte of 0xFF
            // becomes 0x8F | 0x20 = 0xAF.
            if (Cb_Zplu.IsChecked == true)
            {
                Flag_DataCheck[4] = true;

                switch (tb_Zpulse.Text)
                {
                    case "1 LSB": Hex_ZWID = 0x00; break;
                    case "2 LSB": Hex_ZWID = 0x10; break;
                    case "4 LSB": Hex_ZWID = 0x20; break;
                    case "8 LSB": Hex_ZWID = 0x30; break;
                    case "12 LSB": Hex_ZWID = 0x40; break;
                    case "16 LSB": Hex_ZWID = 0x50; break;
                    case "180°": Hex_ZWID = 0x60; break;
                    default:
                        return 0;
                }

                Hex_GUIData[4] = (byte)(Hex_GUIData[4] & 0x8F | Hex_ZWID);

                SEND_DATA_EN[4] = true;
            }
            // The zero position is not stored in Hex_GUIData. It goes into Hex_Zero and is sent
            // later with its own command. It reads tb_zero_of.Text directly rather than
            // ZERO_POS_Offset.
            if ((Cb_Zdeg.IsChecked == true))
            {
                Flag_DataCheck[5] = true;
                if (Cb_Zoffset.IsChecked == true)
                {
                    Flag_DataCheck[6] = true;
                    double Where_deg;
                    
                    Where_deg = Convert.ToDouble(tb_zero_of.Text);
                     // Negative offsets are moved into 0..360 before scaling to 4096 counts per
                     // turn. For example, -90 becomes 270, which scales to 270 × 4096 / 360 =
                     // 3072.
                     if (Where_deg < 0)
                    {
                        Where_deg = Where_deg + 360;
                    }                      
                     Zero_deg = Where_deg * 4096 / 360;                      
                                          
                }
                else
                {
                    // With the offset box unticked, the zero position is written as 0 counts.
                    Zero_deg = 0;
                }
                // Convert.ToUInt16 rounds to the nearest count. 359.99° scales to about 4095.9,
                // rounds to 4096 and wraps to 0, so the count stays within one turn.
                Hex_Zero = (ushort)(Convert.ToUInt16(Zero_deg) % 4096);

                // Entry 5 is marked for sending, but its text is forced to "0000" further down, so
                // the angle itself travels only through the separate zero-position command.
                SEND_DATA_EN[5] = true;

            }


            // The 3-bit hysteresis code is split across two bytes. Bit 2 goes to byte 4 bit 7, and
            // bits 0–1 go to byte 6 bits 6–7. Example: "0.5 LSB" = 0x06 = 110b. (6 << 5) & 0x80 =
            // 0x80 and (6 << 6) & 0xC0 = 0x80, so byte 4 bit 7 = 1 and byte 6 bits 7:6 = 10.
            if (Cb_HYST.IsChecked == true)
            {
                Flag_DataCheck[7] = true;
                byte HM_HYST = 0x00;
                byte LM_HYST = 0x00;
                switch (tb_HYST.Text)
                {
                    case "1 LSB": Hex_HYST = 0x00; break;
                    case "2 LSB": Hex_HYST = 0x01; break;
                    case "4 LSB": Hex_HYST = 0x02; break;
                    case "8 LSB": Hex_HYST = 0x03; break;
                    case "0 LSB": Hex_HYST = 0x04; break;
                    case "0.25 LSB": Hex_HYST = 0x05; break;
                    case "0.5 LSB": Hex_HYST = 0x06; break;

                    default:
                        return 0;

                }
                HM_HYST = (byte)((Hex_HYST << 5) & 0x80);
                LM_HYST = (byte)((Hex_HYST << 6) & 0xC0);

                Hex_GUIData[4] = (byte)(Hex_GUIData[4] & 0x7F | HM_HYST);
                Hex_GUIData[6] = (byte)(Hex_GUIData[6] & 0x3F | LM_HYST);

                SEND_DATA_EN[4] = true;
                SEND_DATA_EN[6] = true;
            }


            // The output select is bit 5 of byte 7. Frequency (bit 7) and polarity (bit 6) share
            // the same byte, so each of these three options masks only its own bit.
            if (Cb_PWM_SEL.IsChecked == true)
            {
                Flag_DataCheck[8] = true;

                switch (tb_PWM_SEL.Text)
                {
                    case "模拟输出": Hex_PWMSEL = 0x00; break;
                    case "PWM输出": Hex_PWMSEL = 0x20; break;
                    default:
                        return 0;
                }

                Hex_GUIData[7] = (byte)(Hex_GUIData[7] & 0xDF | Hex_PWMSEL);
                SEND_DATA_EN[7] = true;


            }
            if (Cb_PWM_FQ.IsChecked == true)
            {
                Flag_DataCheck[9] = true;

                // Unlike most other options, an unrecognised frequency text does not return 0. It
                // falls back to 0x00, the same value as "1000Hz".
                if (tb_PWM_FQ.Text == "1000Hz")
                {
                    Hex_PWMFQ = 0x00;
                }
                else if (tb_PWM_FQ.Text == "500Hz")
                {
                    Hex_PWMFQ = 0x80;
                }
                else
                {
                    Hex_PWMFQ = 0x00;
                }
                Hex_GUIData[7] = (byte)(Hex_GUIData[7] & 0x7F | Hex_PWMFQ);
                SEND_DATA_EN[7] = true;
            }
            if (Cb_PWM_POL.IsChecked == true)
            {
                Flag_DataCheck[10] = true;

                // An unrecognised polarity text also falls back to 0x00, the same value as the
                // first entry.
                if (tb_PWM_POL.Text == "高电平有效")
                {
                    Hex_PWMPOL = 0x00;
                }
                else if (tb_PWM_POL.Text == "低电平有效")
                {
                    Hex_PWMPOL = 0x40;
                }
                else
                {
                    Hex_PWMPOL = 0x00;
                }
                Hex_GUIData[7] = (byte)(Hex_GUIData[7] & 0xBF | Hex_PWMPOL);
                SEND_DATA_EN[7] = true;
            }

            // Each byte is written as four hex digits, the width the text command carries; for
            // example, 0x3F becomes "003F". Entry 5 is then overwritten with "0000".
            for (i = 0; i < 8; i++)
            {
                SEND_DATA_HEX[i] = string.Format("{0:X4}", Hex_GUIData[i]);
            }
            SEND_DATA_HEX[5] = string.Format("{0:X4}", 0);

            // The strings are parsed back into bytes. A four-digit string made from a byte is
            // always at most "00FF", so Convert.ToByte accepts it.
            for (int n = 0; n < 8; n++)
            {
                Dat_write[n] = Convert.ToByte(SEND_DATA_HEX[n], 16);
            }

            // In Dat_write only the high nibble of byte 4 is kept and byte 5 is zeroed.
            // SEND_DATA_HEX[4], which is what PowerOn_Readcheck sends, still holds the full byte.
            Dat_write[4] = (byte)(0xF0 & Dat_write[4]);
            Dat_write[5] = 0;
            byte Check_Count = 0;

            // Only flags 0 to 10 are counted. Any one of them being true makes the result 1.
            for (i = 0; i < 11; i++)
            {
                if (Flag_DataCheck[i])
                {
                    Check_Count++;
                }
            }
            if (Check_Count > 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Sends three read requests 100 ms apart. It clears the update flags for entries 11 and 12
        /// after the second and third requests, then sets Flag_SELAngle so later handling knows an
        /// angle read is pending. The pauses run on the UI thread, so the window does not respond
        /// while they last.
        /// </summary>
        private void btn_Zero_deg_Click(object sender, RoutedEventArgs e)
        {
            Flag_Reg = false;
            if (ComPort.IsOpen)
            {
                try
                {
                    Send("$C,I,R,000C,0022,FFFF#");
                    System.Threading.Thread.Sleep(100);
                    Send("$C,I,R,000C,0003,FFFF#");
                    System.Threading.Thread.Sleep(100);
                    Flag_ReadUpdata[11] = false;
                    Send("$C,I,R,000C,0004,FFFF#");
                    System.Threading.Thread.Sleep(100);
                    Flag_ReadUpdata[12] = false;
                    Flag_SELAngle = true;
                }
                catch (Exception)
                {
                    // Any exception from Send ends the sequence at that point. Flags set before
                    // the failure stay set.
                    MessageBox.Show("发送数据异常", "错误");

                }
            }
            else
            {
                MessageBox.Show("串口未连接", "错误");

            }
        }

        /// <summary>
        /// Each checkbox handler below passes its click to a helper of matching name, and those
        /// helpers hold the logic.
        /// </summary>
        private void Cb_All_Click(object sender, RoutedEventArgs e)
        {
            cb_all();
        }

        private void Cb_UVW_Click(object sender, RoutedEventArgs e)
        {
            cb_UVW();
        }

        private void Cb_Zplu_Click(object sender, RoutedEventArgs e)
        {
            cb_Zplu();
        }

        private void Cb_ZEDGE_Click(object sender, RoutedEventArgs e)
        {
            cb_Zedge();
        }

        private void Cb_ZPHASE_Click(object sender, RoutedEventArgs e)
        {
            cb_Zphase();
        }

        private void Cb_Zdeg_Click(object sender, RoutedEventArgs e)
        {
            cb_Zdeg();
        }
        private void Cb_Zoffset_Click(object sender, RoutedEventArgs e)
        {
            cb_Zoffset();
        }

        private void Cb_DIR_Click(object sender, RoutedEventArgs e)
        {
            cb_DIR();

        }

        private void Cb_PWM_FQ_Click(object sender, RoutedEventArgs e)
        {
            cb_PWM_FQ();

        }

        private void Cb_PWM_POL_Click(object sender, RoutedEventArgs e)
        {
            cb_PWM_POL();

        }

        /// <summary>
        /// Toggling the output-select box also calls PWM_SELChange2 after its own helper.
        /// </summary>
        private void Cb_PWM_SEL_Click(object sender, RoutedEventArgs e)
        {
            cb_PWM_SEL();
            PWM_SELChange2();
        }

        private void Cb_HYST_Click(object sender, RoutedEventArgs e)
        {
            cb_HYST();
        }

        private void Cb_BW_Click(object sender, RoutedEventArgs e)
        {
            cb_BW();
        }
        private void Cb_USER_ID_Click(object sender, RoutedEventArgs e)
        {
            cb_userid();
        }
        private void Cb_CALFREQ_Click(object sender, RoutedEventArgs e)
        {
            cb_CALFREQ();
        }

        /// <summary>
        /// Called from TextChanged and from btn_write_Click. Only the field for the current mode
        /// keeps a value; the other two are zeroed. Writing "1" into the box on a bad value raises
        /// TextChanged again, which re-enters this method with "1", stores 1 and zeroes the other
        /// fields.
        /// </summary>
        private void uvw_textchange()
        {
            if (tb_UVW.Text != "")
            {
                // The key filter limits typed input to digits. Other text (pasted, or loaded from a
                // file) fails TryParse and leaves A at 0, which every mode below refuses.
                int.TryParse(tb_UVW.Text, out int A);
                // UVW mode accepts 1..16. The other modes accept 1..1024, matching the 10 bits
                // that Data_Deal packs into bytes 2 and 3.
                if (tb_UorA.Text == "UVW 极对数(1~16)")
                {
                    if (A > 0 && A < 17)
                    {
                        UVW_RES = Convert.ToUInt16(tb_UVW.Text);
                    }
                    else
                    {
                        tb_UVW.Text = "1";
                        MessageBox.Show("请设置UVW极对数为1~16！", "错误");
                        return;
                    }
                    ABZ_RES = 0;
                    ABZ1_RES = 0;
                }
                else if (tb_UorA.Text == "-A-B(1~1024)")
                {
                    if (A > 0 && A <= 1024)
                    {
                        ABZ1_RES = Convert.ToUInt16(tb_UVW.Text);
                    }
                    else
                    {
                        tb_UVW.Text = "1";
                        MessageBox.Show("请设置-A-B分辨率为1~1024！", "错误");
                        return;
                    }
                    UVW_RES = 0;
                    ABZ_RES = 0;
                }
                else if (tb_UorA.Text == "AB(1~1024)")
                {
                    if (A > 0 && A <= 1024)
                    {
                        ABZ_RES = Convert.ToUInt16(tb_UVW.Text);
                    }
                    else
                    {
                        tb_UVW.Text = "1";
                        MessageBox.Show("请设置AB分辨率为1~1024！", "错误");
                        return;
                    }
                    UVW_RES = 0;
                    ABZ1_RES = 0;
                }
                else
                {
                    // Any other mode text is handled like AB, so the value goes into ABZ_RES.
                    if (A > 0 && A <= 1024)
                    {
                        ABZ_RES = Convert.ToUInt16(tb_UVW.Text);
                    }
                    else
                    {
                        tb_UVW.Text = "1";
                        MessageBox.Show("请设置AB分辨率为1~1024！", "错误");
                        return;
                    }
                    UVW_RES = 0;
                    ABZ1_RES = 0;
                }
            }
            else
            {
                // The TextChanged handler skips empty text, so this branch is reached only when
                // btn_write_Click calls the method directly.
                tb_UVW.Text = "1";
                MessageBox.Show("该项不得为空！\n\r您可以选择不勾选此项目!", "错误");
            }
        }
        /// <summary>
        /// Keeps the zero offset strictly between -360 and 360 degrees. The tb_zero_of key filter
        /// allows digits, '.' and '-', so text such as "-" or "1.2.3" can still arrive here and
        /// fail TryParse.
        /// </summary>
        private void zero_of_textchange()
        {
            if (tb_zero_of.Text != "")
            {
               // TryParse writes ZERO_POS_Offset even when the value is out of range. The field
               // then holds that value until the reset to "0" raises TextChanged, which parses 0
               // into it.
               if (double.TryParse(tb_zero_of.Text, out ZERO_POS_Offset))
                {
                      
                    if (ZERO_POS_Offset > -360 && ZERO_POS_Offset < 360)
                    {
                        ZERO_POS_Offset = Convert.ToDouble(tb_zero_of.Text);                        
                    }
                    else
                    {
                        tb_zero_of.Text = "0";
                        MessageBox.Show("请设置零点偏移量大于-360°，小于360°！", "错误");
                    }
                }
                else
                {                  
                    tb_zero_of.Text = "0";
                    MessageBox.Show("请设置零点偏移量大于-360°，小于360°！", "错误");
                }               
            }
            else
            {
                tb_zero_of.Text = "0";
                MessageBox.Show("该项不得为空！\n\r您可以选择不勾选此项目!", "错误");
            }

        }
        /// <summary>
        /// TextChanged calls this with no length check, so clearing the box at once shows the
        /// empty-field message and writes "0" back.
        /// </summary>
        private void user_id_textchange()
        {
            if (tb_USERID.Text != "")
            {
                // Text that is not a number, or is above 32767, fails TryParse and is refused
                // like any value outside 0..255, so only 0..255 reach tUSER_ID.
                if (Int16.TryParse(tb_USERID.Text, out Int16 B) && B >= 0 && B < 256)
                {
                    tUSER_ID = Convert.ToUInt16(tb_USERID.Text);
                }
                else
                {
                    tb_USERID.Text = "0";
                    MessageBox.Show("请设置用户编号为0~255！", "错误");
                }
            }
            else
            {
                tb_USERID.Text = "0";
                MessageBox.Show("该项不得为空！\n\r您可以选择不勾选此项目!", "错误");
            }
        }
        /// <summary>
        /// Empty text is skipped here so that deleting the last digit does not trigger a warning.
        /// The empty case is handled when writing starts.
        /// </summary>
        private void tb_UVW_TextChanged(object sender, TextChangedEventArgs e)
        {
           if (tb_UVW.Text.Length >= 1)
            {
                uvw_textchange();
            }
        }
        private void tb_zero_of_TextChanged(object sender, TextChangedEventArgs e)
        {
             if (tb_zero_of.Text.Length >= 1)
            {
                zero_of_textchange();
            }
        }
        /// <summary>
        /// Validation runs again when the pointer leaves the box, so a value typed but not yet
        /// confirmed is checked before the user clicks elsewhere.
        /// </summary>
        private void tb_zero_of_MouseLeave(object sender, MouseEventArgs e) 
        {
            if (tb_zero_of.Text.Length >= 1)
            {
                zero_of_textchange();
            }
        }
        private void tb_USERID_TextChanged(object sender, TextChangedEventArgs e)
        {
            user_id_textchange();
        }
        /// <summary>
        /// Both the selection change and the data context change call cb_UorA, so the
        /// mode-dependent state is refreshed either way.
        /// </summary>
        private void tb_UorA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cb_UorA();
        }

        private void tb_UorA_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            cb_UorA();
        }

        /// <summary>
        /// Resets flags 0..11 and requires an open port. It then sends entries 0–7 that Data_Deal
        /// marked, each as a write command with its address from SEND_ADDR_HEX, spaced 100 ms
        /// apart. SEND_DATA_EN entries 8–12 are never sent by this loop.
        /// </summary>
        private void PowerOn_Readcheck()   //加载完写入数据后判断参数是否写入正确
        {
            int i = 0, j = 0;
            GUI_RecText("芯片写入数据...", true);
            
            for (i = 0; i < 12; i++)
            {
                Flag_DataCheck[i] = false;
            }

            if (ComPort.IsOpen)
            {
                if (Data_Deal() == 1)
                {
                    try
                    {
                        
                        for (j = 0; j < 8; j++)
                        {
                            if (SEND_DATA_EN[j])
                            {
                                Send("$C,I,W,000C," + SEND_ADDR_HEX[j] + "," + SEND_DATA_HEX[j] + "#");
                                System.Threading.Thread.Sleep(100);
                                GUI_RecText(".", true);
                            }

                        }
                        // The zero position is sent only when the zero-angle box was ticked. It
                        // goes as its own command with four hex digits, and a longer 300 ms pause
                        // follows.
                        if (Flag_DataCheck[5] == true)
                        {
                            SEND_DATA_HEX[12] = string.Format("{0:X4}", Hex_Zero);
                            Send("$Z,E,R,6701,FFFF," + SEND_DATA_HEX[12] + "#");
                            System.Threading.Thread.Sleep(300);
                            GUI_RecText(".", true);
                        }
                        System.Threading.Thread.Sleep(300);
                        // These flags and Read_Count = 2 set up the read-back. btn_Read_Click
                        // starts the same read with Read_Count = 0.
                        Flag_SELAngle = false;
                        Flag_Reg = false;
                        Flag_SETview = true;
                        Flag_Check = true;
                        Read_Count = 2;

                        Vo_Read_ChipData();

                    }
                    catch (Exception)
                    {
                        MessageBox.Show("数据发送异常！", "错误");
                    }
                }
                else
                {
                    // When no option applied or a selection was unrecognised, and Flag_MDorAU is
                    // set, the result is set to state 2 and power is turned off before the message
                    // is shown.
                    if (Flag_MDorAU)
                    {
                        Btn_rResultChoose(2);
                        power_off();
                    }

                    MessageBox.Show("   烧录参数配置异常！\n\n   请确认烧录参数配置！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                MessageBox.Show("串口未连接！", "错误");
            }

        }
        /// <summary>
        /// Revalidates the resolution and zero offset first so that their fields match the boxes.
        /// With Flag_MDorAU set, it calls power_on and disables every button except write instead
        /// of writing at once. Otherwise it writes immediately.
        /// </summary>
        private void btn_write_Click(object sender, RoutedEventArgs e)
        {
            Flag_Reg = false;
            uvw_textchange();
            zero_of_textchange();

            Btn_rResultChoose(0);
            GUI_RecText("\n", false);
            if (Flag_MDorAU)
            {
                power_on();
                Button_ALLisfalse();
                btn_write.IsEnabled = true;
                GUI_RecText("\n", true);
            }
            else
            {
                PowerOn_Readcheck();
             }
        }


        private void AvailableComCbobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The key state is checked on every key press in the window, so Ctrl+S saves whichever of
        /// the two keys is pressed second.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.S))
                {
                    SaveNew();
                }
            }
        }

        /// <summary>
        /// Shift is blocked outright, which also stops shifted digit keys from producing symbols.
        /// Digits, the two period keys, the two minus keys, left, right, delete and backspace pass.
        /// </summary>
        private void tb_zero_of_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            if (shiftDown)
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)//这些是数字键 
                e.Handled = false;
            else if (e.Key == Key.OemPeriod || e.Key == Key.Decimal || e.Key == Key.Subtract || e.Key == Key.OemMinus)//这些是小数键和负符号
                e.Handled = false;

            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Delete || e.Key == Key.Back)//这些是导航键
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Unlike the zero-offset filter, this one blocks '.' and '-', so only unsigned whole
        /// numbers can be typed.
        /// </summary>
        private void tb_UVW_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            if (shiftDown)
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)//这些是数字键 
                e.Handled = false;

            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Delete || e.Key == Key.Back)//这些是导航键
                e.Handled = false;
            else
                e.Handled = true;
        }


        private void tb_ABZ_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            if (shiftDown)
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)//这些是数字键 
                e.Handled = false;

            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Delete || e.Key == Key.Back)//这些是导航键
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void tb_USERID_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            if (shiftDown)
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)//这些是数字键
                e.Handled = false;

            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Delete || e.Key == Key.Back)//这些是导航键
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// DragMove is valid only while the left button is held, so it is called only when the
        /// button is pressed during the move.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void 左侧任务栏_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// With the port open, it sends two commands 200 ms apart, shows power as off and closes
        /// the port before the application exits. If sending throws, the port is closed and the
        /// method returns without exiting, so the window stays open.
        /// </summary>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            if (ComPort.IsOpen)
            {
                try
                {
                    Send("$R,P,W,0003,0003,0000#");            //关闭读取判断是否有自校准寄存器的操作
                    System.Threading.Thread.Sleep(200);
                    Send("$R,P,W,0003,0001,0000#");
                    Button_ALLisfalse();
                    GUI_RecText("\n", false);                   //换行
                    AddTime_Torectext();                       //加载当前关闭电源操作的时间   
                   GUI_RecText("芯片电源断电！\n", true);

                    BtnPowerIsOpen = false;
                    Flag_Reg = false;
                    Color OpenColor = (Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                    LabPower.Content = "电源 关";
                    LabPower.Foreground = new SolidColorBrush(OpenColor);
                    Com_Close();                              //关闭串口
                }
                catch (Exception)
                {
                    MessageBox.Show("数据 错误！", "错误");
                    Com_Close();                              //关闭串口
                    return;
                }
            }
            else
            {
                Com_Close();                              //关闭串口
            }
            // Environment.Exit(0) follows Shutdown so the process ends even if other threads are
            // still running.
            Application.Current.Shutdown();//关闭程序
            System.Environment.Exit(0);

        }

        private void Btn_Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btn_Read_Click(object sender, RoutedEventArgs e)
        {
            GUI_RecText("\n", false);                   //换行
            Flag_SELAngle = false;
            Flag_Reg = false;
            Flag_SETview = true;
            Read_Count = 0;

            Vo_Read_ChipData();
        }

        /// <summary>
        /// Toggles calibration using BtnCalIsOpen. Turning it on waits 300 ms after sending and
        /// then relabels and greys the button. Turning it off sends without a pause and restores
        /// white text. The flag changes only after a successful send.
        /// </summary>
        private void btn_Cal_EN_Click(object sender, RoutedEventArgs e)
        {
            Flag_Reg = false;
            if (BtnCalIsOpen == false)
            {
                if (ComPort.IsOpen)
                {
                    try
                    {
                        GUI_RecText("\n", false);                   //换行
                        AddTime_Torectext();
                        GUI_RecText("芯片开始自校准...\n", true);
                        Send("$R,P,W,0003,0003,0003#");
                        System.Threading.Thread.Sleep(300);
                        BtnCalIsOpen = true;
                        Color OpenColor = (Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                        btn_Cal_EN.Content = "关闭自校准";
                        btn_Cal_EN.Foreground = new SolidColorBrush(OpenColor);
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
            else
            {
                if (ComPort.IsOpen)
                {
                    try
                    {
                        AddTime_Torectext();
                        Send("$R,P,W,0003,0003,0000#");
                        GUI_RecText("芯片自校准已关闭！\n", true);
                        BtnCalIsOpen = false;
                        Color OpenColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                        btn_Cal_EN.Content = "开启自校准";
                        btn_Cal_EN.Foreground = new SolidColorBrush(OpenColor);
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
        }

        /// <summary>
        /// Clears the update flags 0..11 before the request so that the incoming reply is taken as
        /// fresh data.
        /// </summary>
        private void btn_CAL_READ_Click(object sender, RoutedEventArgs e)
        {
            Flag_Reg = false;
            for (int i = 0; i < 12; i++)
            {
                Flag_ReadUpdata[i] = false;
            }
            if (ComPort.IsOpen)
            {
                try
                {
                    GUI_RecText("\n", false);                   //换行
                    AddTime_Torectext();
                    Send("$C,S,R,6835,0113,FFFF#");
                    System.Threading.Thread.Sleep(200);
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
        /// A double right-click toggles the register tab. Showing it requires Password_Check to
        /// pass; hiding it does not.
        /// </summary>
        private void LabPower_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (Flag_TabCon == false)
                {
                    if (Password_Check("258456"))
                    {
                        Register.Visibility = System.Windows.Visibility.Visible;
                        // The tab change is queued on the dispatcher, so it runs after this
                        // handler returns rather than during the mouse event.
                        this.Dispatcher.BeginInvoke(new Action(() => { TabCon_6701.SelectedIndex = 1; }));
                        Flag_TabCon = true;
                        Keyboard.Focus(tb_addre0);
                    }
                }
                else
                {
                    Register.Visibility = System.Windows.Visibility.Hidden;
                    this.Dispatcher.BeginInvoke(new Action(() => { TabCon_6701.SelectedIndex = 0; }));
                    Flag_TabCon = false;
                }
            }
        }
    }
}
