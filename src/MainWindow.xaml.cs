using System.Windows;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// The main window: toolbar, the current view and the footer.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
