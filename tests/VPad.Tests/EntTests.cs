/*
 * Checks the Ent statistics against inputs whose answers are known: a megabyte from the system
 * RNG, a constant run, a repeating count from 0 to 255, and ordinary text. The calculation tests
 * pass byte arrays to Calculate. The summary test writes temp files, reads them through
 * CalculateSummary and deletes them in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Utilities;
using Xunit;

namespace MimeTec.Applications.VPad.Tests
{
    public class EntTests
    {
        private static byte[] RandomBytes(int length)
        {
            byte[] data = new byte[length];
            // The bytes are fresh on every run, so the checks below use ranges rather than exact
            // values.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(data);
            }

            return data;
        }

        private static string TempFile(byte[] data)
        {
            // A new GUID on each call gives each file its own name in the shared temp folder.
            string path = Path.Combine(Path.GetTempPath(), "ent-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void RandomBytesScoreAsRandom()
        {
            byte[] data = RandomBytes(1024 * 1024);
            List<long> progress = new List<long>();
            EntResult r;
            using (Ent ent = new Ent())
            {
                // progress.Add fits the handler's signature, so every reported value is collected
                // in the order it arrives.
                ent.ProgressCounter += progress.Add;
                r = ent.Calculate(data);
            }

            // These are the bounds for random data: entropy near 8 bits per byte, mean near 127.5,
            // a pi estimate near 3.14 and correlation near zero.
            Assert.InRange(r.Entropy, 7.999, 8.0);
            Assert.InRange(r.OptimumCompressionReductionPct, 0.0, 0.02);
            Assert.InRange(r.Mean, 127.0, 128.0);
            Assert.InRange(r.MonteCarloPiCalc, 3.12, 3.16);
            Assert.InRange(r.MonteCarloErrorPct, 0.0, 0.6);
            Assert.InRange(r.SerialCorrelation, -0.01, 0.01);
            Assert.InRange(r.ChiSquare, 150.0, 380.0);
            Assert.InRange(r.ChiProbability, 0.00001, 0.99999);
            Assert.Equal(1024 * 1024, r.NumberOfSamples);

            // One chart point per 4096-byte block, the last equal to the overall figure.
            Assert.Equal(256, r.MeanSamples.Length);
            // 1024 × 1024 / 4096 gives the 256 points.
            Assert.Equal(256, r.PiSamples.Length);
            Assert.Equal(r.Mean, r.MeanSamples.Last(), 9);
            Assert.Equal(r.MonteCarloPiCalc, r.PiSamples.Last(), 9);

            // Percent progress, rising, ending at 100.
            Assert.Equal(100, progress.Last());
            // Comparing with the sorted, de-duplicated list fails on any repeat or drop, so the
            // values must strictly rise.
            Assert.True(progress.SequenceEqual(progress.OrderBy(p => p).Distinct()));
        }

        [Fact]
        public void ConstantAndCountingBytesAreNotRandom()
        {
            using (Ent ent = new Ent())
            {
                // With a single value there is no entropy, the data is fully compressible, the
                // mean is that value, and each byte predicts the next, which gives a correlation
                // of 1.
                EntResult constant = ent.Calculate(Enumerable.Repeat((byte)65, 100000).ToArray());
                Assert.Equal(0.0, constant.Entropy, 9);
                Assert.Equal(100.0, constant.OptimumCompressionReductionPct, 9);
                Assert.Equal(65.0, constant.Mean, 9);
                Assert.Equal(0.0, constant.ChiProbability, 9);
                Assert.Equal(1.0, constant.SerialCorrelation, 9);

                // 0..255 over and over: perfect entropy and spread, but patterned.
                EntResult counting = ent.Calculate(Enumerable.Range(0, 256 * 400).Select(i => (byte)i).ToArray());
                // The 102400 bytes hold each value exactly 400 times, so every count matches its
                // expected 400. That gives chi-square 0, probability 1 and a mean of (0 + 255) / 2
                // = 127.5. Each byte is one more than the byte before it, which pushes the
                // correlation close to 1.
                Assert.Equal(8.0, counting.Entropy, 9);
                Assert.Equal(0.0, counting.ChiSquare, 9);
                Assert.Equal(1.0, counting.ChiProbability, 9);
                Assert.Equal(127.5, counting.Mean, 9);
                Assert.True(counting.SerialCorrelation > 0.9);
            }
        }

        /// <summary>
        /// The two-degree case has a closed form and is checked to 12 places. The 255-degree cases
        /// (256 byte values less one) are checked to 3 places.
        /// </summary>
        [Fact]
        public void ChiSquareUpperTailMatchesKnownValues()
        {
            // Chi-square with 2 degrees of freedom has P(X > x) = exp(-x / 2).
            Assert.Equal(Math.Exp(-1.5), Ent.ChiSquareUpperTail(3.0, 2), 12);
            // 255 degrees of freedom: upper 5% and 1% points are about 293.25 and 310.46.
            Assert.Equal(0.05, Ent.ChiSquareUpperTail(293.25, 255), 3);
            Assert.Equal(0.01, Ent.ChiSquareUpperTail(310.46, 255), 3);
        }

        [Fact]
        public void SummaryTellsRandomFilesFromOthers()
        {
            // Insert with a count of 2000 repeats the sentence 2000 times.
            string text = new StringBuilder().Insert(0, "The quick brown fox jumps over the lazy dog, 0123456789. ", 2000).ToString();
            string random = TempFile(RandomBytes(1024 * 1024));
            string plain = TempFile(Encoding.UTF8.GetBytes(text));
            string counting = TempFile(Enumerable.Range(0, 256 * 400).Select(i => (byte)i).ToArray());
            try
            {
                using (Ent ent = new Ent())
                {
                    // Random bytes score above 99.8, text falls between 1 and 80 and the counting
                    // pattern between 90 and 99. A missing file returns 0 instead of throwing.
                    Assert.True(ent.CalculateSummary(random) > 99.8);
                    Assert.InRange(ent.CalculateSummary(plain), 1.0, 80.0);
                    Assert.InRange(ent.CalculateSummary(counting), 90.0, 99.0);
                    Assert.Equal(0.0, ent.CalculateSummary(random + ".missing"));
                }
            }
            finally
            {
                File.Delete(random);
                File.Delete(plain);
                File.Delete(counting);
            }
        }
    }
}
