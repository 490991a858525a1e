/*
 * Keeps a rolling history of per-input lifetime measurements and turns it into rows, plot series
 * and temperature-corrected ratios. Add files each LifetimeData under its InputNum, appends it,
 * and trims the oldest entries once a list exceeds the history limit. The indexer and the
 * enumerator rebuild LifetimeCollection rows by taking the i-th entry of every input, so row 0 is
 * the oldest kept sample. The Get...History methods turn every input's list into (file time,
 * value) points keyed by input number. _lock serialises Add, Update, trimming, row building and
 * Clear.
 */
using CalriRa.TellaTro;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalriRa.Data
{
    public class HistoricalData : IEnumerable<LifetimeCollection>
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by input number; each list is ordered oldest first, because Add appends and
        /// trimming always removes index 0.
        /// </summary>
        private SortedList<int, List<LifetimeData>> _history;
        private int _maxHistory;
        private ProcessSettings _processSettings;
        /// <summary>
        /// Like _processSettings, this holds the settings of whichever entry was added last, from
        /// any input.
        /// </summary>
        private MCUSettings _mcuSettings;
        /// <summary>
        /// Longest per-input list length reached since the last Clear; it is raised only in Add,
        /// zeroed only in Clear, and sets how many rows the enumerator yields.
        /// </summary>
        private int _count;
        /// <summary>
        /// Tap count for the Blackman temperature filters; it stays 0 until TempFilterAmount is
        /// set.
        /// </summary>
        private int _tempFilterAmount;

        public HistoricalData(int maxHistory)
        {
            // The limit is not checked; with 0, Add removes each entry straight after appending
            // it, leaving the input's key with an empty list.
            _maxHistory = maxHistory;
            _history = new SortedList<int, List<LifetimeData>>();
        }

        /// <summary>
        /// Calls Update with the new process settings on every stored entry of every input, under
        /// the lock.
        /// </summary>
        public void Update(ProcessSettings processSettings)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        pair.Value[i].Update(processSettings);
                    }
                }
            }
        }

        public void Add(LifetimeCollection data)
        {
            foreach (LifetimeData lifetimeData in data.GetData())
            {
                Add(lifetimeData);
            }
        }

        public void Add(LifetimeData data)
        {
            lock (_lock)
            {
                // The first entry for an input creates its list; SortedList keeps keys ascending,
                // so every output of this class lists inputs in input-number order.
                if (_history.TryGetValue(data.InputNum, out List<LifetimeData> inputHistory) == false)
                {
                    inputHistory = new List<LifetimeData>();
                    _history.Add(data.InputNum, inputHistory);
                }
                _processSettings = data.ProcessSettings;
                _mcuSettings = data.MCUSettings;
                inputHistory.Add(data);
                // Drops the oldest entries; e.g. with a limit of 3 and 3 stored, the fourth Add
                // makes 4 and index 0 is removed.
                while (inputHistory.Count > _maxHistory)
                {
                    inputHistory.RemoveAt(0);
                }
                // Compared after trimming, so _count never exceeds the limit in force at the time
                // of the Add.
                if(inputHistory.Count > _count)
                {
                    _count = inputHistory.Count;
                }
            }
        }

        public ushort MaxHistory
        {
            get => (ushort)_maxHistory;
            set
            {
                // Lowering the limit trims every input's oldest entries at once; raising it
                // removes nothing.
                _maxHistory = value;
                lock (_lock)
                {
                    foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
                    {
                        while (pair.Value.Count > _maxHistory)
                        {
                            pair.Value.RemoveAt(0);
                        }
                    }
                }
            }
        }

        public ushort TempFilterAmount
        {
            get => (ushort)_tempFilterAmount;
            // Stored through MathChecks.Limit with bounds 1 and 64.
            set => _tempFilterAmount = MathChecks.Limit(value, (ushort)1, (ushort)64);
        }

        public int Count => _count;

        /// <summary>
        /// Clear does not reset this or MCUSettings, so they keep the last added entry's settings.
        /// </summary>
        public ProcessSettings ProcessSettings => _processSettings;

        public MCUSettings MCUSettings => _mcuSettings;

        /// <summary>
        /// Builds row index from the index-th entry of each input; inputs with fewer entries are
        /// left out, and an index out of range for all inputs gives an empty collection rather than
        /// an exception.
        /// </summary>
        public LifetimeCollection this[int index]
        {
            get
            {
                LifetimeCollection lifetimeData = new LifetimeCollection();
                lock (_lock)
                {
                    foreach(KeyValuePair<int, List<LifetimeData>> pair in _history)
                    {
                        if (index >= 0 && index < pair.Value.Count)
                        {
                            lifetimeData.Add(pair.Value[index]);
                        }
                    }
                }
                return lifetimeData;
            }
        }

        public IEnumerator<LifetimeCollection> GetEnumerator()
        {
            // Because the lock sits inside an iterator, it is taken on the first MoveNext and held
            // across each yield until enumeration ends or the enumerator is disposed; Add, Update
            // and Clear wait meanwhile.
            lock (_lock)
            {
                for (int i = 0; i < _count; i++)
                {
                    LifetimeCollection sampleData = new LifetimeCollection();
                    foreach(KeyValuePair<int, List<LifetimeData>> pair in _history)
                    {
                        // Inputs shorter than row i are skipped, so late rows can hold fewer
                        // inputs than early ones.
                        if(i < pair.Value.Count)
                        {
                            sampleData.Add(pair.Value[i]);
                        }
                    }
                    yield return sampleData;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Maps a data type to its series builder; the ratio series is returned without temperature
        /// correction, and any other value returns null.
        /// </summary>
        public SortedList<int, List<PointXY>> GetLast(LifetimeDataType dataType)
        {
            switch (dataType)
            {
                case LifetimeDataType.Area1:
                    return GetArea1History();
                case LifetimeDataType.Area2:
                    return GetArea2History();
                case LifetimeDataType.DarkValue:
                    return GetDarkHistory();
                case LifetimeDataType.DecayCurve:
                    return GetLastDecayCurves();
                case LifetimeDataType.MaxValue:
                    return GetMaxHistory();
                case LifetimeDataType.LifetimeRatio:
                    return GetLifetimeRatioHistory(false, 0);
                case LifetimeDataType.SNR:
                    return GetSNRHistory();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives each input's ratio series; with doTempCorr, each ratio is shifted by tempCorrVal
        /// times the filtered temperature's offset from a reference temperature.
        /// </summary>
        public SortedList<int, List<PointXY>> GetLifetimeRatioHistory(bool doTempCorr, double tempCorrVal)
        {
            SortedList<int, List<PointXY>> ratios = new SortedList<int, List<PointXY>>();

            // Reference used when there is no history or the lowest input number is negative.
            double tempZero = -44.5;
            if (_history.Count > 0 && _history.Keys[0] >= 0 )
            {
                // Values[0] is the lowest input number; the reference becomes minus its average
                // temperature, so temp + tempZero is the offset from that average.
                List<LifetimeData> data = _history.Values[0];
                double avgTemp = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    avgTemp += data[i].Temperature.C;
                }
                tempZero = -(avgTemp / data.Count);
            }

            foreach(KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                // A fresh filter per input keeps one input's temperatures out of another's
                // correction.
                FIR tempFilter = FIR.NewBlackman(_tempFilterAmount);
                List<PointXY> inputRatios = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    if (doTempCorr)
                    {
                        double tempCorrRatio = 0;
                        double temp = tempFilter.Filter(data.Temperature.C);
                        // Until the filter has been fed enough samples the correction stays 0 and
                        // the raw ratio is used.
                        if(tempFilter.IsFull)
                        {
                            // E.g. average 25 °C gives tempZero -25; filtered 27 °C with
                            // tempCorrVal 0.01 adds 0.02 to the ratio.
                            tempCorrRatio = tempCorrVal * (temp + tempZero);
                        }
                        // X is the timestamp as a Windows file time, the same X used by every
                        // series here.
                        inputRatios.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.Ratio + tempCorrRatio));
                    }
                    else
                    {
                        inputRatios.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.Ratio));
                    }
                }
                ratios[pair.Key] = inputRatios;
            }
            return ratios;
        }

        /// <summary>
        /// Returns only the newest entry's curve points per input.
        /// </summary>
        public SortedList<int, List<PointXY>> GetLastDecayCurves()
        {
            SortedList<int, List<PointXY>> decayCurves = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                // Inputs with an empty list get no key in the result.
                if(pair.Value.Count > 0)
                {
                    List<PointXY> lastDecayCurve = new List<PointXY>(pair.Value[pair.Value.Count - 1].ToPointArray());
                    decayCurves[pair.Key] = lastDecayCurve;
                }
            }
            return decayCurves;
        }

        /// <summary>
        /// Signal-to-noise per stored entry; the max, dark, noise and area builders below follow
        /// this same pattern with another field.
        /// </summary>
        public SortedList<int, List<PointXY>> GetSNRHistory()
        {
            SortedList<int, List<PointXY>> SNRs = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelSNRs = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelSNRs.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.SignalToNoise));
                }
                SNRs[pair.Key] = channelSNRs;
            }
            return SNRs;
        }

        /// <summary>
        /// Filtered temperature per input, one new filter per input.
        /// </summary>
        public SortedList<int, List<PointXY>> GetTempHistory()
        {
            SortedList<int, List<PointXY>> temperatures = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelTemps = new List<PointXY>(pair.Value.Count);
                FIR tempFilter = FIR.NewBlackman(_tempFilterAmount);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    double temp = tempFilter.Filter(data.Temperature.C);
                    // Points are dropped while the filter is filling and whenever the filtered
                    // value is not strictly between 0 and 150, so these lists can be shorter than
                    // the other series.
                    if (tempFilter.IsFull && temp > 0 && temp < 150)
                    {
                        channelTemps.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), temp));
                    }
                }
                temperatures[pair.Key] = channelTemps;
            }
            return temperatures;
        }

        public SortedList<int, List<PointXY>> GetMaxHistory()
        {
            SortedList<int, List<PointXY>> maxima = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelMax = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelMax.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.MaxValue));
                }
                maxima[pair.Key] = channelMax;
            }
            return maxima;
        }

        public SortedList<int, List<PointXY>> GetDarkHistory()
        {
            SortedList<int, List<PointXY>> darks = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelDarks = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelDarks.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.DarkValue));
                }
                darks[pair.Key] = channelDarks;
            }
            return darks;
        }

        public SortedList<int, List<PointXY>> GetNoiseHistory()
        {
            SortedList<int, List<PointXY>> noises = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelNoises = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelNoises.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.Noise));
                }
                noises[pair.Key] = channelNoises;
            }
            return noises;
        }

        public SortedList<int, List<PointXY>> GetArea1History()
        {
            SortedList<int, List<PointXY>> area1 = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelArea1 = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelArea1.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.Area1));
                }
                area1[pair.Key] = channelArea1;
            }
            return area1;
        }

        public SortedList<int, List<PointXY>> GetArea2History()
        {
            SortedList<int, List<PointXY>> area2 = new SortedList<int, List<PointXY>>();
            foreach (KeyValuePair<int, List<LifetimeData>> pair in _history)
            {
                List<PointXY> channelArea2 = new List<PointXY>(pair.Value.Count);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    LifetimeData data = pair.Value[i];
                    channelArea2.Add(new PointXY(data.Timestamp.DateTime.ToFileTime(), data.Area2));
                }
                area2[pair.Key] = channelArea2;
            }
            return area2;
        }

        /// <summary>
        /// Swaps in a new list instead of emptying the old one; _count returns to 0 so enumeration
        /// yields nothing until the next Add.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _history = new SortedList<int, List<LifetimeData>>();
                _count = 0;
            }
        }
    }
}
