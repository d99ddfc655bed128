using System.Windows.Controls;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for Decrypt.xaml
    /// </summary>
    public partial class Decrypt : UserControl
    {
        public Decrypt()
        {
            InitializeComponent();
        }
    }
}
