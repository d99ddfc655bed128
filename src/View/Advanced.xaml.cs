using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MimeTec.Applications.VPad.View
{
    public partial class Advanced : UserControl
    {
        public Advanced()
        {
            InitializeComponent();

            // move focus into the panel once it is shown
            this.Loaded += (sender, e) =>
            {
                // Runs on Loaded because the controls cannot take focus before they join the
                // visual tree.
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }
    }
}
