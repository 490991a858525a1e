/*
 * Holds one sample of lifetime data per input, taken together, and writes it as CSV sections. Add
 * keys each entry by InputNum, keeps the latest timestamp, sums temperatures for an average and
 * takes the mark of the last entry added. The header writers and the row writers must agree on
 * column order: the settings header has one row per input, the data header and SaveDataToFile
 * share seven columns per input, and the raw header matches SaveRawDataToFile's one column per
 * input. Full, ProcessOrMCUSettingsDiff and CopyInterpolated compare or combine collections input
 * by input.
 */
using CalriRa.TellaTro;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CalriRa.Data
{
    public class LifetimeCollection
    {
        /// <summary>
        /// One entry per input number, ascending; adding an existing input replaces its entry.
        /// </summary>
        private readonly SortedList<int, LifetimeData> _lifetimeData;
        /// <summary>
        /// Starts at MinValue so the first Add always sets it.
        /// </summary>
        private DateTimeOffset _timestamp;
        private Temperature _temperature;
        /// <summary>
        /// Counts every Add, including ones that replace an existing input.
        /// </summary>
        private int _tempValueCount;
        private string _mark;

        public LifetimeCollection()
        {
            _timestamp = DateTimeOffset.MinValue;
            _mark = "";
            _lifetimeData = new SortedList<int, LifetimeData>();
        }

        /// <summary>
        /// Builds a new collection from this one's inputs, pairing each entry with the same input
        /// in current through the three-argument LifetimeData constructor.
        /// </summary>
        public LifetimeCollection CopyInterpolated(LifetimeCollection current, DateTimeOffset timestamp)
        {
            LifetimeCollection interpolated = new LifetimeCollection();
            foreach (LifetimeData data in _lifetimeData.Values)
            {
                // The SortedList indexer throws KeyNotFoundException when current lacks an input
                // that this collection has.
                LifetimeData currentData = current._lifetimeData[data.InputNum];
                interpolated.Add(new LifetimeData(data, currentData, timestamp));
            }
            // Set after the Adds so it overrides the latest entry timestamp that Add would have
            // kept.
            interpolated._timestamp = timestamp;
            return interpolated;
        }

        /// <summary>
        /// True when any input here is missing from the other collection or its process or MCU
        /// settings differ; inputs only in the other one are not checked, and an empty collection
        /// returns false.
        /// </summary>
        public bool ProcessOrMCUSettingsDiff(LifetimeCollection lifetimeCollection)
        {
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                // Check that the input has data
                if (!lifetimeCollection._lifetimeData.TryGetValue(pair.Key, out LifetimeData pairData))
                {
                    return true;
                }
                // Check process settings
                if (pairData.ProcessSettings.IsDifferent(pair.Value.ProcessSettings))
                {
                    return true;
                }
                // Check mcu settings
                if (pairData.MCUSettings.IsDifferent(pair.Value.MCUSettings))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by the caller change this collection.
        /// </summary>
        public SortedList<int, LifetimeData> GetSortedData()
        {
            return _lifetimeData;
        }

        /// <summary>
        /// Copies the entries to a new array in input-number order.
        /// </summary>
        public LifetimeData[] GetData()
        {
            return _lifetimeData.Values.ToArray();
        }

        public bool TryGetData(int inputNum, out LifetimeData data) => _lifetimeData.TryGetValue(inputNum, out data);

        public bool Contains(int inputNum) => _lifetimeData.ContainsKey(inputNum);
        
        public void Add(LifetimeData data)
        {
            if (data.Timestamp > _timestamp)
            {
                _timestamp = data.Timestamp;
            }
            // A replaced input's earlier temperature stays in the sum, and each Add counts once
            // toward the average.
            _temperature += data.Temperature;
            _tempValueCount++;
            _lifetimeData[data.InputNum] = data;
            // Each Add overwrites the mark, so the collection carries the mark of its last added
            // entry.
            _mark = data.Mark.Trim();
        }

        /// <summary>
        /// Average of all temperatures passed to Add, not only those of the entries still held.
        /// </summary>
        public Temperature Temperature => _temperature / _tempValueCount;

        public bool Full
        {
            get
            {
                if (_lifetimeData.Count <= 0)
                {
                    return false;
                }
                // Only the lowest input's settings decide which inputs are required.
                ProcessSettings processSettings = _lifetimeData.Values[0].ProcessSettings;
                // Checks inputs 0 to 7; e.g. with 0 and 2 enabled, entries for 0, 1 and 2 give
                // true, but a missing 2 gives false.
                for (int i = 0; i < 8; i++)
                {
                    if (processSettings.EnabledInputs[i] && !_lifetimeData.ContainsKey(i))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool HasData => _lifetimeData.Count > 0;

        /// <summary>
        /// Writes a blank line, a section title row, an 11-column header and one settings row per
        /// input.
        /// </summary>
        public void SaveSettingsHeaderToFile(Stream file)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine();
            // The dashes pad the title row to the same 11 columns as the header below.
            builder.AppendLine("Settings,-,-,-,-,-,-,-,-,-,-");
            // Settings data
            builder.Append("Input Num,");
            builder.Append("MCUAverages,");
            builder.Append("ProcessAverages,");
            builder.Append("Interval,");
            builder.Append("Num of Samples,");
            builder.Append("LED Start,");
            builder.Append("LED Stop,");
            builder.Append("Dark Count,");
            builder.Append("Area 1 Start,");
            builder.Append("Area 2 Start,");
            builder.Append("Area 2 Stop");
            builder.AppendLine();
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                MCUSettings mcuSettings = pair.Value.MCUSettings;
                ProcessSettings processSettings = pair.Value.ProcessSettings;
                // Input numbers are written 1-based, so input 0 appears as 1.
                builder.Append(pair.Value.InputNum + 1); builder.Append(',');
                builder.Append(mcuSettings.Averages); builder.Append(',');
                builder.Append(processSettings.Averages); builder.Append(',');
                builder.Append(processSettings.SampleInterval.TotalSeconds); builder.Append(',');
                builder.Append(mcuSettings.WindowSize); builder.Append(',');
                builder.Append(mcuSettings.LedStart); builder.Append(',');
                builder.Append(mcuSettings.LedStop); builder.Append(',');
                builder.Append(processSettings.GetDarkCount(mcuSettings)); builder.Append(',');
                builder.Append(processSettings.Area1Start); builder.Append(',');
                builder.Append(processSettings.Area2Start); builder.Append(',');
                builder.Append(processSettings.Area2Stop);
                builder.AppendLine();
            }
            builder.AppendLine();
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            file.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the column header that SaveDataToFile rows follow.
        /// </summary>
        public void SaveDataHeaderToFile(Stream file)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Data,-,-,-,-,-,-,-,-,-,-");
            // Leading empty column, matching the leading comma of each data row.
            builder.Append(",");
            builder.Append("Index,");
            builder.Append("TimeStamp,");
            builder.Append("Mark,");
            builder.Append("TempC,");
            int count = 0;
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                String channelName = "Ch" + (pair.Value.InputNum + 1);
                builder.Append(channelName + "_Dark,");
                builder.Append(channelName + "_DarkNoise,");
                builder.Append(channelName + "_Max,");
                builder.Append(channelName + "_SNR,");
                builder.Append(channelName + "_Area 1,");
                builder.Append(channelName + "_Area 2,");
                builder.Append(channelName + "_Ratio");
                // Commas go only between input groups, so the line has no trailing comma; e.g. two
                // inputs give 1 + 4 + 14 = 19 columns.
                if (count < _lifetimeData.Count - 1)
                {
                    builder.Append(',');
                }
                count++;
            }
            builder.AppendLine();
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            file.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the raw-data title row with mark and mean temperature, then the column header for
        /// SaveRawDataToFile.
        /// </summary>
        public void SaveRawDataHeaderToFile(Stream file)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Raw Data,");
            builder.Append("Mark:,"); builder.Append(_mark.Trim()); builder.Append(',');
            builder.Append("TempC:,");
            Temperature temp = new Temperature();
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                temp += pair.Value.Temperature;
            }
            // Here the mean is over the held entries, dividing by the number of inputs rather than
            // by _tempValueCount.
            temp /= _lifetimeData.Count;
            builder.AppendLine(temp.C.ToString());
            builder.Append("Index,");
            int count = 0;
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                String channelName = "Ch" + (pair.Value.InputNum + 1);
                // No separator sits between the name and "Value", so input 0 gives the header
                // Ch1Value.
                builder.Append(channelName + "Value");
                if (count < _lifetimeData.Count - 1)
                {
                    builder.Append(',');
                }
                count++;
            }
            builder.AppendLine();
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            file.Write(data, 0, data.Length);
        }
        
        /// <summary>
        /// Writes one data row, with index supplied by the caller; an empty collection writes
        /// nothing.
        /// </summary>
        public void SaveDataToFile(Stream file, int index)
        {
            if (_lifetimeData.Count <= 0)
            {
                return;
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(",");
            builder.Append(index); builder.Append(',');
            // 24-hour time without a leading zero on the hour, with milliseconds.
            builder.Append(_timestamp.ToString("yyyy-MM-dd H:mm:ss.fff")); builder.Append(',');
            builder.Append(_mark.Trim()); builder.Append(',');
            builder.Append(Temperature.C); builder.Append(',');
            int count = 0;
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                LifetimeData data = pair.Value;
                builder.Append(data.DarkValue); builder.Append(',');
                builder.Append(data.Noise); builder.Append(',');
                builder.Append(data.MaxValue); builder.Append(',');
                builder.Append(data.SignalToNoise); builder.Append(',');
                builder.Append(data.Area1); builder.Append(',');
                builder.Append(data.Area2); builder.Append(',');
                builder.Append(data.Ratio);
                if (count < _lifetimeData.Count - 1)
                {
                    builder.Append(',');
                }
                count++;
            }
            builder.AppendLine();
            byte[] dataByte = Encoding.UTF8.GetBytes(builder.ToString());
            file.Write(dataByte, 0, dataByte.Length);
        }

        /// <summary>
        /// Writes one line per sample index, with the index then one column per input, either as
        /// raw curve values or, with fft, as FFT magnitudes.
        /// </summary>
        public void SaveRawDataToFile(bool fft, Stream file)
        {
            if (_lifetimeData.Count <= 0)
            {
                return;
            }
            StringBuilder builder = new StringBuilder();
            // Longest raw curve across inputs, which sets the row count.
            int maximumCount = 0;
            foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
            {
                if (pair.Value.Count > maximumCount)
                {
                    maximumCount = pair.Value.Count;
                }
            }

            if(fft)
            {
                SortedList<int, VectorComplex> ffts = new SortedList<int, VectorComplex>();
                foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
                {
                    VectorComplex curve = new VectorComplex(pair.Value.Count);
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        // Applies the Blackman window weight for position i of the curve length
                        // before the transform.
                        curve[i] = pair.Value[i] * CalriRa.TellaTro.Processing.Windows.WindowBlackman(i, pair.Value.Count);
                    }

                    // Pads to the next power of two; e.g. 1000 samples gives log2 of about 9.97,
                    // rounded up to 10, so size is 1024.
                    double log2 = Math.Ceiling(Math.Log(curve.Count, 2));
                    int size = (int)Math.Pow(2, log2);
                    VectorComplex fftCurve = curve.FFT(size);
                    ffts[pair.Key] = fftCurve;
                    // Row count grows to the longest FFT, so FFT mode writes as many rows as the
                    // longer of raw curve and FFT.
                    if(fftCurve.Count > maximumCount)
                    {
                        maximumCount = fftCurve.Count;
                    }
                }

                for (int dataLine = 0; dataLine < maximumCount; dataLine++)
                {
                    builder.Append(dataLine);
                    builder.Append(',');
                    int inputIndex = 0;
                    foreach (KeyValuePair<int, VectorComplex> pair in ffts)
                    {
                        // A shorter series leaves its cell empty but still gets its comma, so
                        // later columns stay aligned.
                        if (dataLine < pair.Value.Count)
                        {
                            builder.Append(pair.Value[dataLine].Mag);
                        }
                        if (inputIndex < _lifetimeData.Count - 1)
                        {
                            builder.Append(',');
                        }
                        inputIndex++;
                    }
                    builder.AppendLine();
                }
            }
            else
            {
                // Same row layout as the FFT branch, using the raw curve values.
                for (int dataLine = 0; dataLine < maximumCount; dataLine++)
                {
                    builder.Append(dataLine);
                    builder.Append(',');
                    int inputIndex = 0;
                    foreach (KeyValuePair<int, LifetimeData> pair in _lifetimeData)
                    {
                        if (dataLine < pair.Value.Count)
                        {
                            builder.Append(pair.Value[dataLine]);
                        }
                        if (inputIndex < _lifetimeData.Count - 1)
                        {
                            builder.Append(',');
                        }
                        inputIndex++;
                    }
                    builder.AppendLine();
                }
            }
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            file.Write(data, 0, data.Length);
        }
    }
}
