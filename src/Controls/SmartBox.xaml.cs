/*
 * Switches one entry between plain text, a masked password and a revealed password, and shows a
 * message as a coloured border that can clear itself on a timer. Typing calls PushPassword, which
 * hands a new SecureString and its strength to the two-way bindings and disposes the previous one.
 * A value a binding source puts into SecurePassword comes back through OnSecurePasswordChanged.
 * The _updating flag keeps the mirrored boxes from echoing each other, and _pushing keeps the
 * control's own writes from counting as external ones. Validation errors on the control are copied
 * into ErrorMessage, whose callback restyles the border and restarts the reset timer.
 */
namespace MimeTec.Applications.VPad.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using MimeTec.Applications.VPad.State;

    /// <summary>
    /// A text or password entry that shows a message (its own ErrorMessage, or the validation error
    /// of its Text binding) as a coloured border, with a tooltip when ErrorDisplay is ToolTip. The
    /// message clears itself after ResetTime seconds when ResetTime is above zero.
    /// </summary>
    public partial class SmartBox : UserControl
    {
        #region Enums
        /// <summary>
        /// UpdateLook reads this: with ToolTip the message also goes on the border's tooltip, while
        /// with AnimateOnly only the border brush changes.
        /// </summary>
        public enum ErrorDisplays
        {
            ToolTip,
            AnimateOnly
        }

        /// <summary>
        /// UpdateLook reads this: Success gives a green border, and Error (the default) gives a red
        /// one.
        /// </summary>
        public enum MessageStyles
        {
            Error,
            Success
        }
        #endregion

        #region Fields
        /// <summary>
        /// Clears ErrorMessage when it ticks. It is stopped on Unloaded, and RestartTimer starts it
        /// again on each change of ErrorMessage or ResetTime.
        /// </summary>
        private readonly DispatcherTimer _resetTimer = new DispatcherTimer();
        /// <summary>
        /// The validation error collection being watched, or null while the control has no errors.
        /// WatchErrors moves the CollectionChanged handler when this changes.
        /// </summary>
        private ReadOnlyObservableCollection<ValidationError> _errors;
        /// <summary>
        /// The SecureString last pushed to the binding. The control disposes it when a newer push
        /// replaces it or when an external value empties the box.
        /// </summary>
        private SecureString _secure;
        /// <summary>
        /// The last placeholder string received through SecurePassword. It is shown only in
        /// password mode while nothing is typed.
        /// </summary>
        private string _hint = string.Empty;
        /// <summary>
        /// True while a non-empty password is typed; while it is true, the hint stays hidden.
        /// </summary>
        private bool _hasPassword;
        /// <summary>
        /// Set while PushPassword writes its two properties, so that OnSecurePasswordChanged does
        /// not treat the control's own value as an external one.
        /// </summary>
        private bool _pushing;
        /// <summary>
        /// Set while the code itself changes PasswordInput or RevealText, so that their change
        /// handlers return instead of pushing again.
        /// </summary>
        private bool _updating;
        #endregion

        public SmartBox()
        {
            InitializeComponent();
            _resetTimer.Tick += OnResetTimerTick;
            // Stopping the timer on Unloaded keeps a pending tick from clearing the message of a
            // control that is no longer shown.
            Unloaded += (sender, e) => _resetTimer.Stop();
        }

        #region Properties
        /// <summary>
        /// Binds two-way by default and updates its source on every change, not only when focus is
        /// lost.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// IsPassword and ShowPassword both call UpdateMode when they change, and UpdateMode picks
        /// which of the three inner boxes is visible.
        /// </summary>
        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public bool ShowPassword
        {
            get { return (bool)GetValue(ShowPasswordProperty); }
            set { SetValue(ShowPasswordProperty, value); }
        }

        /// <summary>
        /// The typed password, or null while nothing is typed. The dependency property behind it
        /// holds an object, so a binding source may put a placeholder string (or null) into it;
        /// that clears the box and shows the string as a hint.
        /// </summary>
        public SecureString SecurePassword
        {
            get { return GetValue(SecurePasswordProperty) as SecureString; }
            set { SetValue(SecurePasswordProperty, value); }
        }

        /// <summary>
        /// Written by the control: the CalculateStrength score (0 to 100) on each push, and 0 when
        /// the box is cleared.
        /// </summary>
        public int PasswordStrength
        {
            get { return (int)GetValue(PasswordStrengthProperty); }
            set { SetValue(PasswordStrengthProperty, value); }
        }

        /// <summary>
        /// An empty or null string means no message. Any change restyles the border and restarts
        /// the reset timer.
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public ErrorDisplays ErrorDisplay
        {
            get { return (ErrorDisplays)GetValue(ErrorDisplayProperty); }
            set { SetValue(ErrorDisplayProperty, value); }
        }

        public MessageStyles MessageStyle
        {
            get { return (MessageStyles)GetValue(MessageStyleProperty); }
            set { SetValue(MessageStyleProperty, value); }
        }

        /// <summary>
        /// The number of seconds before a shown message clears itself. At 0 or less the message
        /// stays until it is replaced, and a message taken from validation goes as soon as the
        /// errors are gone.
        /// </summary>
        public double ResetTime
        {
            get { return (double)GetValue(ResetTimeProperty); }
            set { SetValue(ResetTimeProperty, value); }
        }
        #endregion

        #region Password
        /// <summary>
        /// 0 below Globals.MINIMUM_PASSWORD_LENGTH; otherwise 4 points a character (at most 60)
        /// and 10 for each kind of character used (lower, upper, digit, other), at most 100.
        /// </summary>
        public static int CalculateStrength(SecureString password)
        {
            // A null password, or one shorter than the minimum, scores 0 whatever its characters
            // are.
            if (password == null || password.Length < Globals.MINIMUM_PASSWORD_LENGTH)
                return 0;

            bool lower = false, upper = false, digit = false, other = false;
            // The characters are read from an unmanaged UTF-16 copy, and the finally block zeroes
            // and frees that copy even if reading throws.
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(password);

            try
            {
                for (int i = 0; i < password.Length; i++)
                {
                    // Each UTF-16 code unit takes two bytes, so character i sits at byte offset i
                    // * 2.
                    char c = (char)Marshal.ReadInt16(ptr, i * 2);

                    // Each character counts toward one kind only, checked in this order. Uncased
                    // letters, spaces and punctuation all count as other.
                    if (char.IsLower(c)) lower = true;
                    else if (char.IsUpper(c)) upper = true;
                    else if (char.IsDigit(c)) digit = true;
                    else other = true;
                }
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }

            int kinds = (lower ? 1 : 0) + (upper ? 1 : 0) + (digit ? 1 : 0) + (other ? 1 : 0);
            // Example: an 8-character password (at or above the minimum) using all four kinds
            // scores min(60, 32) + 40 = 72. A 20-character one scores 60 + 40 = 100, the cap.
            return Math.Min(100, Math.Min(60, password.Length * 4) + kinds * 10);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // A change made by the code itself (mirroring or clearing) is already handled by
            // whatever made it.
            if (_updating)
                return;

            // While the reveal box is visible, the typed text is copied into it under _updating,
            // so the reveal box does not send it back.
            if (RevealText.Visibility == Visibility.Visible)
                SetRevealText(PasswordInput.Password);

            PushPassword();
        }

        private void OnRevealTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating)
                return;

            // PasswordInput is the single source PushPassword reads, so the revealed text is
            // copied into it. _updating makes OnPasswordChanged ignore that copy.
            _updating = true;
            PasswordInput.Password = RevealText.Text;
            _updating = false;
            PushPassword();
        }

        /// <summary>
        /// Sends the typed password to the binding, then its strength (the view models ignore a
        /// strength while their password is null, so the password goes first).
        /// </summary>
        private void PushPassword()
        {
            // An empty password is disposed and sent as null, so sources see null rather than a
            // zero-length SecureString.
            SecureString value = PasswordInput.SecurePassword;

            if (value.Length == 0)
            {
                value.Dispose();
                value = null;
            }

            // A new entry drops the old message before the binding can report a new one.
            SetCurrentValue(ErrorMessageProperty, string.Empty);

            // The previous SecureString is kept until both writes are done, and only then
            // disposed.
            SecureString old = _secure;
            _secure = value;
            _hasPassword = value != null;
            // The finally block clears the flag whatever happens during the two writes.
            _pushing = true;

            try
            {
                SetCurrentValue(SecurePasswordProperty, value);
                // CalculateStrength(null) is 0, so an emptied box also sets the bound strength to
                // 0.
                SetCurrentValue(PasswordStrengthProperty, CalculateStrength(value));
            }
            finally
            {
                _pushing = false;
            }

            // Disposing the previous value only now means the property never holds a disposed
            // value during the writes.
            if (old != null)
                old.Dispose();

            // The source may have put its own value back while taking ours.
            object now = GetValue(SecurePasswordProperty);

            // Example: a source that answers a null push with a placeholder string leaves that
            // string here, and ApplyExternalPassword then shows it as the hint.
            if (!ReferenceEquals(now, value))
                ApplyExternalPassword(now);

            // Runs last, so the hint reflects both _hasPassword and any placeholder applied just
            // above.
            UpdateHint();
        }

        /// <summary>
        /// A value set from outside: a string is a placeholder shown as a hint, and anything that
        /// is not a SecureString empties the box.
        /// </summary>
        private void ApplyExternalPassword(object value)
        {
            // Any string replaces the hint, even an empty one. Null keeps the old hint but still
            // empties the box.
            if (value is string)
                _hint = (string)value;

            // A SecureString from outside is left as it is: the typed text and _secure both stay
            // unchanged.
            if (!(value is SecureString))
            {
                // The value last pushed is disposed and dropped, because the box no longer shows
                // it.
                if (_secure != null)
                {
                    _secure.Dispose();
                    _secure = null;
                }

                ClearPassword();
            }
        }

        private void ClearPassword()
        {
            // Both boxes are emptied under _updating, so neither change handler pushes a null
            // password back over the external value.
            _updating = true;
            PasswordInput.Clear();
            RevealText.Text = string.Empty;
            _updating = false;
            _hasPassword = false;
            // Set directly because PasswordStrength has no change callback, so nothing else has to
            // react.
            SetCurrentValue(PasswordStrengthProperty, 0);
            UpdateHint();
        }

        private void SetRevealText(string text)
        {
            _updating = true;
            RevealText.Text = text;
            _updating = false;
        }

        private void UpdateMode()
        {
            // Three states: text mode shows InputText, a hidden password shows PasswordInput, and
            // a revealed password shows RevealText. ShowPassword alone does nothing while
            // IsPassword is false.
            bool reveal = IsPassword && ShowPassword;

            InputText.Visibility = IsPassword ? Visibility.Collapsed : Visibility.Visible;
            PasswordInput.Visibility = IsPassword && !reveal ? Visibility.Visible : Visibility.Collapsed;
            RevealText.Visibility = reveal ? Visibility.Visible : Visibility.Collapsed;
            // Leaving reveal mode blanks RevealText so the plain password is not kept in a hidden
            // box. Entering reveal mode copies the current password in.
            SetRevealText(reveal ? PasswordInput.Password : string.Empty);
            UpdateHint();
        }

        private void UpdateHint()
        {
            HintText.Text = _hint;
            // The hint shows only in password mode, with nothing typed and a non-empty hint. Text
            // mode never shows it.
            HintText.Visibility = IsPassword && !_hasPassword && !string.IsNullOrEmpty(_hint)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private Control ActiveBox
        {
            // Matches the visibility UpdateMode sets, so focus always goes to the box that is
            // shown.
            get { return !IsPassword ? InputText : (ShowPassword ? (Control)RevealText : PasswordInput); }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Focus that arrives on an inner box is left where it is; only focus on the SmartBox
            // itself is passed on.
            base.OnGotKeyboardFocus(e);

            // Focus() on the control itself (LoginWindow does it) goes on to the entry box.
            if (e.NewFocus == this)
                ActiveBox.Focus();
        }
        #endregion

        #region Messages
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Each change of the attached Validation.HasError re-attaches the watch. Errors added
            // or removed while HasError stays true arrive through OnErrorsChanged instead.
            if (e.Property == Validation.HasErrorProperty)
                WatchErrors();
        }

        private void WatchErrors()
        {
            // The handler is removed from the previous collection first, so only one collection is
            // listened to at a time.
            if (_errors != null)
                ((INotifyCollectionChanged)_errors).CollectionChanged -= OnErrorsChanged;

            // The collection is taken only while HasError is true; otherwise the watch is dropped.
            _errors = Validation.GetHasError(this) ? Validation.GetErrors(this) : null;

            if (_errors != null)
                ((INotifyCollectionChanged)_errors).CollectionChanged += OnErrorsChanged;

            ShowValidationError();
        }

        private void OnErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowValidationError();
        }

        /// <summary>
        /// The newest validation error becomes the message. When the errors are gone the message
        /// stays for its ResetTime, or goes at once when there is no ResetTime.
        /// </summary>
        private void ShowValidationError()
        {
            if (_errors != null && _errors.Count > 0)
            {
                object content = _errors[_errors.Count - 1].ErrorContent;
                string message = content == null ? string.Empty : content.ToString();

                // An error whose content is null or turns into empty text leaves the current
                // message and timer untouched.
                if (message.Length > 0)
                {
                    // Restarting here covers a repeated message: setting an equal string raises no
                    // change callback, so OnErrorMessageChanged would not restart the timer.
                    SetCurrentValue(ErrorMessageProperty, message);
                    RestartTimer();
                }
            }
            else if (ResetTime <= 0)
            {
                // With ResetTime above zero this branch is skipped, and the running timer clears
                // the message later.
                SetCurrentValue(ErrorMessageProperty, string.Empty);
            }
        }

        private void UpdateLook()
        {
            string message = ErrorMessage;
            bool show = !string.IsNullOrEmpty(message);

            // No message gives a transparent border.
            MessageBorder.BorderBrush = !show ? Brushes.Transparent
                : (MessageStyle == MessageStyles.Success ? Brushes.Green : Brushes.Red);
            // With AnimateOnly, or with no message, the tooltip is removed.
            MessageBorder.ToolTip = show && ErrorDisplay == ErrorDisplays.ToolTip ? message : null;
        }

        private void RestartTimer()
        {
            // Each call cancels the pending countdown. Example: with ResetTime 3, a message set at
            // t=0 and replaced at t=2 clears at t=5.
            _resetTimer.Stop();

            if (!string.IsNullOrEmpty(ErrorMessage) && ResetTime > 0)
            {
                // Fractional seconds work, so a ResetTime of 0.5 gives a half-second interval.
                _resetTimer.Interval = TimeSpan.FromSeconds(ResetTime);
                _resetTimer.Start();
            }
        }

        private void OnResetTimerTick(object sender, EventArgs e)
        {
            // Stopped first so it does not tick again. Clearing the message runs RestartTimer,
            // which starts nothing for an empty message.
            _resetTimer.Stop();
            SetCurrentValue(ErrorMessageProperty, string.Empty);
        }
        #endregion

        #region Callbacks
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartBox)d).UpdateMode();
        }

        private static void OnSecurePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SmartBox box = (SmartBox)d;

            // Writes made by PushPassword are skipped; any other change, such as a binding source
            // setting a value, goes to ApplyExternalPassword.
            if (!box._pushing)
                box.ApplyExternalPassword(e.NewValue);
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SmartBox box = (SmartBox)d;
            box.UpdateLook();
            // The look is updated first, then the countdown restarts for the new text, or stops
            // when the text is empty.
            box.RestartTimer();
        }

        private static void OnLookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartBox)d).UpdateLook();
        }

        /// <summary>
        /// A new ResetTime restarts the countdown from zero for the current message. A value of 0
        /// or less stops it, and the message stays.
        /// </summary>
        private static void OnResetTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartBox)d).RestartTimer();
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register
        (
            "Text",
            typeof(string),
            typeof(SmartBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null, null, false, System.Windows.Data.UpdateSourceTrigger.PropertyChanged)
        );

        public static readonly DependencyProperty IsPasswordProperty =
        DependencyProperty.Register
        (
            "IsPassword",
            typeof(bool),
            typeof(SmartBox),
            new PropertyMetadata(false, OnModeChanged)
        );

        public static readonly DependencyProperty ShowPasswordProperty =
        DependencyProperty.Register
        (
            "ShowPassword",
            typeof(bool),
            typeof(SmartBox),
            new PropertyMetadata(false, OnModeChanged)
        );

        /// <summary>
        /// Registered as object so that a source may assign a string or null. For those, the CLR
        /// getter's as cast returns null.
        /// </summary>
        public static readonly DependencyProperty SecurePasswordProperty =
        DependencyProperty.Register
        (
            "SecurePassword",
            typeof(object),
            typeof(SmartBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSecurePasswordChanged)
        );

        /// <summary>
        /// Two-way, so a bound source property receives the control's SetCurrentValue writes.
        /// </summary>
        public static readonly DependencyProperty PasswordStrengthProperty =
        DependencyProperty.Register
        (
            "PasswordStrength",
            typeof(int),
            typeof(SmartBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        /// <summary>
        /// Not two-way by default: a binding on ErrorMessage needs Mode=TwoWay for the control's
        /// own clearing to reach the source.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
        DependencyProperty.Register
        (
            "ErrorMessage",
            typeof(string),
            typeof(SmartBox),
            new PropertyMetadata(string.Empty, OnErrorMessageChanged)
        );

        public static readonly DependencyProperty ErrorDisplayProperty =
        DependencyProperty.Register
        (
            "ErrorDisplay",
            typeof(ErrorDisplays),
            typeof(SmartBox),
            new PropertyMetadata(ErrorDisplays.ToolTip, OnLookChanged)
        );

        public static readonly DependencyProperty MessageStyleProperty =
        DependencyProperty.Register
        (
            "MessageStyle",
            typeof(MessageStyles),
            typeof(SmartBox),
            new PropertyMetadata(MessageStyles.Error, OnLookChanged)
        );

        /// <summary>
        /// The default of 0.0 means messages never clear on their own. It must be a double literal
        /// to match the double property type.
        /// </summary>
        public static readonly DependencyProperty ResetTimeProperty =
        DependencyProperty.Register
        (
            "ResetTime",
            typeof(double),
            typeof(SmartBox),
            new PropertyMetadata(0.0d, OnResetTimeChanged)
        );
        #endregion
    }
}
