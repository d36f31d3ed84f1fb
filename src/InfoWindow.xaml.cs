/*
 * Shows the firmware version from the owning main window's Hardware box. If the caller put a
 * password in getVers before showing it, the window also asks for that password, and getVers
 * reports whether the password was entered correctly.
 */
using System.Windows;

namespace SerialComWindow
{
    /// <summary>
    /// 信息窗口：显示编程器固件版本；调用方在 getVers 中传入密码时，同时作为密码输入窗口。
    /// 关闭后 getVers 为 "1111" 表示密码正确，"0" 表示密码错误或未确认。
    /// </summary>
    public partial class InfoWindow : Window
    {
        public string getVers;
        private string PassWord;

        public InfoWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The caller's password is moved aside before getVers is reset, so getVers stays "0"
            // unless OK is pressed with a matching entry, including when no password was given.
            PassWord = getVers;
            getVers = "0";
            SerialCom.MainWindow mainWin = Owner as SerialCom.MainWindow;
            if (mainWin != null)
            {
                tb_Vers.Text = "编程器固件版本: " + mainWin.Hardware.Text;
            }
            if (PassWord == null)
            {
                sp_Password.Visibility = Visibility.Collapsed;
            }
            else
            {
                Title = "密码";
                pb_Password.Focus();
            }
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (PassWord != null && pb_Password.Password == PassWord)
            {
                getVers = "1111";
            }
            Close();
        }
    }
}
