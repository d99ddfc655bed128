using System.Windows;
using System.Windows.Controls;

namespace MimeTec.Applications.VPad.Controls
{
    /// <summary>
    /// Interaction logic for QuickChart.xaml.
    /// </summary>
    public partial class QuickChart
    {
    }
}
