/*
 * Checks processing helpers on inputs with hand-worked answers: axis snapping for numbers and
 * times, FFT bins of a cosine and of a zero-padded block, a unit division, and when windowed
 * filters start giving values.
 */
using System;
using CalriRa.TellaTro;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using Xunit;

namespace CalriRa.Tests
{
    public class ProcessingTests
    {
        /// <summary>
        /// The values LineGraph.RoundingValues passes for both axes.
        /// </summary>
        private static readonly double[] LineGraphRoundingValues = { 0.2, 0.5, 1, 2, 5 };

        [Fact]
        public void AxesSnapOutwardToWholeSteps()
        {
            // 0.03 to 9.7 snaps outward to 0 and 10 with a step of 1.
            var numbers = new NiceNumbers(0.03, 9.7, 10, LineGraphRoundingValues);
            Assert.Equal(0, numbers.Min);
            Assert.Equal(10, numbers.Max);
            Assert.Equal(1, numbers.DivSpan);
            Assert.Equal(new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, numbers.GetAllDivisions());

            var now = DateTimeOffset.Now;
            // Pinned to 10:07 today so the expected 10:05 and 10:55 ends hold whenever the test
            // runs; that is 50 minutes in 10 divisions.
            var start = new DateTimeOffset(now.Year, now.Month, now.Day, 10, 7, 0, now.Offset);
            var times = new NiceTimes(start, start + Time.FromMinutes(45), 10);
            Assert.Equal(start + Time.FromMinutes(-2), times.MinAsDateTimeOffset);
            Assert.Equal(start + Time.FromMinutes(48), times.MaxAsDateTimeOffset);
            Assert.Equal(10, times.Divisions);
        }

        [Fact]
        public void FinerAxisDivisionsSplitTheStepEvenly()
        {
            // Min and max are passed in reverse, yet the raw values come back in order.
            var numbers = new NiceNumbers(9.7, 0.03, 10, LineGraphRoundingValues);
            Assert.Equal(0.03, numbers.RawMinDouble);
            Assert.Equal(9.7, numbers.RawMaxDouble);

            // 0.2 is a fifth of the coarse step of 1, and 9.8 is the first multiple of 0.2 at or
            // above 9.7.
            var finer = numbers.GetMorePreciseDivisions(true, 5, 10);
            Assert.Equal(0.2, finer.DivSpan, 12);
            Assert.Equal(0, finer.Min);
            Assert.Equal(9.8, finer.Max, 12);
        }

        [Fact]
        public void FftFindsACosineAndPadsToTheBinsAskedFor()
        {
            var signal = new VectorComplex(16);
            for (var n = 0; n < 16; n++)
            {
                // Three cycles in 16 samples fill only bin 3 and its mirror 13, each with
                // magnitude 16 / 2 = 8, so the forward transform is unscaled.
                signal[n] = Math.Cos(2 * Math.PI * 3 * n / 16);
            }
            var spectrum = signal.FFT();
            for (var k = 0; k < 16; k++)
            {
                Assert.Equal(k == 3 || k == 13 ? 8 : 0, spectrum[k].Mag, 9);
            }

            var back = spectrum.IFFT();
            for (var n = 0; n < 16; n++)
            {
                Assert.Equal(signal[n].R, back[n].R, 9);
                Assert.Equal(0, back[n].I, 9);
            }

            // Four ones padded to eight bins: bins 2 and 4 cancel, bin 1 does not.
            var padded = new VectorComplex(new double[] { 1, 1, 1, 1 }).FFT(8);
            Assert.Equal(8, padded.Count);
            Assert.Equal(4, padded[0].Mag, 9);
            Assert.Equal(0, padded[2].Mag, 9);
            Assert.Equal(0, padded[4].Mag, 9);
            // Bin 1 sums e^(-i pi n / 4) for n = 0..3, which is 2 / (2 sin(pi / 8)) = 1 / sin(pi /
            // 8), about 2.61.
            Assert.Equal(1 / Math.Sin(Math.PI / 8), padded[1].Mag, 9);
        }

        [Fact]
        public void WavelengthOverSpeedIsItsFrequency()
        {
            // A 2 m wavelength at 10 m/s gives 10 / 2 = 5 Hz.
            var frequency = Wavelength.FromDistance(Distance.FromMeters(2)) / Speed.FromMetersPerSecond(10);
            Assert.Equal(5, frequency.Hz, 12);
        }

        [Fact]
        public void FiltersReportFullOnlyOnceTheirWindowIsFilled()
        {
            // Five taps need four inputs first; a steady 3 passing through as 3 means unity gain.
            var fir = FIR.NewBlackman(5);
            for (var i = 0; i < 4; i++)
            {
                Assert.True(double.IsNaN(fir.Filter(3)));
            }
            Assert.Equal(3, fir.Filter(3), 12);

            // The mean of 3, 6 and 9 is 6, and the filter counts as full only with the third
            // value.
            var average = new AverageFilter(3);
            average.Filter(3);
            average.Filter(6);
            Assert.False(average.IsFull);
            Assert.Equal(6, average.Filter(9));
            Assert.True(average.IsFull);

            // Shrunk below its write position, the window wraps and keeps its newest slots.
            var shrunk = new AverageFilter(4);
            shrunk.Filter(1);
            shrunk.Filter(2);
            shrunk.Filter(3);
            shrunk.Resize(2);
            Assert.Equal(3, shrunk.Filter(4));
        }
    }
}
