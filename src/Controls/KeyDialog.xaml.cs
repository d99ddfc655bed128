/*
 * This WPF user control shows a key list as an overlay while IsOpen is true. Setting IsOpen true
 * runs Open, which refreshes KeySource from its binding, preselects the key whose KeyName equals
 * SelectedKeyName and shows the border. Setting it false only collapses the border. Results travel
 * back through two-way bindings, and MultiDialog.Push makes Cancelled and SelectedKeyName reach
 * their sources even when their values have not changed.
 */
namespace MimeTec.Applications.VPad.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using MimeTec.Applications.VPad.Data;

    /// <summary>
    /// Picks a key from KeySource while IsOpen is true. OK sets Cancelled false and then
    /// SelectedKeyName (the name is sent even when it is unchanged, so the view model checks it
    /// again); Cancel sets Cancelled true. Either way the dialog then closes (IsOpen false).
    /// </summary>
    public partial class KeyDialog : UserControl
    {
        public KeyDialog()
        {
            InitializeComponent();
        }

        #region Properties
        public ObservableCollection<KeyData> KeySource
        {
            get { return (ObservableCollection<KeyData>)GetValue(KeySourceProperty); }
            set { SetValue(KeySourceProperty, value); }
        }

        public string SelectedKeyName
        {
            get { return (string)GetValue(SelectedKeyNameProperty); }
            set { SetValue(SelectedKeyNameProperty, value); }
        }

        public bool Cancelled
        {
            get { return (bool)GetValue(CancelledProperty); }
            set { SetValue(CancelledProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Events
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK stays disabled until an item is selected, so OnOkClick normally receives a key.
            OkButton.IsEnabled = KeyList.SelectedItem != null;
        }

        private void OnKeyDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected does nothing; otherwise it acts exactly like
            // OK.
            if (KeyList.SelectedItem != null)
                OnOkClick(sender, e);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            KeyData key = KeyList.SelectedItem as KeyData;

            // When nothing is selected, or the item is not a KeyData, this returns and the dialog
            // stays open.
            if (key == null)
                return;

            // Cancelled is sent before the name, and IsOpen is closed last, so it turns false only
            // after both values are out.
            Push(CancelledProperty, false);
            Push(SelectedKeyNameProperty, key.KeyName);
            // SetCurrentValue keeps the IsOpen binding in place, so the false value flows back to
            // its source through the two-way binding.
            SetCurrentValue(IsOpenProperty, false);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // This is a plain SetCurrentValue, unlike the Push used by OK, so if Cancelled is
            // already true its source is not updated again.
            SetCurrentValue(CancelledProperty, true);
            SetCurrentValue(IsOpenProperty, false);
        }
        #endregion

        #region Helpers
        private void Push(DependencyProperty property, object value)
        {
            MultiDialog.Push(this, property, value);
        }

        private void Open()
        {
            // The list may be rebuilt by its source (remaining sizes change after each use).
            BindingExpression source = BindingOperations.GetBindingExpression(this, KeySourceProperty);

            // UpdateTarget re-reads the bound collection so a list replaced at the source is
            // shown. Without a binding, the current value stays.
            if (source != null)
                source.UpdateTarget();

            // Cleared first so that, when no key matches, a selection left from the previous
            // opening is not kept.
            KeyList.SelectedItem = null;

            if (KeySource != null)
            {
                foreach (KeyData key in KeySource)
                {
                    // The first key whose name equals SelectedKeyName exactly (ordinal,
                    // case-sensitive) is chosen, and null entries are skipped. An empty
                    // SelectedKeyName matches only a key with an empty name.
                    if (key != null && key.KeyName == SelectedKeyName)
                    {
                        KeyList.SelectedItem = key;
                        break;
                    }
                }
            }

            // Set directly because SelectionChanged fires only on a change: a selection that was
            // null and stays null raises no event to update the button.
            OkButton.IsEnabled = KeyList.SelectedItem != null;
            DialogBorder.Visibility = Visibility.Visible;
            KeyList.Focus();
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            KeyDialog dialog = (KeyDialog)d;

            // Closing only hides the border; the selection stays as it was until the next Open
            // resets it.
            if ((bool)e.NewValue)
                dialog.Open();
            else
                dialog.DialogBorder.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Plain metadata: the collection binds one-way by default, and the control never writes
        /// it.
        /// </summary>
        public static readonly DependencyProperty KeySourceProperty =
        DependencyProperty.Register
        (
            "KeySource",
            typeof(ObservableCollection<KeyData>),
            typeof(KeyDialog),
            new PropertyMetadata(null)
        );

        /// <summary>
        /// Two-way by default, so the pushed name reaches the view model without the binding having
        /// to ask for Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedKeyNameProperty =
        DependencyProperty.Register
        (
            "SelectedKeyName",
            typeof(string),
            typeof(KeyDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        public static readonly DependencyProperty CancelledProperty =
        DependencyProperty.Register
        (
            "Cancelled",
            typeof(bool),
            typeof(KeyDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        /// <summary>
        /// Two-way so that the false set on close flows back to the source that opened the dialog;
        /// OnIsOpenChanged runs on every change.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register
        (
            "IsOpen",
            typeof(bool),
            typeof(KeyDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged)
        );

        /// <summary>
        /// The caption used when no Title is bound.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register
        (
            "Title",
            typeof(string),
            typeof(KeyDialog),
            new PropertyMetadata("Select a key")
        );
        #endregion
    }
}
