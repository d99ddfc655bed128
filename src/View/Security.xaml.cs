using System.Windows.Controls;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for Security.xaml
    /// </summary>
    public partial class Security : UserControl
    {
        public Security()
        {
            InitializeComponent();
        }
    }
}
