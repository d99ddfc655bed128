/*
 * Shows an error dialog: the constructor looks up two named elements and, only when both are
 * found, puts Header in the window title, Message in the header text block and Error in the text
 * box.
 */
using System.Windows;
using System.Windows.Controls;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// Warning Window Template.
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        /// <summary>
        /// Instantiates a new Window
        /// </summary>
        public ExceptionDialog(string Header, string Message, string Error)
        {
            InitializeComponent();
            TextBlock headerText = FindElement("HeaderText") as TextBlock;
            TextBox messageText = FindElement("MessageText") as TextBox;
            if (headerText != null && messageText != null)
            {
                Title = Header;
                headerText.Text = Message;
                messageText.Text = Error;
            }
        }

        #region Private Methods
        private object FindElement(string name)
        {
            try
            {
                // FindName is tried only once a template is set, and any lookup failure yields
                // null.
                if (this.Template != null)
                {
                    return this.FindName(name);
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion
    }
}
