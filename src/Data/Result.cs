#region using

using System.ComponentModel;

#endregion

namespace MimeTec.Applications.VPad.Data
{
    /// <summary>
    /// Bindable ENT figures of the last entropy report, set by CryptoManager.CalculateEntropy and
    /// shown by the EntPanel control. Every setter raises PropertyChanged. Holds no WPF type.
    /// </summary>
    public class Result : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region Variables

        private double _chiExceeded;
        private double _chiSquare;
        private double _coefficient;
        private double _compression;
        private double _entropyBytes;
        private string _entropyScore = string.Empty;
        private double _meanMax;
        private string _meanScore = string.Empty;
        private double _meanValue;
        private double[] _meanValues;
        private double _monteCarloError;
        private double _monteCarloMax;
        private double _monteCarloPi;
        private string _monteCarloScore = string.Empty;
        private double _monteCarloValue;
        private double[] _monteCarloValues;
        private double _samples;

        #endregion

        #region Properties

        /// <summary>The fraction of the time (0 to 1) random data would exceed the chi-square.</summary>
        public double ChiExceeded
        {
            get { return _chiExceeded; }
            set { _chiExceeded = value; OnPropertyChanged("ChiExceeded"); }
        }
        /// <summary>The chi-square statistic over the 256 byte values.</summary>
        public double ChiSquare
        {
            get { return _chiSquare; }
            set { _chiSquare = value; OnPropertyChanged("ChiSquare"); }
        }
        /// <summary>The serial correlation coefficient.</summary>
        public double Coefficient
        {
            get { return _coefficient; }
            set { _coefficient = value; OnPropertyChanged("Coefficient"); }
        }
        /// <summary>The optimum compression reduction in percent.</summary>
        public double Compression
        {
            get { return _compression; }
            set { _compression = value; OnPropertyChanged("Compression"); }
        }
        /// <summary>The entropy in bits per byte.</summary>
        public double EntropyBytes
        {
            get { return _entropyBytes; }
            set { _entropyBytes = value; OnPropertyChanged("EntropyBytes"); }
        }
        /// <summary>The entropy score as display text, for example "99.99812%".</summary>
        public string EntropyScore
        {
            get { return _entropyScore; }
            set { _entropyScore = value; OnPropertyChanged("EntropyScore"); }
        }
        /// <summary>The mean of random data (127.5), the scale of the mean display.</summary>
        public double MeanMax
        {
            get { return _meanMax; }
            set { _meanMax = value; OnPropertyChanged("MeanMax"); }
        }
        /// <summary>The mean score as display text.</summary>
        public string MeanScore
        {
            get { return _meanScore; }
            set { _meanScore = value; OnPropertyChanged("MeanScore"); }
        }
        /// <summary>The arithmetic mean of the bytes.</summary>
        public double MeanValue
        {
            get { return _meanValue; }
            set { _meanValue = value; OnPropertyChanged("MeanValue"); }
        }
        /// <summary>The running mean per block, for the mean chart.</summary>
        public double[] MeanValues
        {
            get { return _meanValues; }
            set { _meanValues = value; OnPropertyChanged("MeanValues"); }
        }
        /// <summary>The Monte Carlo pi error in percent.</summary>
        public double MonteCarloError
        {
            get { return _monteCarloError; }
            set { _monteCarloError = value; OnPropertyChanged("MonteCarloError"); }
        }
        /// <summary>The scale of the Monte Carlo display (pi).</summary>
        public double MonteCarloMax
        {
            get { return _monteCarloMax; }
            set { _monteCarloMax = value; OnPropertyChanged("MonteCarloMax"); }
        }
        /// <summary>The Monte Carlo estimate of pi.</summary>
        public double MonteCarloPi
        {
            get { return _monteCarloPi; }
            set { _monteCarloPi = value; OnPropertyChanged("MonteCarloPi"); }
        }
        /// <summary>The Monte Carlo score as display text.</summary>
        public string MonteCarloScore
        {
            get { return _monteCarloScore; }
            set { _monteCarloScore = value; OnPropertyChanged("MonteCarloScore"); }
        }
        /// <summary>The Monte Carlo value shown against MonteCarloMax.</summary>
        public double MonteCarloValue
        {
            get { return _monteCarloValue; }
            set { _monteCarloValue = value; OnPropertyChanged("MonteCarloValue"); }
        }
        /// <summary>The running Monte Carlo pi per block, for the Monte Carlo chart.</summary>
        public double[] MonteCarloValues
        {
            get { return _monteCarloValues; }
            set { _monteCarloValues = value; OnPropertyChanged("MonteCarloValues"); }
        }
        /// <summary>The number of bytes examined.</summary>
        public double Samples
        {
            get { return _samples; }
            set { _samples = value; OnPropertyChanged("Samples"); }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Restores the initial values (0, empty text, no chart series) and raises one
        /// notification per property.
        /// </summary>
        public void Reset()
        {
            ChiExceeded = 0;
            ChiSquare = 0;
            Coefficient = 0;
            Compression = 0;
            EntropyBytes = 0;
            EntropyScore = string.Empty;
            MeanMax = 0;
            MeanScore = string.Empty;
            MeanValue = 0;
            MeanValues = null;
            MonteCarloError = 0;
            MonteCarloMax = 0;
            MonteCarloPi = 0;
            MonteCarloScore = string.Empty;
            MonteCarloValue = 0;
            MonteCarloValues = null;
            Samples = 0;
        }

        #endregion
    }
}
