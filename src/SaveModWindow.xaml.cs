/*
 * Each button stores its choice in mode and then closes the window. Closing it any other way
 * leaves mode at its previous value, which is null by default.
 */
using System.Windows;

namespace SerialComWindow
{
    /// <summary>
    /// 保存方式选择窗口：mode 为 "new" 时保存为新文件，为 "old" 时追加到已有文件，直接关闭时不保存。
    /// </summary>
    public partial class SaveModWindow : Window
    {
        public string mode;

        public SaveModWindow()
        {
            InitializeComponent();
        }

        private void btn_New_Click(object sender, RoutedEventArgs e)
        {
            mode = "new";
            Close();
        }

        private void btn_Old_Click(object sender, RoutedEventArgs e)
        {
            mode = "old";
            Close();
        }
    }
}
