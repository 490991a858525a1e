/*
 * Reads typed values from a byte array holding ASCII hexadecimal text, one character per four-bit
 * digit, most significant digit first. A single cursor is shared by every reader: each Get method
 * consumes its characters and moves the cursor past them, so values laid out back to back can be
 * read by successive calls. The overloads that take an index first move the cursor there and then
 * continue the same way. DecodeInt and DecodeLong map each digit character and shift it into place
 * so the readers can OR the digits together; booleans are a single y/n character.
 */
using System;
using System.Text;

namespace CalriRa.Data
{
    public class HexDecoder
    {
        /// <summary>
        /// Held by reference, not copied, so changes to the caller's array after construction are
        /// seen by later reads.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// Position of the next character to read; it is not bounds checked, so reading past the
        /// end throws IndexOutOfRangeException from the array access.
        /// </summary>
        private int _index;

        public HexDecoder(byte[] buffer)
        {
            _buffer = buffer;
            _index = 0;
        }

        /// <summary>
        /// Total length of the buffer, independent of the cursor; DataAvailable tells whether
        /// unread characters remain.
        /// </summary>
        public int Count
        {
            get { return _buffer.Length; }
        }

        public bool DataAvailable
        {
            get { return _index < _buffer.Length; }
        }

        /// <summary>
        /// With copy false the decoder's own array is returned, so writes to it change what later
        /// reads decode; with true a separate array of the same length is returned.
        /// </summary>
        public byte[] ToArray(bool copy)
        {
            if (!copy) return _buffer;

            var arr = new byte[_buffer.Length];
            _buffer.CopyTo(arr, 0);
            return arr;
        }

        /// <summary>
        /// Moves the cursor without reading; an out-of-range value is only rejected by the next
        /// read.
        /// </summary>
        public void ScanTo(int index)
        {
            _index = index;
        }

        /// <summary>
        /// Returns the character byte itself, undecoded, and advances by one.
        /// </summary>
        public byte GetRaw()
        {
            return _buffer[_index++];
        }

        /// <summary>
        /// Each indexed overload leaves the cursor just after the value it read, so a following
        /// call without an index continues from there.
        /// </summary>
        public byte GetRaw(int index)
        {
            _index = index;
            return GetRaw();
        }

        public string GetString(int index, int length)
        {
            _index = index;
            return GetString(length);
        }

        /// <summary>
        /// Consumes length bytes and decodes them as ASCII text; a length of zero reads nothing and
        /// leaves the cursor in place.
        /// </summary>
        public string GetString(int length)
        {
            var bytes = new byte[length];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = _buffer[_index++];
            return Encoding.ASCII.GetString(bytes);
        }

        public byte GetNibble(int index)
        {
            _index = index;
            return GetNibble();
        }

        /// <summary>
        /// A single hex character gives a value from 0 to 15, e.g. 'c' gives 12.
        /// </summary>
        public byte GetNibble()
        {
            return (byte)DecodeInt(_buffer[_index++], 0);
        }

        public DateTimeOffset GetDateTimeOffset(int index)
        {
            _index = index;
            return GetDateTimeOffset();
        }

        /// <summary>
        /// Reads a sixteen-digit long, turns it into a DateTime with DateTime.FromBinary, attaches
        /// a zero offset so the time is taken as UTC, and returns it converted to the local time
        /// zone.
        /// </summary>
        public DateTimeOffset GetDateTimeOffset()
        {
            var utc = DateTime.FromBinary(GetLong());
            var off = new DateTimeOffset(utc, new TimeSpan(0L));
            return off.ToLocalTime();
        }

        public TimeSpan GetTimeSpan(int index)
        {
            _index = index;
            return GetTimeSpan();
        }

        /// <summary>
        /// Sixteen digits holding the tick count in 100-nanosecond units.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            return new TimeSpan(GetLong());
        }

        public bool GetBool(int index)
        {
            _index = index;
            return GetBool();
        }

        /// <summary>
        /// One character: 'y' or 'Y' gives true, 'n' or 'N' gives false, anything else throws
        /// ArgumentException.
        /// </summary>
        public bool GetBool()
        {
            return DecodeBool(_buffer[_index++]);
        }

        public byte GetByte(int index)
        {
            _index = index;
            return GetByte();
        }

        /// <summary>
        /// Two digits, the first shifted by 4: "3F" gives 0x30 | 0x0F = 63.
        /// </summary>
        public byte GetByte()
        {
            return (byte)(
                DecodeInt(_buffer[_index++], 4) |
                DecodeInt(_buffer[_index++], 0)
            );
        }

        public ushort GetUShort(int index)
        {
            _index = index;
            return GetUShort();
        }

        /// <summary>
        /// Four digits at shifts 12, 8, 4 and 0: "12AB" gives 0x1000 | 0x200 | 0xA0 | 0xB = 4779.
        /// </summary>
        public ushort GetUShort()
        {
            return (ushort)(
                DecodeInt(_buffer[_index++], 12) |
                DecodeInt(_buffer[_index++], 8) |
                DecodeInt(_buffer[_index++], 4) |
                DecodeInt(_buffer[_index++], 0)
            );
        }

        public short GetShort(int index)
        {
            _index = index;
            return GetShort();
        }

        /// <summary>
        /// The same four digits as GetUShort; narrowing the int result makes the top digit carry
        /// the sign, so "FFFE" gives 65534 as int and -2 as short.
        /// </summary>
        public short GetShort()
        {
            return (short)(
                DecodeInt(_buffer[_index++], 12) |
                DecodeInt(_buffer[_index++], 8) |
                DecodeInt(_buffer[_index++], 4) |
                DecodeInt(_buffer[_index++], 0)
            );
        }

        public int GetInt(int index)
        {
            _index = index;
            return GetInt();
        }

        /// <summary>
        /// Eight digits; the first is shifted by 28, so a first digit of 8 or more sets the sign
        /// bit: "FFFFFFFF" gives -1 and "7FFFFFFF" gives int.MaxValue.
        /// </summary>
        public int GetInt()
        {
            return (
                (DecodeInt(_buffer[_index++], 28)) |
                (DecodeInt(_buffer[_index++], 24)) |
                (DecodeInt(_buffer[_index++], 20)) |
                (DecodeInt(_buffer[_index++], 16)) |
                (DecodeInt(_buffer[_index++], 12)) |
                (DecodeInt(_buffer[_index++], 8)) |
                (DecodeInt(_buffer[_index++], 4)) |
                (DecodeInt(_buffer[_index++], 0))
            );
        }

        public uint GetUInt(int index)
        {
            _index = index;
            return GetUInt();
        }

        /// <summary>
        /// The same eight digits as GetInt, read as unsigned, so "FFFFFFFF" gives 4294967295.
        /// </summary>
        public uint GetUInt()
        {
            return (uint)(
                (DecodeInt(_buffer[_index++], 28)) |
                (DecodeInt(_buffer[_index++], 24)) |
                (DecodeInt(_buffer[_index++], 20)) |
                (DecodeInt(_buffer[_index++], 16)) |
                (DecodeInt(_buffer[_index++], 12)) |
                (DecodeInt(_buffer[_index++], 8)) |
                (DecodeInt(_buffer[_index++], 4)) |
                (DecodeInt(_buffer[_index++], 0))
            );
        }

        public long GetLong(int index)
        {
            _index = index;
            return GetLong();
        }

        /// <summary>
        /// Sixteen digits; DecodeLong is needed because shifts up to 60 do not fit in an int, and
        /// the first digit carries the sign as in GetInt.
        /// </summary>
        public long GetLong()
        {
            return (
                (DecodeLong(_buffer[_index++], 60)) |
                (DecodeLong(_buffer[_index++], 56)) |
                (DecodeLong(_buffer[_index++], 52)) |
                (DecodeLong(_buffer[_index++], 48)) |
                (DecodeLong(_buffer[_index++], 44)) |
                (DecodeLong(_buffer[_index++], 40)) |
                (DecodeLong(_buffer[_index++], 36)) |
                (DecodeLong(_buffer[_index++], 32)) |
                (DecodeLong(_buffer[_index++], 28)) |
                (DecodeLong(_buffer[_index++], 24)) |
                (DecodeLong(_buffer[_index++], 20)) |
                (DecodeLong(_buffer[_index++], 16)) |
                (DecodeLong(_buffer[_index++], 12)) |
                (DecodeLong(_buffer[_index++], 8)) |
                (DecodeLong(_buffer[_index++], 4)) |
                (DecodeLong(_buffer[_index++], 0))
            );
        }

        public ulong GetULong(int index)
        {
            _index = index;
            return GetULong();
        }

        public ulong GetULong()
        {
            // The cast keeps every bit of the sixteen digits, so all F digits give ulong.MaxValue.
            return (ulong)(
                (DecodeLong(_buffer[_index++], 60)) |
                (DecodeLong(_buffer[_index++], 56)) |
                (DecodeLong(_buffer[_index++], 52)) |
                (DecodeLong(_buffer[_index++], 48)) |
                (DecodeLong(_buffer[_index++], 44)) |
                (DecodeLong(_buffer[_index++], 40)) |
                (DecodeLong(_buffer[_index++], 36)) |
                (DecodeLong(_buffer[_index++], 32)) |
                (DecodeLong(_buffer[_index++], 28)) |
                (DecodeLong(_buffer[_index++], 24)) |
                (DecodeLong(_buffer[_index++], 20)) |
                (DecodeLong(_buffer[_index++], 16)) |
                (DecodeLong(_buffer[_index++], 12)) |
                (DecodeLong(_buffer[_index++], 8)) |
                (DecodeLong(_buffer[_index++], 4)) |
                (DecodeLong(_buffer[_index++], 0))
            );
        }

        public float GetFloat(int index)
        {
            _index = index;
            return GetFloat();
        }

        /// <summary>
        /// The eight digits are the IEEE 754 bit pattern, not the number as text: "3F800000" gives
        /// 1.0f.
        /// </summary>
        public float GetFloat()
        {
            return ToFloat(GetInt());
        }

        public double GetDouble(int index)
        {
            _index = index;
            return GetDouble();
        }

        /// <summary>
        /// Sixteen digits holding the IEEE 754 bit pattern: "3FF0000000000000" gives 1.0.
        /// </summary>
        public double GetDouble()
        {
            return BitConverter.Int64BitsToDouble(GetLong());
        }

        /// <summary>
        /// Reinterprets the four bytes of the int as a float without changing any bit; the project
        /// must allow unsafe code for this to compile.
        /// </summary>
        public static unsafe float ToFloat(int value)
        {
            return *((float*)&value);
        }

        public static bool DecodeBool(byte value)
        {
            // Digit characters such as '1' or '0' are not accepted as booleans and throw like any
            // other byte.
            switch (value)
            {
                case (byte)'y': return true;
                case (byte)'n': return false;
                case (byte)'Y': return true;
                case (byte)'N': return false;
                default:
                    throw new ArgumentException("Invalid value to encode into hexadecimal.");
            }
        }

        /// <summary>
        /// Maps one hex digit character of either case to 0 to 15 and shifts it left; any other
        /// byte, such as a space or the 'x' of a "0x" prefix, throws ArgumentException. Example:
        /// ('A', 8) gives 0xA00.
        /// </summary>
        public static long DecodeLong(byte value, int shift)
        {
            long nibble = 0x00L;
            switch (value)
            {
                case (byte)'0': nibble = 0x00L; break;
                case (byte)'1': nibble = 0x01L; break;
                case (byte)'2': nibble = 0x02L; break;
                case (byte)'3': nibble = 0x03L; break;
                case (byte)'4': nibble = 0x04L; break;
                case (byte)'5': nibble = 0x05L; break;
                case (byte)'6': nibble = 0x06L; break;
                case (byte)'7': nibble = 0x07L; break;
                case (byte)'8': nibble = 0x08L; break;
                case (byte)'9': nibble = 0x09L; break;
                case (byte)'A': nibble = 0x0AL; break;
                case (byte)'B': nibble = 0x0BL; break;
                case (byte)'C': nibble = 0x0CL; break;
                case (byte)'D': nibble = 0x0DL; break;
                case (byte)'E': nibble = 0x0EL; break;
                case (byte)'F': nibble = 0x0FL; break;
                case (byte)'a': nibble = 0x0AL; break;
                case (byte)'b': nibble = 0x0BL; break;
                case (byte)'c': nibble = 0x0CL; break;
                case (byte)'d': nibble = 0x0DL; break;
                case (byte)'e': nibble = 0x0EL; break;
                case (byte)'f': nibble = 0x0FL; break;
                default:
                    throw new ArgumentException("Invalid value to encode into hexadecimal.");
            }
            nibble <<= shift;
            return nibble;
        }

        /// <summary>
        /// Int form of DecodeLong; the shift happens in int, where the language takes the shift
        /// count modulo 32, so the readers keep their shifts at 28 or below.
        /// </summary>
        public static int DecodeInt(byte value, int shift)
        {
            var nibble = 0x00;
            switch (value)
            {
                case (byte)'0': nibble = 0x00; break;
                case (byte)'1': nibble = 0x01; break;
                case (byte)'2': nibble = 0x02; break;
                case (byte)'3': nibble = 0x03; break;
                case (byte)'4': nibble = 0x04; break;
                case (byte)'5': nibble = 0x05; break;
                case (byte)'6': nibble = 0x06; break;
                case (byte)'7': nibble = 0x07; break;
                case (byte)'8': nibble = 0x08; break;
                case (byte)'9': nibble = 0x09; break;
                case (byte)'A': nibble = 0x0A; break;
                case (byte)'B': nibble = 0x0B; break;
                case (byte)'C': nibble = 0x0C; break;
                case (byte)'D': nibble = 0x0D; break;
                case (byte)'E': nibble = 0x0E; break;
                case (byte)'F': nibble = 0x0F; break;
                case (byte)'a': nibble = 0x0A; break;
                case (byte)'b': nibble = 0x0B; break;
                case (byte)'c': nibble = 0x0C; break;
                case (byte)'d': nibble = 0x0D; break;
                case (byte)'e': nibble = 0x0E; break;
                case (byte)'f': nibble = 0x0F; break;
                default:
                    throw new ArgumentException("Invalid value to encode into hexadecimal.");
            }
            nibble <<= shift;
            return nibble;
        }
    }
}
