using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
                        
namespace SerialCom
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
     
    public partial class MainWindow : Window  
    {
    }
}
