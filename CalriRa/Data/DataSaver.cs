/*
 * Records LifetimeCollection samples to a stream on a background thread, and separately exports
 * one collection at a time through SaveRaw. AddData queues samples only while a stream is set. The
 * writer thread takes them one by one and, under the lock that Start and Stop also take, writes a
 * header block when needed and then the record with a running index. Start swaps in a new stream
 * and resets the queue, index and start time; Stop closes the stream, after which new samples are
 * discarded.
 */
using System;
using System.IO;
using System.Threading;
using CalriRa.Collections;

namespace CalriRa.Data
{
    public class DataSaver
    {
        private readonly MultithreadedQueue<LifetimeCollection> _dataQueue;
        /// <summary>
        /// Guards the stream, the record index and the start time, which caller threads and the
        /// writer thread both touch.
        /// </summary>
        private readonly object _recordLock = new object();
        private readonly bool _running;
        private Stream _recordStream;
        /// <summary>
        /// Number of records written to the current stream; zero forces a header block before the
        /// next record, and the value is passed to SaveDataToFile as the record number.
        /// </summary>
        private int _recordIndex;
        /// <summary>
        /// Set by Start and again by the writer each time it writes a header block, so RecordTime
        /// counts from the most recent headers.
        /// </summary>
        private DateTimeOffset _startedTimestamp;

        public DataSaver()
        {
            _dataQueue = new MultithreadedQueue<LifetimeCollection>();
            _running = true;

            // A background thread does not keep the process alive, and the lowest priority keeps
            // file writing behind other work.
            new Thread(ThreadRun) { Name = "DataSaver Thread", IsBackground = true, Priority = ThreadPriority.Lowest }.Start();
        }

        public void Start(Stream stream)
        {
            lock (_recordLock)
            {
                try
                {
                    if (_recordStream != null)
                    {
                        _recordStream.Flush();
                        _recordStream.Close();
                        _recordStream.Dispose();
                        _recordStream = null;
                    }
                }
                catch
                {
                    // The old stream is released even when its flush fails.
                    try { _recordStream.Dispose(); } catch { }
                    _recordStream = null;
                }
                // Drops samples still queued for the previous stream; the zero index makes the
                // first record on the new stream carry headers.
                _dataQueue.Clear();
                _recordIndex = 0;
                _startedTimestamp = DateTimeOffset.Now;
                _recordStream = stream;
            }
        }

        public void Stop()
        {
            lock (_recordLock)
            {
                try
                {
                    if (_recordStream != null)
                    {
                        _recordStream.Flush();
                        _recordStream.Close();
                        _recordStream.Dispose();
                        _recordStream = null;
                    }
                }
                catch
                {
                    // The stream is released and recording ends even when its flush fails.
                    try { _recordStream.Dispose(); } catch { }
                    _recordStream = null;
                }
                _dataQueue.Clear();
            }
        }

        public void AddData(LifetimeCollection data)
        {
            // Samples that arrive while no stream is set are discarded rather than queued.
            if (Recording)
                _dataQueue.Enqueue(data);
        }

        public bool Recording
        {
            get
            {
                lock (_recordLock) return _recordStream != null;
            }
        }

        public TimeSpan RecordTime
        {
            get
            {
                lock (_recordLock)
                {
                    // Recording takes the same lock again, which Monitor allows on the thread that
                    // already holds it.
                    if (Recording == false) return new TimeSpan();
                    return DateTimeOffset.Now - _startedTimestamp;
                }
            }
        }

        private void ThreadRun()
        {
            // The last collection written, compared with each new one to detect a settings change;
            // while it is null, headers are written only when the index is zero.
            LifetimeCollection prevCol = null;
            while (_running)
            {
                var data = _dataQueue.BlockingDequeue();
                try
                {
                    lock (_recordLock)
                    {
                        if (_recordStream != null)
                        {
                            // Example: records 0 to 4 share settings, so only record 0 gets
                            // headers; if record 5 differs, headers are written again and the
                            // index continues at 5.
                            if ((_recordIndex == 0) || ((prevCol != null) && (prevCol.ProcessOrMCUSettingsDiff(data))))
                            {
                                _startedTimestamp = DateTimeOffset.Now;
                                data.SaveSettingsHeaderToFile(_recordStream);
                                data.SaveDataHeaderToFile(_recordStream);
                            }
                            data.SaveDataToFile(_recordStream, _recordIndex);
                            _recordIndex++;
                            prevCol = data;
                            _recordStream.Flush();
                        }
                        else prevCol = null;
                    }
                }
                catch
                {
                    // A failed write drops that sample, forgets the previous collection and pauses
                    // 100 ms so a failing stream is not retried in a tight loop.
                    prevCol = null;
                    Thread.Sleep(100);
                }
            }


        }

        /// <summary>
        /// Writes one complete export in the order settings header, raw data header, raw data. The
        /// stream is closed on success, and disposed on failure before the error is rethrown. With
        /// null data the stream is still flushed and closed, leaving it without content.
        /// </summary>
        public static void SaveRaw(LifetimeCollection data, bool fft, Stream stream)
        {
            try
            {
                if (data != null)
                {
                    data.SaveSettingsHeaderToFile(stream);
                    data.SaveRawDataHeaderToFile(stream);
                    data.SaveRawDataToFile(fft, stream);
                }
                stream.Flush();
                stream.Close();
            }
            catch
            {
                if (stream != null)
                    stream.Dispose();
                throw;
            }
        }
    }
}
