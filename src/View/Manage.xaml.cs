using System.Windows.Controls;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for Manage.xaml
    /// </summary>
    public partial class Manage : UserControl
    {
        public Manage()
        {
            InitializeComponent();
        }
    }
}
