using System;
using System.Collections.Generic;
using CalriRa.Collections;
using CalriRa.TellaTro;

namespace CalriRa.TellaTro.Processing
{
    /// <summary>
    /// FIR filter whose output is the dot product of the coefficients with the last Length inputs.
    /// Output is computed only once the buffer is full.
    /// </summary>
    public class FIR : IFilter
    {
        #region Fields
        readonly double[] _coeffs;
        readonly CircularBuffer<double> _state;
        double _currentValue;
        bool _processingDone = false;
        #endregion

        #region statics
        /// <summary>
        /// Blackman window normalised to unit gain, e.g. a constant input of 5 yields 5 once full.
        /// </summary>
        public static FIR NewBlackman(int size)
        {
            var coeffs = new double[size];
            double sum = 0.0;
            for (int i = 0; i < size; i++)
            {
                // For size 1 the window returns 1, which gives coefficient 1.
                coeffs[i] = Windows.WindowBlackman(i, size);
                sum += coeffs[i];
            }
            sum = 1.0 / sum;
            for (int i = 0; i < size; i++)
            {
                coeffs[i] *= sum;
            }
            return new FIR(coeffs, false);
        }
        #endregion

        /// <summary>
        /// Creates a FIR filter.
        /// </summary>
        /// <param name="coeffs">Filter coefficients.</param>
        /// <param name="copy">Create a copy of the coefficients if true, uses a reference to the array otherwise.</param>
        public FIR(double[] coeffs, bool copy)
        {
            if (copy)
            {
                _coeffs = new double[coeffs.Length];
                coeffs.CopyTo(_coeffs, 0);
            }
            else
            {
                // Shares the caller's array, so later edits to it change this filter.
                _coeffs = coeffs;
            }
            _state = CircularBuffer<double>.NewCircularBufferReleaseBeginningWhenFull(_coeffs.Length);
            // NaN until the buffer first fills.
            _currentValue = double.NaN;
        }

        /// <summary>
        /// Creates a FIR filter with a scaling factor applied to the coefficients.
        /// </summary>
        /// <param name="coeffs">Filter coefficients.</param>
        /// <param name="scale">Scaling factor to apply to coefficients.</param>
        public FIR(double[] coeffs, double scale)
        {
            _coeffs = new double[coeffs.Length];
            coeffs.CopyTo(_coeffs, 0);
            for (int i = 0; i < _coeffs.Length; i++)
            {
                _coeffs[i] *= scale;
            }
            _state = CircularBuffer<double>.NewCircularBufferReleaseBeginningWhenFull(_coeffs.Length);
            _currentValue = double.NaN;
        }

        public void Clear()
        {
            _state.Clear();
            _processingDone = false;
            // After Clear this reads 0.0, not NaN, until the buffer fills again.
            _currentValue = 0.0;
        }

        public void Add(double input)
        {
            _state.AddToEnd(input);
            _processingDone = false;
        }

        /// <summary>
        /// Gets the latest calculated filter value.
        /// </summary>
        /// <returns>Latest calculated filter value.</returns>
        public double CurrentValue
        {
            get
            {
                if (!_processingDone)
                {
                    Process();
                }
                return _currentValue;
            }
        }

        private void Process()
        {
            // Until full, _processingDone stays false and the old value (NaN or 0) is returned.
            if (!_state.Full)
            {
                return;
            }
            double newValue = 0.0;
            for (int i = 0; i < _coeffs.Length; i++)
            {
                // _state[0] is the oldest sample, so coefficient 0 weights the oldest input.
                newValue += (_coeffs[i] * _state[i]);
            }
            _currentValue = newValue;
            _processingDone = true;
        }

        /// <summary>
        /// Adds value to buffer and calculates a filtered value
        /// </summary>
        /// <param name="input">Value to add</param>
        /// <returns>Filtered value</returns>
        public double Filter(double input)
        {
            _state.AddToEnd(input);
            Process();
            return _currentValue;
        }

        public bool IsFull { get { return _state.Full; } }

        public double[] Filter(double[] input)
        {
            double[] output = new double[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                output[i] = Filter(input[i]);
            }
            return output;
        }

        /// <summary>
        /// Pushes the whole block through and returns only the final output.
        /// </summary>
        public double Decimate(double[] input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                Add(input[i]);
            }
            return CurrentValue;
        }
    }
}
