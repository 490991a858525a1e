/*
 * Keeps a fixed-size circular window of samples and reports their plain mean. Add and Filter write
 * at _index and wrap it to zero, which marks the window full. The mean is computed at once by
 * Filter, or by CurrentValue only when a sample has been added since the last computation.
 */
using System;

namespace CalriRa.TellaTro.Processing
{
    public class AverageFilter : IFilter
    {
        public const int MaxFilterSize = 65536;

        /// <summary>
        /// The mean always divides by the whole array length, so before the window fills, the unset
        /// zeros pull it down: a window of size 4 after adding 2 and 4 gives (2+4+0+0)/4 = 1.5.
        /// </summary>
        private double[] _history;
        private bool _isFull = false;
        private int _index;
        private double _currentValue;
        private bool _processingDone = false;

        public AverageFilter(int size)
        {
            _history = new double[MathChecks.Limit(size, 1, MaxFilterSize)];
        }

        public void Resize(int size)
        {
            // Array.Resize keeps the existing samples. A write index past a shrunk array wraps to
            // the start, as after a full window.
            Array.Resize(ref _history, MathChecks.Limit(size, 1, MaxFilterSize));
            if (_index >= _history.Length)
            {
                _index = 0;
                _isFull = true;
            }
            _processingDone = false;
        }

        public void Clear()
        {
            // A new array of the same length zeroes every slot, so earlier samples no longer
            // count.
            _history = new double[_history.Length];
            _index = 0;
            _currentValue = 0.0;
            _processingDone = false;
            _isFull = false;
        }

        public void Add(double value)
        {
            _history[_index++] = value;
            if (_index >= _history.Length)
            {
                _index = 0;
                _isFull = true;
            }
            _processingDone = false;
        }

        /// <summary>
        /// Adds value to history and calculates a filtered value
        /// </summary>
        /// <param name="value">Value to add</param>
        /// <returns>Filtered value</returns>
        public double Filter(double value)
        {
            _history[_index++] = value;
            if (_index >= _history.Length)
            {
                _index = 0;
                _isFull = true;
            }
            Process();
            return _currentValue;
        }

        public bool IsFull { get { return _isFull; } }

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
            double sum = 0;
            for (int i = 0; i < _history.Length; i++)
            {
                sum += _history[i];
            }
            _currentValue = sum / _history.Length;
            _processingDone = true;
        }
    }

}
