/*
 * A user control that only holds values for display. It has seventeen dependency properties:
 * twelve doubles, three strings and two double arrays, all set from outside and available for
 * binding. Nothing here computes a value or reacts to a change, because every registration leaves
 * the change callback unset. The defaults are 0.0 for the numbers, null for the arrays, empty text
 * for MeanText and MonteCarloText, and a placeholder message for EntropyScore.
 */
namespace MimeTec.Applications.VPad.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class EntPanel : UserControl
    {
        /// <summary>
        /// Loads the control's XAML through the generated InitializeComponent, so elements declared
        /// there exist only after this call.
        /// </summary>
        public EntPanel()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Each CLR wrapper below only forwards to GetValue or SetValue. WPF bindings and styles
        /// read and write the dependency property directly, so code added to these setters would
        /// not run for bound updates.
        /// </summary>
        public double ChiExceeded
        {
            // The cast unboxes the stored double, and GetValue returns the registered 0.0 default
            // until something sets a value.
            get { return (double)GetValue(ChiExceededProperty); }
            set { SetValue(ChiExceededProperty, value); }
        }

        public double ChiSquare
        {
            get { return (double)GetValue(ChiSquareProperty); }
            set { SetValue(ChiSquareProperty, value); }
        }

        public double Coefficient
        {
            get { return (double)GetValue(CoefficientProperty); }
            set { SetValue(CoefficientProperty, value); }
        }

        public double Compression
        {
            get { return (double)GetValue(CompressionProperty); }
            set { SetValue(CompressionProperty, value); }
        }

        public double EntropyBytes
        {
            get { return (double)GetValue(EntropyBytesProperty); }
            set { SetValue(EntropyBytesProperty, value); }
        }

        /// <summary>
        /// Until a value is set, this returns the placeholder text registered in
        /// EntropyScoreProperty's metadata rather than null.
        /// </summary>
        public string EntropyScore
        {
            get { return (string)GetValue(EntropyScoreProperty); }
            set { SetValue(EntropyScoreProperty, value); }
        }

        public double MeanMax
        {
            get { return (double)GetValue(MeanMaxProperty); }
            set { SetValue(MeanMaxProperty, value); }
        }

        public String MeanText
        {
            get { return (String)GetValue(MeanTextProperty); }
            set { SetValue(MeanTextProperty, value); }
        }

        public double MeanValue
        {
            get { return (double)GetValue(MeanValueProperty); }
            set { SetValue(MeanValueProperty, value); }
        }

        /// <summary>
        /// Null by default, so readers must handle null before an array has been assigned. The
        /// property system compares by reference, so changing items inside the same array raises no
        /// change; assign a new array to update listeners.
        /// </summary>
        public double[] MeanValues
        {
            get { return (double[])GetValue(MeanValuesProperty); }
            set { SetValue(MeanValuesProperty, value); }
        }

        public double MonteCarloError
        {
            get { return (double)GetValue(MonteCarloErrorProperty); }
            set { SetValue(MonteCarloErrorProperty, value); }
        }

        public double MonteCarloMax
        {
            get { return (double)GetValue(MonteCarloMaxProperty); }
            set { SetValue(MonteCarloMaxProperty, value); }
        }

        public double MonteCarloPi
        {
            get { return (double)GetValue(MonteCarloPiProperty); }
            set { SetValue(MonteCarloPiProperty, value); }
        }

        public String MonteCarloText
        {
            get { return (String)GetValue(MonteCarloTextProperty); }
            set { SetValue(MonteCarloTextProperty, value); }
        }

        public double MonteCarloValue
        {
            get { return (double)GetValue(MonteCarloValueProperty); }
            set { SetValue(MonteCarloValueProperty, value); }
        }

        /// <summary>
        /// Same rules as MeanValues: null until set, and only assigning a different array instance
        /// notifies bindings.
        /// </summary>
        public double[] MonteCarloValues
        {
            get { return (double[])GetValue(MonteCarloValuesProperty); }
            set { SetValue(MonteCarloValuesProperty, value); }
        }

        public double Samples
        {
            // SetValue checks the value's type against the registered double, so callers using
            // SetValue directly must pass a double and not a boxed int; this wrapper converts an
            // int implicitly.
            get { return (double)GetValue(SamplesProperty); }
            set { SetValue(SamplesProperty, value); }
        }

        private object FindElement(string name)
        {
            try
            {
                if (Template != null)
                {
                    return FindName(name);
                }
            }
            catch { };
            return null;
        }

        /// <summary>
        /// Each registration names the property exactly as its CLR wrapper and gives the value
        /// type, owner and default. The null second argument means no change callback, so setting a
        /// value only updates bindings.
        /// </summary>
        public static readonly DependencyProperty ChiExceededProperty =
        DependencyProperty.Register
        (
            "ChiExceeded",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        /// <summary>
        /// The default literal must be a double (0.0d); an int 0 here would fail the registration's
        /// type check when the class is initialized.
        /// </summary>
        public static readonly DependencyProperty ChiSquareProperty =
        DependencyProperty.Register
        (
            "ChiSquare",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty CoefficientProperty =
        DependencyProperty.Register
        (
            "Coefficient",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty CompressionProperty =
        DependencyProperty.Register
        (
            "Compression",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty EntropyBytesProperty =
        DependencyProperty.Register
        (
            "EntropyBytes",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        /// <summary>
        /// This default text is what the panel holds before a score is stored, and it is shared by
        /// every instance.
        /// </summary>
        public static readonly DependencyProperty EntropyScoreProperty =
        DependencyProperty.Register
        (
            "EntropyScore",
            typeof(string),
            typeof(EntPanel),
            new PropertyMetadata("Calculating Entropy Report..", null)
        );

        public static readonly DependencyProperty MeanMaxProperty =
        DependencyProperty.Register
        (
            "MeanMax",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        /// <summary>
        /// The one-argument metadata form also leaves the change callback unset.
        /// </summary>
        public static readonly DependencyProperty MeanTextProperty =
        DependencyProperty.Register
        (
            "MeanText",
            typeof(String),
            typeof(EntPanel),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty MeanValueProperty =
        DependencyProperty.Register
        (
            "MeanValue",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        /// <summary>
        /// Registered with a null default rather than an array, because a reference-type default
        /// would be one instance shared by every panel.
        /// </summary>
        public static readonly DependencyProperty MeanValuesProperty =
        DependencyProperty.Register
        (
            "MeanValues",
            typeof(double[]),
            typeof(EntPanel),
            new PropertyMetadata(null)
        );

        public static readonly DependencyProperty MonteCarloErrorProperty =
        DependencyProperty.Register
        (
            "MonteCarloError",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty MonteCarloMaxProperty =
        DependencyProperty.Register
        (
            "MonteCarloMax",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty MonteCarloPiProperty =
        DependencyProperty.Register
        (
            "MonteCarloPi",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty MonteCarloTextProperty =
        DependencyProperty.Register
        (
            "MonteCarloText",
            typeof(String),
            typeof(EntPanel),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty MonteCarloValueProperty =
        DependencyProperty.Register
        (
            "MonteCarloValue",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );

        public static readonly DependencyProperty MonteCarloValuesProperty =
        DependencyProperty.Register
        (
            "MonteCarloValues",
            typeof(double[]),
            typeof(EntPanel),
            new PropertyMetadata(null)
        );

        /// <summary>
        /// Static field initializers run in textual order, but no registration depends on another,
        /// so their order carries no meaning.
        /// </summary>
        public static readonly DependencyProperty SamplesProperty =
        DependencyProperty.Register
        (
            "Samples",
            typeof(double),
            typeof(EntPanel),
            new PropertyMetadata(0.0d, null)
        );
    }
}
