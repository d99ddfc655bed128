using System.Windows.Controls;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
