/*
 * Routes serial I/O either to a real SerialPort or, when the port name equals TestPortName, to a
 * TestCommunicationPort. The constructor creates one of the two, and every member then branches on
 * whether _testPort is set. Callers therefore use the same Open, Write, Flush, BytesToRead and
 * Read sequence for both: open the port, write a request, flush it, then poll BytesToRead and read
 * what is buffered.
 */
using System;
using System.IO.Ports;

namespace CalriRa.Data
{
    public class CommunicationPort : IDisposable
    {
        #region CommunicationPort Constants

        /// <summary>
        /// Compared with == in the constructor, which is an exact, case-sensitive string match; any
        /// other name, including a differently cased one, goes to SerialPort.
        /// </summary>
        public const String TestPortName = "Test";
        public const int DefaultBaudRate = 1000000;
        public const Parity DefaultParity = Parity.None;
        public const int DefaultDatabits = 8;
        public const StopBits DefaultStopbits = StopBits.One;
        public const int DefaultReadBufferSize = 512000;
        public const int DefaultWriteBufferSize = 2048;
        public const Handshake DefaultHandshake = Handshake.None;

        #endregion

        /// <summary>
        /// One of these two is set by the constructor; _testPort being non-null is what selects the
        /// test path in every member.
        /// </summary>
        SerialPort _serialPort;
        TestCommunicationPort _testPort;

        public CommunicationPort(String portName)
        {
            if (portName == TestPortName)
            {
                _testPort = new TestCommunicationPort(TestPortName);
                return;
            }

            // The port is only configured here, at 1,000,000 baud with 8 data bits, no parity, one
            // stop bit and no handshake; Open must be called before reading or writing.
            _serialPort = new SerialPort(portName, DefaultBaudRate, DefaultParity, DefaultDatabits, DefaultStopbits)
            {
                ReadBufferSize = DefaultReadBufferSize,
                WriteBufferSize = DefaultWriteBufferSize,
                Handshake = DefaultHandshake,
            };

        }

        public void Write(byte[] data, int offset, int count)
        {
            if (_testPort != null)
            {
                _testPort.Write(data, offset, count);
            }
            else
            {
                _serialPort.Write(data, offset, count);
            }
        }

        public void Flush()
        {
            if (_testPort != null)
            {
                _testPort.Flush();
            }
            else
            {
                // SerialPort has no Flush of its own, so the flush goes through its BaseStream.
                _serialPort.BaseStream.Flush();
            }
        }

        public int BytesToRead
        {
            get
            {
                if (_testPort != null)
                {
                    return _testPort.BytesToRead;
                }
                else
                {
                    return _serialPort.BytesToRead;
                }
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_testPort != null)
            {
                return _testPort.Read(buffer, offset, count);
            }
            else
            {
                // Returns the count actually read, which can be fewer than count; callers must use
                // the return value.
                return _serialPort.Read(buffer, offset, count);
            }
        }

        public void Open()
        {
            if (_testPort != null)
            {
                _testPort.Open();
            }
            else
            {
                _serialPort.Open();
            }
        }

        public bool IsOpen
        {
            get
            {
                if (_testPort != null)
                {
                    return _testPort.IsOpen;
                }
                else
                {
                    return _serialPort.IsOpen;
                }
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Disposes the SerialPort when one was created.
        /// </summary>
        public void Dispose()
        {
            if (_serialPort != null)
            {
                _serialPort.Dispose();
            }
        }
        #endregion
    }
}
