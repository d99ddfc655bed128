/*
 * A wizard user control whose only code handles focus. When loaded it moves keyboard focus forward
 * from itself, and once its template is applied it focuses the element named ForwardButton if one
 * is found.
 */
namespace MimeTec.Applications.VPad.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Managers;
    using State;

    public partial class Wizard : UserControl
    {
        public Wizard()
        {
            InitializeComponent();
            this.Loaded += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button btn = (Button)FindElement("ForwardButton");
            if (btn != null)
            {
                btn.Focus();
            }
        }

        /// <summary>
        /// Returns null rather than throwing when no template exists yet or the name lookup fails.
        /// </summary>
        private object FindElement(string Name)
        {
            try
            {
                if (Template != null)
                {
                    return FindName(Name);
                }
            }
            catch { };
            return null;
        }

        private void FocusNextElement(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
