#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

#endregion

namespace MimeTec.Applications.VPad.Utilities
{
    /// <summary>
    /// The classic ENT randomness tests over bytes: entropy, chi-square, arithmetic mean, Monte
    /// Carlo pi, serial correlation and optimum compression. Data is read in blocks of
    /// <see cref="BlockSize"/> bytes; after each block the running mean and running pi are kept
    /// for the charts and progress is reported in percent. Holds no WPF type.
    /// </summary>
    internal sealed class Ent : IDisposable
    {
        #region Constants

        /// <summary>
        /// Bytes per processing block (CryptoManager aligns its samples to it).
        /// </summary>
        internal const int BlockSize = 4096;

        /// <summary>
        /// A summary score above this means random (CryptoManager.IsRandomData).
        /// </summary>
        internal const double RandomThreshold = 99.8;

        // Largest 24-bit coordinate; the Monte Carlo quarter circle has this radius.
        private const long MONTE_RADIUS = (1L << 24) - 1;
        // Standard deviation of uniformly random byte values: sqrt((256^2 - 1) / 12).
        private static readonly double BYTE_DEVIATION = Math.Sqrt((256.0 * 256.0 - 1.0) / 12.0);
        // A test outside this many standard deviations of what random data gives fails (random
        // data does so about once in 1.7 million runs).
        private const double TOLERANCE = 5.0;
        // A chi-square probability below this, or above 1 minus it, fails.
        private const double CHI_TOLERANCE = 0.000001;
        // Points the summary loses for each failed test.
        private const double PENALTY = 1.0;

        #endregion

        #region Variables

        private readonly long[] _counts = new long[256];
        private readonly byte[] _point = new byte[6];
        private readonly List<double> _means = new List<double>();
        private readonly List<double> _pis = new List<double>();
        private long _total;
        private long _sum;
        private long _sumSquares;
        private long _sumProducts;
        private int _first;
        private int _previous;
        private int _pointFill;
        private long _points;
        private long _inside;
        private bool _disposed;

        #endregion

        #region Events

        /// <summary>
        /// Raised as blocks complete with the percentage done, 0 to 100; each value once, 100 last.
        /// Raised on the thread that runs the calculation.
        /// </summary>
        public event EntCounterDelegate ProgressCounter;

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the ENT tests over the data.
        /// </summary>
        /// <param name="data">The bytes to test; empty data gives a result of zeros</param>
        /// <returns>The figures of the run</returns>
        public EntResult Calculate(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (MemoryStream stream = new MemoryStream(data, false))
            {
                return Process(stream, data.Length);
            }
        }

        /// <summary>
        /// Scores a file from 0 to 100 on how random its bytes look; above 99.8 counts as random.
        /// The score is the entropy in percent of 8 bits per byte, with the Miller-Madow correction
        /// ((occupied byte values - 1) / (2 n ln 2) bits, capped at 8) so that short random files
        /// are not held back by the downward bias of measured entropy. One point is then taken off
        /// for each test whose result random data of the same length would almost never give:
        /// a chi-square probability below 0.000001 or above 0.999999, and a mean, serial correlation
        /// or Monte Carlo pi more than 5 standard deviations from its random value (127.5, 0, pi).
        /// So random data scores near 100, data that is evenly spread but patterned or compressed
        /// (counters, archives) drops below 99.8, and text scores around 50 to 70. Files under
        /// about 4 KB are too short to pass reliably.
        /// </summary>
        /// <param name="path">The file to score</param>
        /// <returns>The score; 0 for an empty, missing or unreadable file</returns>
        public double CalculateSummary(string path)
        {
            EntResult result;

            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    result = Process(stream, stream.Length);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException || ex is SecurityException)
            {
                return 0;
            }

            if (result.NumberOfSamples == 0)
            {
                return 0;
            }

            int occupied = 0;
            foreach (long count in _counts)
            {
                if (count > 0)
                {
                    occupied++;
                }
            }

            double n = result.NumberOfSamples;
            double entropy = Math.Min(8.0, result.Entropy + (occupied - 1) / (2.0 * n * Math.Log(2.0)));
            double score = entropy / 8.0 * 100.0;

            if (result.ChiProbability < CHI_TOLERANCE || result.ChiProbability > 1.0 - CHI_TOLERANCE)
            {
                score -= PENALTY;
            }

            if (Math.Abs(result.Mean - 127.5) > TOLERANCE * BYTE_DEVIATION / Math.Sqrt(n))
            {
                score -= PENALTY;
            }

            if (Math.Abs(result.SerialCorrelation) > TOLERANCE / Math.Sqrt(n))
            {
                score -= PENALTY;
            }

            // A point falls inside with probability pi / 4, so 4 * inside / points has standard
            // deviation 4 * sqrt(q (1 - q) / points).
            double q = Math.PI / 4.0;
            if (_points > 0 && Math.Abs(result.MonteCarloPiCalc - Math.PI) > TOLERANCE * 4.0 * Math.Sqrt(q * (1.0 - q) / _points))
            {
                score -= PENALTY;
            }

            return Math.Max(0, score);
        }

        /// <summary>
        /// Drops the progress subscribers; the instance cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            ProgressCounter = null;
            _disposed = true;
        }

        #endregion

        #region Private Methods

        private EntResult Process(Stream stream, long length)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Ent");
            }

            Clear();

            byte[] block = new byte[BlockSize];
            long lastPercent = -1;
            int read;

            while ((read = ReadBlock(stream, block)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    Add(block[i]);
                }

                _means.Add((double)_sum / _total);
                _pis.Add(Pi());

                long percent = length > 0 ? Math.Min(100, _total * 100 / length) : 100;
                if (percent > lastPercent)
                {
                    lastPercent = percent;
                    OnProgress(percent);
                }
            }

            if (lastPercent < 100)
            {
                OnProgress(100);
            }

            return Finish();
        }

        private static int ReadBlock(Stream stream, byte[] block)
        {
            // Fill whole blocks so that the chart points stay block aligned.
            int filled = 0;
            int read;
            while (filled < block.Length && (read = stream.Read(block, filled, block.Length - filled)) > 0)
            {
                filled += read;
            }

            return filled;
        }

        private void Clear()
        {
            Array.Clear(_counts, 0, _counts.Length);
            _means.Clear();
            _pis.Clear();
            _total = _sum = _sumSquares = _sumProducts = _points = _inside = 0;
            _first = _previous = _pointFill = 0;
        }

        private void Add(byte value)
        {
            if (_total == 0)
            {
                _first = value;
            }
            else
            {
                _sumProducts += (long)_previous * value;
            }

            _previous = value;
            _counts[value]++;
            _total++;
            _sum += value;
            _sumSquares += (long)value * value;

            // Every 6 bytes make one point: a 24-bit x from the first three, a 24-bit y from the
            // last three (most significant byte first).
            _point[_pointFill++] = value;
            if (_pointFill == 6)
            {
                _pointFill = 0;
                long x = (_point[0] << 16) | (_point[1] << 8) | _point[2];
                long y = (_point[3] << 16) | (_point[4] << 8) | _point[5];
                _points++;
                if (x * x + y * y <= MONTE_RADIUS * MONTE_RADIUS)
                {
                    _inside++;
                }
            }
        }

        private double Pi()
        {
            return _points > 0 ? 4.0 * _inside / _points : 0;
        }

        private EntResult Finish()
        {
            EntResult result = new EntResult();
            if (_total == 0)
            {
                return result;
            }

            double n = _total;
            double expected = n / 256.0;
            double entropy = 0;
            double chi = 0;
            foreach (long count in _counts)
            {
                if (count > 0)
                {
                    double p = count / n;
                    entropy -= p * Math.Log(p, 2.0);
                }

                chi += (count - expected) * (count - expected) / expected;
            }

            // The last byte pairs with the first, so every byte has a successor.
            double products = _sumProducts + (double)_previous * _first;
            double sum = _sum;
            double denominator = n * _sumSquares - sum * sum;
            double pi = Pi();

            result.Entropy = entropy;
            result.ChiSquare = chi;
            result.ChiProbability = ChiSquareUpperTail(chi, 255);
            result.Mean = sum / n;
            result.MonteCarloPiCalc = pi;
            result.MonteCarloErrorPct = Math.Abs(pi - Math.PI) / Math.PI * 100.0;
            // Zero variance (constant data) leaves the coefficient undefined; such data is fully
            // predictable from the byte before, so it is given 1.
            result.SerialCorrelation = denominator > 0 ? (n * products - sum * sum) / denominator : 1.0;
            result.OptimumCompressionReductionPct = (8.0 - entropy) / 8.0 * 100.0;
            result.NumberOfSamples = _total;
            result.MeanSamples = _means.ToArray();
            result.PiSamples = _pis.ToArray();

            return result;
        }

        private void OnProgress(long percent)
        {
            EntCounterDelegate handler = ProgressCounter;
            if (handler != null)
            {
                handler(percent);
            }
        }

        /// <summary>
        /// P(X > chi) for X chi-square distributed with the given degrees of freedom: the
        /// regularized upper incomplete gamma function Q(df / 2, chi / 2).
        /// </summary>
        internal static double ChiSquareUpperTail(double chi, int degrees)
        {
            double a = degrees / 2.0;
            double x = chi / 2.0;
            if (x <= 0)
            {
                return 1.0;
            }

            // x^a e^-x / Gamma(a), in logs to stay in range.
            double front = Math.Exp(a * Math.Log(x) - x - LogGamma(a));
            const double epsilon = 1e-15;

            if (x < a + 1.0)
            {
                // Lower part by its power series: gamma(a, x) = x^a e^-x sum x^k / (a (a+1) .. (a+k)).
                double term = 1.0 / a;
                double total = term;
                for (int k = 1; k < 10000 && term > total * epsilon; k++)
                {
                    term *= x / (a + k);
                    total += term;
                }

                return Math.Max(0.0, Math.Min(1.0, 1.0 - front * total));
            }

            // Upper part by its continued fraction
            // Gamma(a, x) = x^a e^-x / (x + 1 - a - 1 (1 - a) / (x + 3 - a - 2 (2 - a) / (x + 5 - a - ...))),
            // evaluated front to back with the modified Lentz method.
            const double tiny = 1e-300;
            double b = x + 1.0 - a;
            double c = 1.0 / tiny;
            double d = 1.0 / b;
            double fraction = d;
            for (int i = 1; i < 10000; i++)
            {
                double an = -i * (i - a);
                b += 2.0;
                d = an * d + b;
                d = Math.Abs(d) < tiny ? tiny : d;
                c = b + an / c;
                c = Math.Abs(c) < tiny ? tiny : c;
                d = 1.0 / d;
                double delta = d * c;
                fraction *= delta;
                if (Math.Abs(delta - 1.0) < epsilon)
                {
                    break;
                }
            }

            return Math.Max(0.0, Math.Min(1.0, front * fraction));
        }

        /// <summary>
        /// ln Gamma(z) for z &gt; 0: Stirling's series, after raising z to 10 or more with
        /// Gamma(z) = Gamma(z + 1) / z.
        /// </summary>
        private static double LogGamma(double z)
        {
            double shift = 0;
            while (z < 10.0)
            {
                shift -= Math.Log(z);
                z += 1.0;
            }

            double z2 = z * z;
            double series = 1.0 / (12.0 * z) - 1.0 / (360.0 * z * z2) + 1.0 / (1260.0 * z * z2 * z2) - 1.0 / (1680.0 * z * z2 * z2 * z2);
            return shift + (z - 0.5) * Math.Log(z) - z + 0.5 * Math.Log(2.0 * Math.PI) + series;
        }

        #endregion
    }
}
