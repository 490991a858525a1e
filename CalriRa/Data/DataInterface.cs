/*
 * Runs continuous acquisition on one communication port, using two background threads started by
 * the constructor. The UART thread waits for the sample timer and writes the current MCU settings
 * as a request. It then reads bytes into a PacketReader until DataProcessor yields a complete
 * LifetimeCollection, or records a missed reading on timeout, and queues finished collections plus
 * interpolated ones for missed times. The process thread dequeues them, runs them through
 * LifetimeDataFilter and, each time the save timer elapses, stores the increment and raises
 * NewDataReceived. Nothing is acquired until Start sets _enabled.
 */
using CalriRa.Collections;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using CalriRa.Timers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace CalriRa.Data
{
    public class DataInterface : IDisposable
    {
        /// <summary>
        /// The trace source is named after the class's full name, so its output can be switched on
        /// by that name in configuration.
        /// </summary>
        static readonly TraceSource Tracer = new TraceSource(typeof(DataInterface).FullName);

        #region DataInterface public members

        /// <summary>
        /// Raised from the process thread inside ProcessData, so handlers run there and a slow
        /// handler delays handling of the next queued collection.
        /// </summary>
        public event Action<DataInterface> NewDataReceived;

        public static SortedSet<string> GetAvailablePorts()
        {
            var portNames = SerialPort.GetPortNames();
            // A SortedSet both orders the names and drops duplicates reported by the system.
            var ports = new SortedSet<string>();
            foreach (var portName in portNames)
            {
                ports.Add(portName);
            }
            // The stand-in device is always listed, so it can be selected with no hardware attached.
            ports.Add(CommunicationPort.TestPortName);
            return ports;
        }

        #endregion

        #region LifetimeCollection and DataProcessing objects

        /// <summary>
        /// Carries complete collections from the UART thread, which enqueues in RX, to the process
        /// thread, which dequeues in ProcessThread.
        /// </summary>
        private readonly MultithreadedQueue<LifetimeCollection> _processQueue;

        /// <summary>
        /// Calculates LifetimeData from unprocessed data in the DataSet
        /// </summary>
        private DataProcessor _dataProcessor;

        #endregion

        #region Locks (and related)

        /// <summary>
        /// Guards _sp, so Close and GetSerial do not touch the port at the same time.
        /// </summary>
        private readonly object _serialLock = new object();
        /// <summary>
        /// Held by the UART loop for an entire reading, and by Start, UpdateMark and UpdateSettings
        /// while they swap settings, timers and the missed-reading list.
        /// </summary>
        private readonly object _settingsLock = new object();
        /// <summary>
        /// Guards _dataRateFilter between TimeStop on the UART thread and readers of
        /// CurrentDataRate.
        /// </summary>
        private readonly object _dataRateLock = new object();

        #endregion

        #region DataInterface protected members
        /// <summary>
        /// Created on demand by GetSerial and replaced whenever it is found not open.
        /// </summary>
        private CommunicationPort _sp;
        /// <summary>
        /// Loop condition of both threads; set before they start and cleared by Close.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Set by GetSerial when opening fails and cleared after an attempt that does not throw;
        /// read through GetErrorString.
        /// </summary>
        private string _errorString;
        /// <summary>
        /// Paces readings: its period is SampleInterval divided by Averages, as computed in
        /// GetSampleTime.
        /// </summary>
        private InlineTimer _sampleTimer;
        /// <summary>
        /// Paces storage: at most one filtered increment is saved per SampleInterval.
        /// </summary>
        private InlineTimer _saveTimer;
        /// <summary>
        /// Gate for the UART inner loop. Cleared by Stop, by a failed port open, and for a while by
        /// settings updates that cannot get _settingsLock within 500 ms.
        /// </summary>
        private bool _enabled;
        private readonly string _commPort;
        /// <summary>
        /// Received bytes are added to it and whole packets taken out, so packets come from the
        /// accumulated byte stream rather than from single reads.
        /// </summary>
        private readonly PacketReader _packetReader;

        /// <summary>
        /// Processing settings, copy on assignment.
        /// </summary>
        private ProcessSettings _processSettings;
        /// <summary>
        /// Serialized and written to the port by every TX, so changing it alters the next request.
        /// </summary>
        private MCUSettings _mcuSettings;

        /// <summary>
        /// LifetimeData filtering for viewing output.
        /// </summary>
        private readonly LifetimeDataFilter _lifetimeDataFilter;
		private readonly HistoricalData _historicalData;

		/// <summary>
		/// Times each RunLoop; the durations in seconds feed _dataRateFilter.
		/// </summary>
		private readonly Stopwatch _dataRateStopwatch;
        private readonly FIR _dataRateFilter;

        /// <summary>
        /// Set by the process thread after each collection and cleared by NewLastData.
        /// </summary>
        private bool _newLastData = false;
        /// <summary>
        /// Most recent collection handled by the process thread; RX also uses it as the starting
        /// point when interpolating missed readings.
        /// </summary>
        private LifetimeCollection _lastData;

        private readonly DataSaver _dataSaver;

        /// <summary>
        /// Set if the last reading missed something
        /// </summary>
        bool _waitingForAFullPacket = false;

        /// <summary>
        /// How many non-filtered data sets are calculated. If enough, the sample rate is OK.
        /// </summary>
        private int _sampleVerification = 0;

        private bool _sampleRateOK = false;
        /// <summary>
        /// Times of readings that timed out or whose packet failed. Replaced with an empty list by
        /// Start and by every settings update.
        /// </summary>
        private List<DateTimeOffset> _missedReadingTimestamps;

        #endregion

        #region DataInterface public interface for DataThread

        /// <param name="commPort">Serial port to use.</param>
        /// <param name="maxHistory">Maximum number of non-instant LifetimeData of a particular input to maintain.</param>
        public DataInterface(string commPort, ushort maxHistory)
        {
            Tracer.TraceInformation("New DataInterface on " + commPort);
            _commPort = commPort;
            _lifetimeDataFilter = new LifetimeDataFilter();
            _historicalData = new HistoricalData(maxHistory);

            // Blackman-weighted mean over the last 16 loop durations. Until the filter's buffer is
            // full it keeps its initial NaN, so CurrentDataRate is built from NaN seconds.
            _dataRateFilter = FIR.NewBlackman(16);
            _dataSaver = new DataSaver();
			_dataRateStopwatch = new Stopwatch();
			_packetReader = new PacketReader(262202, 4, 83, 10);

			_dataProcessor = new DataProcessor();
            _processQueue = new MultithreadedQueue<LifetimeCollection>(100);
            // Set before the threads start; otherwise their while (_running) loops would exit at
            // once.
            _running = true;

            // Background threads do not keep the process alive on exit, and AboveNormal priority
            // schedules the UART loop ahead of normal threads.
            Thread uartThread = new Thread(UARTThread)
            {
                Name = "UART Thread",
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal,
            };
            uartThread.Start();

            Thread processThread = new Thread(ProcessThread)
            {
                Name = "Process Thread",
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal,
            };
            processThread.Start();
        }
		public string GetErrorString()
		{
			return _errorString;
		}

		public bool Enabled => _enabled;
		public DataSaver DataSaver => _dataSaver;
		public string CommPort => _commPort;
		/// <summary>
		/// The filter is locked because TimeStop writes it from the UART thread.
		/// </summary>
		public Time CurrentDataRate { get { lock (_dataRateLock) { return Time.FromSeconds(_dataRateFilter.CurrentValue); } } }

		public void ClearHistory()
		{
			_lifetimeDataFilter.Clear();
			_historicalData.Clear();
		}

		public HistoricalData HistoricalData { get { return _historicalData; } }
		/// <summary>
		/// Null until the first collection has been processed.
		/// </summary>
		public LifetimeCollection GetLastData()
        {
            return _lastData;
        }

        /// <summary>
        /// One-shot check: returns true once after each ProcessData, then false until another
        /// collection arrives.
        /// </summary>
        public bool NewLastData()
        {
            if (_newLastData)
            {
                _newLastData = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both settings objects are copied, so later changes by the caller do not reach the
        /// running loop. Example: a SampleInterval of 1 s with Averages of 10 gives a 100 ms sample
        /// timer, so there are ten readings per saved increment.
        /// </summary>
        public void Start(ProcessSettings processSettings, MCUSettings mcuSettings)
        {
            // Clearing _enabled first makes a running UART loop leave its inner loop after the
            // current reading, which releases _settingsLock for this method.
            _enabled = false;
            lock (_settingsLock)
            {
                _missedReadingTimestamps = new List<DateTimeOffset>();
                _sampleVerification = 0;
                _processSettings = processSettings.Copy();
                _mcuSettings = mcuSettings.Copy();
                // The MCU's selected inputs are overwritten with the processing settings' enabled
                // inputs.
                _mcuSettings.SelectedInputs.SetValues(_processSettings.EnabledInputs.ToArray());
                var t = GetSampleTime(processSettings);
                Tracer.TraceInformation("Start: Sample time is " + t.ToString());
                _sampleTimer = new InlineTimer(t, true);
                _sampleTimer.Start();

                _saveTimer = new InlineTimer(_processSettings.SampleInterval, true);
                _saveTimer.Start();
                // Set last and inside the lock, because the UART loop reads _sampleTimer only
                // while enabled and the timer is null before the first Start.
                _enabled = true;
            }
        }

        public void UpdateMark(string mark)
        {
            // A null or whitespace mark is stored as an empty string.
            if (String.IsNullOrWhiteSpace(mark))
            {
                mark = "";
            }
            try
            {
                var wasEnabled = _enabled;
                // Waits up to 500 ms for the UART loop to finish a reading. If it takes longer,
                // clearing _enabled makes the loop exit after that reading and release the lock,
                // and the call then waits without limit.
                if (!Monitor.TryEnter(_settingsLock, 500))
                {
                    _enabled = false;
                    Monitor.Enter(_settingsLock);
                }
                _missedReadingTimestamps = new List<DateTimeOffset>();
                // A new copy replaces the settings object rather than changing the shared one in
                // place.
                var newProcessSettings = _processSettings.Copy();
                newProcessSettings.Mark = mark;
                _processSettings = newProcessSettings;
                // Restores the enabled state seen on entry, restarting the loop if it had been
                // running.
                _enabled = wasEnabled;
            }
            finally
            {
                Monitor.Exit(_settingsLock);
            }
        }

        public ProcessSettings ProcessSettings { get { return _processSettings; } }
        public MCUSettings MCUSettings { get { return _mcuSettings; } }

        public void UpdateSettings(ProcessSettings processSettings, MCUSettings mcuSettings)
        {
            try
            {
                var wasEnabled = _enabled;
                if (!Monitor.TryEnter(_settingsLock, 500))
                {
                    _enabled = false;
                    Monitor.Enter(_settingsLock);
                }

                // The history capacity is applied even when the other settings are unchanged.
                if (processSettings.MaxHistory != _historicalData.MaxHistory)
                {
                    _historicalData.MaxHistory = processSettings.MaxHistory;
                }

                if (processSettings.IsDifferent(_processSettings))
                {
                    // Timers are rebuilt only when their period changes, so an unchanged timer
                    // keeps its phase. Both comparisons use the old _processSettings, which is
                    // replaced only afterwards.
                    if (GetSampleTime(_processSettings) != GetSampleTime(processSettings))
                    {
                        _sampleTimer = new InlineTimer(GetSampleTime(processSettings), true);
                        _sampleTimer.Start();
                    }
                    if (_saveTimer.Timeout != processSettings.SampleInterval)
                    {
                        _saveTimer = new InlineTimer(processSettings.SampleInterval, true);
                        _saveTimer.Start();
                    }
                    _historicalData.Update(processSettings);
                }
                // Different MCU settings clear the filter, so filtered output restarts from data
                // taken with the new settings.
                if (mcuSettings.IsDifferent(_mcuSettings))
                {
                    _lifetimeDataFilter.Clear();
                }
                _missedReadingTimestamps = new List<DateTimeOffset>();
                _processSettings = processSettings.Copy();
                _mcuSettings = mcuSettings.Copy();
                _enabled = wasEnabled;
            }
            finally
            {
                Monitor.Exit(_settingsLock);
            }
        }

        /// <summary>
        /// Only clears _enabled: the UART loop finishes any current reading and then idles, and the
        /// port stays open.
        /// </summary>
        public void Stop()
        {
			_enabled = false; 
        }
		#endregion

		#region DataInterface Threads

		/// <summary>
		/// Runs continously. Performs TX/RX of packages while _enabled, then sleeps.
		/// </summary>
		private void UARTThread()
        {
            while (_running)
            {
				// Idle this thread
				if (!_enabled)
				{
					Thread.Sleep(10);
					continue;
				}
				// Read and process requested number of data points
				while (_enabled)
				{
					// The lock is held for the whole reading, which is why settings updates may
					// have to wait for it.
					lock (_settingsLock)
					{
						if (_sampleTimer.CheckAndDoNotResetToZero())
						{
							TimeStart();
							RunLoop();
							TimeStop();
							Tracer.TraceInformation("CurrentDataRate: " + CurrentDataRate.TotalSeconds.ToString("N3") + "s");
						}
						else
						{
							// With under 1.1 ms left, Sleep(0) only yields the thread, since a 1
							// ms sleep may overshoot the deadline; the continue still releases the
							// lock.
							if (_sampleTimer.LastCheckedTimeLeft.TotalMilliseconds < 1.1)
							{
								Thread.Sleep(0);
								continue;
							}
							Thread.Sleep(1);
						}
					}
				}
            }
        }

		private void TimeStart()
		{
			_dataRateStopwatch.Start();
		}

		/// <summary>
		/// Each loop's duration is added once, then the stopwatch is reset so the next Start
		/// measures only the next loop.
		/// </summary>
		private void TimeStop()
        {
			_dataRateStopwatch.Stop();
			lock (_dataRateLock)
			{
				_dataRateFilter.Add(Time.FromStopwatchTicks(_dataRateStopwatch.ElapsedTicks).TotalSeconds);
			}
			_dataRateStopwatch.Reset();
		}

		private void RunLoop()
        {
            // The timeout is 1.5 times the minimum reading time for the current window size, input
            // count and averages. The timer is not restarted between requests, so it bounds the
            // whole reading.
            var timeout = MCUProperties.MinTime(_mcuSettings.WindowSize, _mcuSettings.NumOfSelectedInputs, _mcuSettings.Averages) * 1.5;
            InlineTimer readingTimer = new InlineTimer(timeout);
            readingTimer.Start();

            try
            {
                var serial = GetSerial();
                if (serial == null)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "RunLoop: No serial port");
                    return;
                }
                _waitingForAFullPacket = true;
                // Each TX sends one request. When RX gets a packet that does not complete a
                // collection, the outer loop sends another request, and only a complete collection
                // clears _waitingForAFullPacket.
                while (_waitingForAFullPacket && _enabled)
                {
                    Tracer.TraceInformation(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " RunLoop: TX ");
                    TX(serial);

                    while (!RX(serial) && _enabled)
                    {
                        // On timeout the reading is recorded as missed, to be interpolated once a
                        // later collection arrives.
                        if (readingTimer.CheckAndResetToZero())
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " RunLoop: RX Timed out");
                            _missedReadingTimestamps.Add(DateTimeOffset.Now);
                            return;
                        }
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "RunLoop: Exception: " + e.Message);
                Tracer.TraceEvent(TraceEventType.Error, 0, e.StackTrace);
                // A fresh DataProcessor discards any partly accumulated collection.
                _dataProcessor = new DataProcessor();
            }
        }

        private void TX(CommunicationPort sp)
        {
            // Settings are serialized on every call, so each request carries the current
            // _mcuSettings; Flush pushes the bytes out before RX starts polling.
            var buffer = _mcuSettings.ToArray();
            sp.Write(buffer, 0, buffer.Length);
            sp.Flush();
        }

		/// <summary>
		/// Reads all serial data from sp.
		/// </summary>
		/// <param name="sp">Serial port to read from.</param>
		/// <returns>True if at least one packet was received.</returns>
		private bool RX(CommunicationPort sp)
        {
            bool packetAdded = false;
            // Reads only what is already buffered; with nothing buffered the method returns false
            // without reading.
            var bytesToRead = sp.BytesToRead;
            if (bytesToRead > 0)
            {
                var data = new byte[bytesToRead];
                var bytesRead = sp.Read(data, 0, bytesToRead);
                // bytesRead, not bytesToRead, bounds what is passed on.
                _packetReader.Add(data, 0, bytesRead);
                while (_packetReader.TryGetPacket(out var hexDecoder))
                {
                    Tracer.TraceInformation(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " RX: Received packet");
                    packetAdded = true;
                    try
                    {
                        LifetimeCollection lc = _dataProcessor.Add(hexDecoder, _processSettings);
                        if (lc == null)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "RX: Failed to add packet to LifetimeCollection");
                            _missedReadingTimestamps.Add(DateTimeOffset.Now);
                        }
                        else
                        {
                            // For each missed time, one collection interpolated between the last
                            // processed collection and this one is queued ahead of it; none is
                            // made while no collection has been processed yet.
                            foreach (var missedTime in _missedReadingTimestamps)
                            {
                                var lastLC = GetLastData();
                                if (lastLC != null)
                                {
                                    var interpolatedLC = lastLC.CopyInterpolated(lc, missedTime);
                                    _processQueue.Enqueue(interpolatedLC);
                                }
                            }
                            // The list is emptied even when there was no last collection to
                            // interpolate from.
                            _missedReadingTimestamps.Clear();
                            _waitingForAFullPacket = false;
                            _processQueue.Enqueue(lc);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "RX: Exception while processing packet: " + e.Message);
                        Tracer.TraceEvent(TraceEventType.Error, 0, e.StackTrace);
                        // A failed packet counts as a missed reading, and any remaining packets in
                        // the reader are still processed.
                        _missedReadingTimestamps.Add(DateTimeOffset.Now);
                    }
                }
            }
            return packetAdded;
        }

        private void ProcessThread()
        {
            while (_running)
            {
                // Blocks until a collection is queued and handles collections one at a time.
                var data = _processQueue.BlockingDequeue();
                ProcessData(data);
            }
        }

        public bool SampleRateOK { get => _sampleRateOK; }

        private void ProcessData(LifetimeCollection data)
        {
            // Every collection updates _lastData and the filter, but an increment is stored only
            // when the filter returns one and the save timer has elapsed. Example: with Averages
            // of 10, twelve collections since the last save set SampleRateOK to true, while seven
            // set it to false.
            _lastData = data;
            _newLastData = true;
            var increment = _lifetimeDataFilter.Process(data);
            _sampleVerification++;
            if (increment != null && _saveTimer.CheckAndDoNotResetToZero())
            {
                _sampleRateOK = _sampleVerification >= _processSettings.Averages;
                _sampleVerification = 0;
                _historicalData.Add(increment);
                _dataSaver.AddData(increment);
                NewDataReceived?.Invoke(this);
            }
        }

		#endregion
		#region Implementation of IDisposable

		public void Close()
		{
			// Clears _running and _enabled so the thread loops end at their next condition check,
			// then disposes the port under _serialLock.
			_running = false;
			Stop();
			lock (_serialLock)
			{
				Tracer.TraceInformation("DataThread.Close()");
				if (_sp == null)
				{
					return;
				}
				_sp.Dispose();
			}
		}

		#endregion
		#region Local helper functions

		/// <summary>
		/// Thread-safe get serial (will be null if unable.)
		/// </summary>
		/// <returns>CommunicationPort or null.</returns>
		private CommunicationPort GetSerial()
        {
            lock (_serialLock)
            {
                try
                {
                    // An open port is reused; otherwise it is disposed and opened again, so the
                    // loop can recover after the port closes.
                    if (_sp != null && _sp.IsOpen)
                    {
                        return _sp;
                    }

                    _sp?.Dispose();
                    _sp = null;

                    var ports = GetAvailablePorts();

                    if (ports.Count <= 0)
                    {
                        return null;
                    }
                    // If the configured name is not listed, no port is created and null is
                    // returned with no error string.
                    if (ports.Contains(_commPort))
                    {
                        _sp = new CommunicationPort(_commPort);
                        _sp.Open();
                    }
                    _errorString = null;
                }
                catch (Exception e)
                {
                    _sp?.Dispose();
                    _sp = null;
                    // A failed open disables acquisition until Start is called again.
                    _enabled = false;
                    _errorString = $"Unable to connect to {_commPort}: {e.Message}";
                }
                return _sp;
            }
        }

        private Time GetSampleTime(ProcessSettings processSettings)
        {
            // A null settings object gives the default Time.
            if (processSettings == null)
            {
                return default;
            }
            return processSettings.SampleInterval / processSettings.Averages;
        }

        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
