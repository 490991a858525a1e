using CalriRa.Collections;
using CalriRa.TellaTro.Units;
using System;

namespace CalriRa.Data
{
    /// <summary>
    /// Turns raw data into LifetimeCollections of processed data. 
    /// Filtering of data is not done here, this just does raw data processing.
    /// This class is _not_ thread safe.
    /// </summary>
    public class DataProcessor
    {
        LifetimeCollection _accumulator = null;

        const double _maxValue = 4096.0;

        public DataProcessor()
        {
            _accumulator = new LifetimeCollection();
        }

        public void Clear()
        {
            _accumulator = null;
        }

        /// <summary>
        /// Adds and processes binary data to LifetimeCollection. 
        /// </summary>
        /// <param name="data">Decoder holding one received packet.</param>
        /// <param name="processSettings">Processing settings for the new data.</param>
        /// <returns>LifetimeCollection or null if LifetimeCollection is not yet full.</returns>
        public LifetimeCollection Add(HexDecoder data, ProcessSettings processSettings)
        {
            // First value must be the packet marker 83, or the packet is rejected with an
            // exception.
            if (data.GetRaw() != 83)
            {
                throw new Exception("Invalid packet.");
            }
            // Packet layout: 8 channel flags, 8 actual averages, averages, window size, LED start,
            // LED stop, temperature, then WindowSize uints for every channel.
            var inputChannels = new bool[8];
            for (var i = 0; i < inputChannels.Length; i++)
            {
                inputChannels[i] = data.GetBool();
            }
            var actualAverages = new ushort[8];
            for (var i = 0; i < inputChannels.Length; i++)
            {
                actualAverages[i] = data.GetUShort();
            }
            var mcuSettings = new MCUSettings()
            {
                Averages = data.GetUShort(),
                WindowSize = data.GetUShort(),
                LedStart = data.GetUShort(),
                LedStop = data.GetUShort(),
            };
            mcuSettings.SetActualInputs(inputChannels);
            mcuSettings.SetActualAverages(actualAverages);
            var temperature = data.GetUShort();

            var rawData = new double[8][];
            for (int i = 0; i < inputChannels.Length; i++)
            {
                rawData[i] = new double[mcuSettings.WindowSize];
                if (inputChannels[i])
                {
                    for (var j = 0; j < mcuSettings.WindowSize; j++)
                    {
                        // Normalises each sum by the channel's averages and by the 4096 full
                        // scale, e.g. a sum of 8192 over 2 averages gives 1.0. Zero averages gives
                        // infinity or NaN.
                        rawData[i][j] = (double)data.GetUInt() / actualAverages[i] / _maxValue;
                    }
                }
                else
                {
                    for (var j = 0; j < mcuSettings.WindowSize; j++)
                    {
                        // Disabled channels still carry data in the packet, so it is read and
                        // discarded to stay aligned.
                        data.GetUInt();
                    }
                }
            }

            // Maps the 16-bit reading to -45..130 °C, e.g. 32768 gives about 42.5 °C.
            Temperature actualTemperature = Temperature.FromC(-45.0 + 175.0 * (temperature / 65535.0));
            LifetimeCollection full = null;
            for (var i = 0; i < inputChannels.Length; i++)
            {
                if (inputChannels[i])
                {
                    LifetimeData ld = new LifetimeData(processSettings.Copy(), mcuSettings, i, rawData[i], actualTemperature);
                    LifetimeCollection lc = Add(ld);
                    if (lc != null)
                    {
                        // Returned once the packet is done; any remaining channels of this packet
                        // start the next one.
                        full = lc;
                    }
                }
            }
            return full;
        }

        /// <summary>
        /// Adds LifetimeData to the accumulator.
        /// </summary>
        /// <param name="data">LifetimeData to add.</param>
        /// <returns>LifetimeCollection or null if LifetimeCollection is not yet full.</returns>
        LifetimeCollection Add(LifetimeData data)
        {
            // Recreated lazily after Clear sets it to null.
            if (_accumulator == null)
            {
                _accumulator = new LifetimeCollection();
            }
            _accumulator.Add(data);
            if (_accumulator.Full)
            {
                var full = _accumulator;
                _accumulator = new LifetimeCollection();
                return full;
            }
            return null;
        }
    }
}
