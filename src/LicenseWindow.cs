/*
 * Shows the license window: after the template is applied it fills four boxes from the
 * dash-separated machine id from LicenseManager, and uses TrialWait to pick a state. A result of
 * 30 or more disables Continue with an expiry notice; 11 to 29 disables it and starts a one-second
 * DispatcherTimer that counts down in the second notice until Continue is enabled again. Loading a
 * .lic file verifies it through LicenseManager, stops any countdown and marks it valid, and
 * Continue then copies it into the storage directory before closing with a true dialog result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MimeTec.Applications.VPad.Managers;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// V-Pad License Window
    /// </summary>
    public partial class LicenseWindow : Window
    {
        #region Fields
        private DispatcherTimer _licenseTimer;
        private bool _licenseValid;
        /// <summary>
        /// Seconds elapsed since the countdown started, incremented once per tick.
        /// </summary>
        private int _licenseInterval;
        /// <summary>
        /// Countdown length taken from TrialWait when it is between 11 and 29.
        /// </summary>
        private int _licenseWaitTime;
        private Button _continueButton;
        private TextBox _licenseText1;
        private TextBox _licenseText2;
        private TextBox _licenseText3;
        private TextBox _licenseText4;
        private TextBox _loadLicenseText;
        private TextBlock _notify1Text;
        private TextBlock _notify2Text;
        private TextBlock _notify3Text;
        /// <summary>
        /// Path picked in the open-file dialog; empty until a file is chosen, and kept if a later
        /// dialog is cancelled.
        /// </summary>
        private string _licenseFile = string.Empty;
        private string _machineId = string.Empty;
        #endregion

        #region Construction and Destruction
        public LicenseWindow()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Protected Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _continueButton = (Button)FindElement("ContinueButton");
            _licenseText1 = (TextBox)FindElement("LicenseText1");
            _licenseText2 = (TextBox)FindElement("LicenseText2");
            _licenseText3 = (TextBox)FindElement("LicenseText3");
            _licenseText4 = (TextBox)FindElement("LicenseText4");
            _loadLicenseText = (TextBox)FindElement("LoadLicenseText");
            _notify1Text = (TextBlock)FindElement("Notify1Text");
            _notify2Text = (TextBlock)FindElement("Notify2Text");
            _notify3Text = (TextBlock)FindElement("Notify3Text");
            _machineId = LicenseManager.GetId();
            // The id must split into at least four parts on '-', or the indexing below throws
            // IndexOutOfRangeException.
            string[] machine_id = _machineId.Split('-');
            _licenseText1.Text = machine_id[0];
            _licenseText2.Text = machine_id[1];
            _licenseText3.Text = machine_id[2];
            _licenseText4.Text = machine_id[3];
            int wait_time = TrialWait();
            // TrialWait's 60 also lands here; 10 or below leaves Continue enabled with no notice.
            if (wait_time >= 30)
            {
                _continueButton.IsEnabled = false;
                _notify1Text.Visibility = Visibility.Visible;
                _notify1Text.Text = "The trial period has exprired. Please purchase a license file.";
            }
            else if (wait_time > 10)
            {
                _continueButton.IsEnabled = false;
                _notify1Text.Visibility = Visibility.Visible;
                _notify2Text.Visibility = Visibility.Visible;
                _notify3Text.Visibility = Visibility.Visible;
                // Example: a wait of 15 makes ticks 1 to 15 show 14 down to 0, and tick 16 enables
                // Continue.
                _licenseWaitTime = wait_time;
                _licenseTimer = new DispatcherTimer();
                _licenseTimer.Interval = TimeSpan.FromSeconds(1);
                _licenseTimer.Tick += OnLicenseTimerTick;
                _licenseTimer.Start();
            }
        }
        #endregion

        #region Private Methods
        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // Without a verified license this only closes the window; DialogResult is set to true
            // either way.
            if (_licenseValid)
            {
                if (_licenseTimer != null)
                {
                    _licenseTimer.Stop();
                }
                // Overwrites any existing license.lic in the storage directory with the loaded
                // file.
                string file = Path.Combine(StorageManager.StorageDirectory, "license.lic");
                File.Copy(_licenseFile, file, true);
                _continueButton.IsEnabled = true;
            }
            DialogResult = true;
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetText(_machineId);
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            OpenInBrowser("http://www.vendor.example");
        }

        private void OnLicenseTimerTick(object sender, EventArgs e)
        {
            _licenseInterval++;
            if (_licenseInterval > _licenseWaitTime)
            {
                _licenseTimer.Stop();
                // The timer ticks on the thread that created it, so CurrentDispatcher is the
                // window's dispatcher and the change is queued there.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    _continueButton.IsEnabled = true;
                }));
            }
            else
            {
                int remainder = _licenseWaitTime - _licenseInterval;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    _notify2Text.Text = remainder.ToString();
                }));
            }
        }

        private void OnLoadClick(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
            {
                dlg.DefaultExt = ".lic";
                dlg.Filter = "V-Pad License File (*.lic)|*.lic";
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    _licenseFile = dlg.FileName;
                    _loadLicenseText.Text = _licenseFile;
                }
            }

            // Runs even after a cancelled dialog, so a previously chosen file is verified again.
            if (!string.IsNullOrEmpty(_licenseFile) && File.Exists(_licenseFile))
            {
                if (LicenseManager.Verify(_licenseFile))
                {
                    if (_licenseTimer != null)
                    {
                        _licenseTimer.Stop();
                    }
                    _licenseValid = true;
                    _continueButton.Content = "Install License File";
                    _continueButton.IsEnabled = true;
                    _loadLicenseText.BorderThickness = new Thickness(1);
                    _loadLicenseText.BorderBrush = Brushes.LightGreen;
                    _notify1Text.Visibility = Visibility.Visible;
                    _notify2Text.Visibility = Visibility.Collapsed;
                    _notify3Text.Visibility = Visibility.Collapsed;
                    _notify1Text.Text = "License is valid.. Thank You for choosing V-Pad!";
                }
                else
                {
                    _licenseValid = false;
                    _loadLicenseText.BorderThickness = new Thickness(1);
                    _loadLicenseText.BorderBrush = Brushes.Red;
                    _notify1Text.Visibility = Visibility.Visible;
                    _notify2Text.Visibility = Visibility.Collapsed;
                    _notify3Text.Visibility = Visibility.Collapsed;
                    _notify1Text.Text = "The License File is Invalid!";
                }
            }
        }

        private void OpenInBrowser(string WebPage)
        {
            try
            {
                // Starting a URL relies on the shell to open the default browser; any failure is
                // swallowed.
                System.Diagnostics.Process.Start(WebPage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 60 when install came between 31 and 365 days after first use, or when the
        /// arithmetic throws; otherwise the value depends on time since first use.
        /// </summary>
        private int TrialWait()
        {
            DateTime created_on = StorageManager.FirstUsedOn;
            DateTime installed_on = StorageManager.InstalledOn;

            DateTime current_time = DateTime.Now;
            int minutes = 0;
            try
            {
                // Convert.ToInt32 rounds and throws OverflowException for spans beyond int range,
                // which falls through to 60.
                minutes = Convert.ToInt32(installed_on.Subtract(created_on).TotalMinutes);
                if (minutes > 44640 && minutes < 525600)
                {
                    return 60;
                }
                minutes = Convert.ToInt32(current_time.Subtract(created_on).TotalMinutes);
                // A clock set before the first-use date gives 30, the expired state.
                if (minutes < 0)
                {
                    return 30;
                }
                // 14400 minutes is 10 days, so the first 10 days give 0 and no wait.
                if (minutes < 14400)
                {
                    return 00;
                }
                // Example: 15 days gives 21600 minutes, days = 15, a 15-second countdown; more
                // than 30 days is capped at 30.
                int days = (minutes / 1440);
                if (days > 30)
                {
                    return 30;
                }
                return days;
            }
            catch
            {
            }

            return 60;
        }

        private object FindElement(string name)
        {
            try
            {
                // FindName is tried only once a template is set; failures yield null.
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
