using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
	public partial class HomePage : UserControl
	{
		#region Constructor
		/// <summary>
		/// Focus is moved forward only after Loaded fires, because the visual tree is not ready to
		/// take keyboard focus during construction.
		/// </summary>
		public HomePage()
		{
			// required to initialize variables
			InitializeComponent();

			// move focus once the page is loaded
			Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Moves keyboard focus to the next focusable element each time this handler runs.
		/// </summary>
		private void FocusNextElement(object sender, RoutedEventArgs e)
		{
			this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
		#endregion
	}
}
