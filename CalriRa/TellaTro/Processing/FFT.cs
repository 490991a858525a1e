/*
 * Computes forward and inverse discrete Fourier transforms of a VectorComplex with an iterative
 * radix-2 scheme, plus helpers that list bin frequencies and sample times. Both transforms
 * alternate between a scratch vector and the output vector, one pass per doubling of the butterfly
 * span. Twiddle factors come from a one-entry static cache per direction. The input length must be
 * a power of two, and only the inverse divides its results by N.
 */
using CalriRa.TellaTro.Units;
using System;

namespace CalriRa.TellaTro.Processing
{
    public class FFT
    {
        #region statics

        /// <summary>
        /// The last twiddle table built for each direction, shared by all calls and threads.
        /// </summary>
        static private VectorComplex _lastFTwid;
        static private VectorComplex _lastITwid;
        public static Frequency[] GetFrequencies(Frequency sampleFreq, int numBins)
        {
            Frequency[] frequencies = new Frequency[numBins];
            for (int i = 0; i < frequencies.Length; i++)
            {
                // Bin i lies at i·fs/numBins: with fs of 1000 Hz and 4 bins that gives 0, 250, 500
                // and 750 Hz.
                frequencies[i] = i * (sampleFreq / numBins);
            }
            return frequencies;
        }

        public static Time[] GetTimes(Frequency sampleFreq, int numBins)
        {
            Time[] times = new Time[numBins];
            // Samples are spaced one period apart: 1000 Hz gives 0, 1, 2, … ms.
            Time period = 1.0 / sampleFreq;
            for (int i = 0; i < times.Length; i++)
            {
                times[i] = i * period;
            }
            return times;
        }

        #endregion
        #region methods

        public static VectorComplex IFFTComplex(VectorComplex freq)
        {
            int n2, i, j;
            bool eo;
            int N = freq.Count;
            VectorComplex output = new VectorComplex(N);
            VectorComplex scratch = new VectorComplex(N);
            VectorComplex W = GetInverseTwiddles(N);
            // The mask has every even-numbered bit set, so for a power-of-two N it is non-zero
            // exactly when log2 N is even. That choice of first buffer makes the last pass land in
            // output: N = 8 has three passes (output, scratch, output), and N = 16 has four
            // (scratch, output, scratch, output).
            if ((N & 0x55555555) != 0)
            {
                eo = true;
            }
            else
            {
                eo = false;
            }
            // The caller's vector is read only in the first pass; later passes read the buffer
            // written by the previous one.
            VectorComplex input = freq;
            int inputIndex = 0;

            for (i = 1; i < N; i *= 2)
            {
                int outputIndex = 0;
                VectorComplex outputEven, outputOdd;
                int outputOddIndex;
                if (eo)
                {
                    outputEven = scratch;
                    outputOdd = scratch;
                    outputOddIndex = N / 2;
                }
                else
                {
                    outputEven = output;
                    outputOdd = output;
                    outputOddIndex = N / 2;
                }

                // Each pass pairs elements n2 apart within blocks of 2·n2, using twiddle W[j·n2]
                // for block j. Sums go to the front half of the output and differences to the back
                // half, and no separate reordering pass follows. For N = 8 the first pass has n2 =
                // 4 and pairs 0–4 … 3–7, while the last has n2 = 1 and four blocks.
                n2 = N / (2 * i);
                for (j = 0; j != i; ++j)
                {
                    double wi = W[j * n2].I, wr = W[j * n2].R;
                    for (int k = 0; k != n2; ++k)
                    {
                        var z = input[inputIndex + n2];
                        double cr = z.R * wr - z.I * wi;
                        double ci = z.R * wi + z.I * wr;
                        outputEven[outputIndex] = new Complex((input[inputIndex].R + cr), (input[inputIndex].I + ci));
                        outputOdd[outputOddIndex] = new Complex((input[inputIndex].R - cr), (input[inputIndex].I - ci));
                        outputIndex++;
                        outputOddIndex++;
                        inputIndex++;
                    }
                    inputIndex += n2;
                }
                input = outputEven; // Input for next loop is this loops output
                inputIndex = 0;
                eo = !eo; // Alternate the output buffer
            }

            // Scale
            double divN = 1.0 / N;
            // FFTComplex returns unscaled sums; only this inverse multiplies by 1/N.
            for (i = 0; i < N; ++i)
            {
                output[i] *= divN;
            }

            return output;
        }

        public static VectorComplex FFTComplex(VectorComplex time)
        {
            int n2, i, j, k;
            bool eo;
            int N = time.Count;
            VectorComplex output = new VectorComplex(N);
            VectorComplex scratch = new VectorComplex(N);
            VectorComplex W = GetForwardTwiddles(N);
            // Same first-buffer choice as in IFFTComplex.
            if ((N & 0x55555555) != 0)
            {
                eo = true;
            }
            else
            {
                eo = false;
            }
            VectorComplex input = time;
            int inputIndex = 0;


            for (i = 1; i < N; i *= 2)
            {
                VectorComplex outputEven, outputOdd;
                int outputOddIndex, outputIndex;
                if (eo)
                {
                    outputEven = scratch;
                    outputOdd = scratch;
                    outputOddIndex = N / 2;
                    outputIndex = 0;
                }
                else
                {
                    outputEven = output;
                    outputOdd = output;
                    outputOddIndex = N / 2;
                    outputIndex = 0;
                }

                n2 = N / (2 * i);
                for (j = 0; j != i; ++j)
                {
                    // j·n2 stays below N/2, so only the first half of the twiddle table is read.
                    double wi = W[j * n2].I, wr = W[j * n2].R;
                    for (k = 0; k != n2; ++k)
                    {
                        var z = input[inputIndex + n2];
                        double cr = z.R * wr - z.I * wi;
                        double ci = z.R * wi + z.I * wr;
                        outputEven[outputIndex] = new Complex((input[inputIndex].R + cr), (input[inputIndex].I + ci));
                        outputOdd[outputOddIndex] = new Complex((input[inputIndex].R - cr), (input[inputIndex].I - ci));
                        outputIndex++;
                        outputOddIndex++;
                        inputIndex++;
                    }
                    inputIndex += n2;
                }
                input = outputEven; // Input for next loop is this loops output
                inputIndex = 0;
                eo = !eo; // Alternate the output buffer
            }

            return output;
        }

        /// <summary>
        /// Only the most recent table is cached, so alternating sizes rebuild it each call. The
        /// static cache is shared by all threads with no lock, so it is read once into a local.
        /// </summary>
        private static VectorComplex GetInverseTwiddles(int N)
        {
            var last = _lastITwid;
            if (last != null && last.Count == N)
            {
                return last;
            }
            VectorComplex twiddle = new VectorComplex(N);
            for (int i = 0; i != N; ++i)
            {
                // Positive angle 2πi/N; N = 4 gives 1, i, −1, −i.
                double theta = 2 * Math.PI * i / N;
                twiddle[i] = new Complex(Math.Cos(theta), Math.Sin(theta));
            }
            _lastITwid = twiddle;
            return twiddle;
        }

        private static VectorComplex GetForwardTwiddles(int N)
        {
            var last = _lastFTwid;
            if (last != null && last.Count == N)
            {
                return last;
            }
            VectorComplex twiddle = new VectorComplex(N);
            for (int i = 0; i != N; ++i)
            {
                // Negative angle, the sign opposite to the inverse table: N = 4 gives 1, −i, −1,
                // i.
                double theta = -2 * Math.PI * i / N;
                twiddle[i] = new Complex(Math.Cos(theta), Math.Sin(theta));
            }
            _lastFTwid = twiddle;
            return twiddle;
        }

        #endregion
    }
}
