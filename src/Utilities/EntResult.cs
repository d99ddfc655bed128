namespace MimeTec.Applications.VPad.Utilities
{
    /// <summary>
    /// The figures of one ENT run over a byte sequence, as made by <see cref="Ent.Calculate"/>.
    /// Holds no WPF type, so it loads where WPF is missing.
    /// </summary>
    public sealed class EntResult
    {
        /// <summary>
        /// Shannon entropy of the byte values in bits per byte, 0 (one value only) to 8 (all 256
        /// values equally often).
        /// </summary>
        public double Entropy { get; internal set; }

        /// <summary>
        /// Pearson's chi-square statistic of the 256 byte counts against equal counts of n / 256.
        /// </summary>
        public double ChiSquare { get; internal set; }

        /// <summary>
        /// The fraction of the time, 0 to 1, that truly random data of the same length would give a
        /// chi-square above <see cref="ChiSquare"/> (the upper tail of the chi-square distribution
        /// with 255 degrees of freedom). Values very near 0 or 1 say the data is not random.
        /// </summary>
        public double ChiProbability { get; internal set; }

        /// <summary>
        /// Arithmetic mean of the byte values; 127.5 for random data.
        /// </summary>
        public double Mean { get; internal set; }

        /// <summary>
        /// Pi estimated from the share of 6-byte points (24-bit x, 24-bit y) that fall inside the
        /// quarter circle; 0 when the data holds no whole point.
        /// </summary>
        public double MonteCarloPiCalc { get; internal set; }

        /// <summary>
        /// Distance of <see cref="MonteCarloPiCalc"/> from pi, in percent of pi.
        /// </summary>
        public double MonteCarloErrorPct { get; internal set; }

        /// <summary>
        /// Correlation coefficient of each byte with the next (the last byte paired with the
        /// first), -1 to 1; near 0 for random data. Constant data, where it is undefined, gives 1.
        /// </summary>
        public double SerialCorrelation { get; internal set; }

        /// <summary>
        /// The size reduction, in percent, that an optimal coder could reach on the byte values:
        /// (8 - <see cref="Entropy"/>) / 8 * 100.
        /// </summary>
        public double OptimumCompressionReductionPct { get; internal set; }

        /// <summary>
        /// The number of bytes examined.
        /// </summary>
        public long NumberOfSamples { get; internal set; }

        /// <summary>
        /// The running arithmetic mean after each block of <see cref="Ent.BlockSize"/> bytes (and
        /// after a last partial block), for the mean chart.
        /// </summary>
        public double[] MeanSamples { get; internal set; } = new double[0];

        /// <summary>
        /// The running Monte Carlo pi after each block of <see cref="Ent.BlockSize"/> bytes (and
        /// after a last partial block), for the Monte Carlo chart.
        /// </summary>
        public double[] PiSamples { get; internal set; } = new double[0];
    }
}
