namespace MimeTec.Applications.VPad.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using MimeTec.Applications.VPad.Data;

    /// <summary>
    /// Shows a ProgressData: its header, key name, bar, block count and completion time. The panel
    /// is visible while IsActive is true, while the data's ControlVisibility is Visible, or while
    /// an operation runs (from AnimateFlyOut or AnimateLayout set true until AnimateFlyOff is set
    /// true or the data is reset).
    /// </summary>
    public partial class ProgressPanel : UserControl
    {
        private ProgressData _watched;
        private bool _running;

        public ProgressPanel()
        {
            InitializeComponent();
            // The data outlives the view (it is shared by the managers), so the panel listens to it
            // only while loaded.
            Loaded += (sender, e) => Watch(Progress);
            Unloaded += (sender, e) => Watch(null);
        }

        public ProgressData Progress
        {
            get { return (ProgressData)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void OnProgressPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ProgressData data = (ProgressData)sender;

            switch (e.PropertyName)
            {
                case "AnimateFlyOut":
                case "AnimateLayout":
                    _running = data.AnimateFlyOut || data.AnimateLayout;
                    break;
                case "AnimateFlyOff":
                    if (data.AnimateFlyOff)
                        _running = false;
                    break;
                case "ControlVisibility":
                    break;
                default:
                    return;
            }

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            ProgressData data = Progress;
            bool show = IsActive || _running || (data != null && data.ControlVisibility == Visibility.Visible);
            PanelBorder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Watch(ProgressData data)
        {
            if (_watched != null)
                _watched.PropertyChanged -= OnProgressPropertyChanged;

            _watched = data;

            if (_watched != null)
                _watched.PropertyChanged += OnProgressPropertyChanged;

            _running = data != null && (data.AnimateFlyOut || data.AnimateLayout) && !data.AnimateFlyOff;
            UpdateVisibility();
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressPanel panel = (ProgressPanel)d;

            if (panel.IsLoaded)
                panel.Watch(e.NewValue as ProgressData);
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressPanel)d).UpdateVisibility();
        }

        public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register
        (
            "Progress",
            typeof(ProgressData),
            typeof(ProgressPanel),
            new PropertyMetadata(null, OnProgressChanged)
        );

        public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register
        (
            "IsActive",
            typeof(bool),
            typeof(ProgressPanel),
            new PropertyMetadata(false, OnIsActiveChanged)
        );
    }
}
