/*
 * Turns numbers, times, flags and text into ASCII hexadecimal characters in a fixed byte buffer,
 * one uppercase character per 4-bit nibble. Every Add writes at one shared cursor and moves it
 * past the field: 1 character for a bool or nibble, 2 for a byte, 4 for a short, 8 for an int,
 * uint or float, and 16 for a long, ulong, double, TimeSpan or DateTimeOffset. Calling Adds in a
 * row therefore lays the fields end to end with no separators. Each integer width is the same one
 * HexDecoder reads back, so a record written in one order can be read in the same order.
 */
using System;
using System.Text;

namespace CalriRa.Data
{
    /// <summary>
    /// Writes fixed-width uppercase hexadecimal, most significant nibble first, into a buffer whose
    /// size never changes. Writing past its end throws IndexOutOfRangeException. Overloads taking
    /// an index move the cursor there first.
    /// </summary>
    public class HexEncoder
    {
        /// <summary>
        /// Either the caller's own array or a new zero-filled one. It is never replaced, so Length
        /// never changes.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// The next position to write. ScanTo and the index overloads can set it anywhere, even
        /// past the end; the error only comes on the next write.
        /// </summary>
        private int _index;

        /// <summary>
        /// The caller's array is not copied, so every write lands in it directly and ToArray(false)
        /// returns that same array.
        /// </summary>
        public HexEncoder(byte[] buffer)
        {
            _buffer = buffer;
            _index = 0;
        }

        /// <summary>
        /// The new array starts as zero bytes, not '0' characters, so any position that is never
        /// written stays 0.
        /// </summary>
        public HexEncoder(int length)
        {
            _buffer = new byte[length];
            _index = 0;
        }

        public int Length
        {
            get { return _buffer.Length; }
        }

        /// <summary>
        /// Count is the cursor position, not the highest byte written, so it drops after ScanTo
        /// moves backwards. ToArray(true) and CopyTo take only the first Count bytes.
        /// </summary>
        public int Count
        {
            get { return _index; }
        }

        public byte[] ToArray(bool copy)
        {
            // With copy false the whole buffer is returned, including any unwritten tail, and it
            // stays shared with the encoder.
            if (!copy) return _buffer;

            // Exactly Count bytes are copied. If the cursor was moved forward over unwritten
            // positions, those come back as whatever the buffer held there.
            var arr = new byte[Count];
            Array.Copy(_buffer, arr, Count);
            return arr;
        }

        public void CopyTo(byte[] destArray)
        {
            // The check runs before copying, so a destination that is too small is left untouched.
            // A larger one keeps its bytes after position Count.
            if (destArray.Length < Count) throw new Exception("Destination array is not large enough");
            Array.Copy(_buffer, destArray, Count);
        }

        public void ScanTo(int index)
        {
            // There is no bounds check. Moving back and writing again overwrites earlier fields.
            _index = index;
        }

        public void AddRaw(int index, byte value)
        {
            _index = index;
            AddRaw(value);
        }

        public void AddRaw(byte value)
        {
            // The byte is stored unchanged and takes one position; it is not turned into hex.
            _buffer[_index++] = value;
        }

        public void Add(int index, string value)
        {
            _index = index;
            Add(value);
        }

        /// <summary>
        /// The text is written as plain ASCII with no length or terminator, so the reader must
        /// already know its length. Characters outside ASCII are written as '?'.
        /// </summary>
        public void Add(string value)
        {
            // If the text does not fit in the rest of the buffer, CopyTo throws before the cursor
            // moves, so nothing is written. A null string throws in GetBytes.
            var bytes = Encoding.ASCII.GetBytes(value);
            bytes.CopyTo(_buffer, _index);
            _index += bytes.Length;
        }

        public void Add(int index, DateTimeOffset value)
        {
            _index = index;
            Add(value);
        }

        public void Add(DateTimeOffset value)
        {
            // Stored as DateTime.ToBinary of the UTC time, which GetDateTimeOffset reads back as
            // UTC.
            value = value.ToUniversalTime();
            Add(value.UtcDateTime.ToBinary());
        }

        public void Add(int index, TimeSpan value)
        {
            _index = index;
            Add(value);
        }

        public void Add(TimeSpan value)
        {
            // Ticks are 100 ns units, so one second is 10,000,000 ticks and is written as
            // "0000000000989680".
            Add(value.Ticks);
        }

        public void Add(int index, bool value)
        {
            _index = index;
            Add(value);
        }

        public void Add(bool value)
        {
            // This writes one character, not two, which matches GetBool reading a single byte.
            _buffer[_index++] = Encode(value);
        }

        public void AddNibble(int index, byte value)
        {
            _index = index;
            AddNibble(value);
        }

        public void AddNibble(byte value)
        {
            // Only the low 4 bits are written, so 0x3C gives "C" and its high nibble is lost.
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, byte value)
        {
            _index = index;
            Add(value);
        }

        public void Add(byte value)
        {
            // The byte widens to int without a sign, so 0x7F gives '7' then 'F'.
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, ushort value)
        {
            _index = index;
            Add(value);
        }

        public void Add(ushort value)
        {
            // A ushort widens without a sign, so 65535 gives "FFFF".
            _buffer[_index++] = Encode(value, 12);
            _buffer[_index++] = Encode(value, 8);
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, short value)
        {
            _index = index;
            Add(value);
        }

        /// <summary>
        /// Widening to int sign-extends, but only the low 16 bits are emitted, so -2 becomes
        /// "FFFE".
        /// </summary>
        public void Add(short value)
        {
            _buffer[_index++] = Encode(value, 12);
            _buffer[_index++] = Encode(value, 8);
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, uint value)
        {
            _index = index;
            Add(value);
        }

        public void Add(uint value)
        {
            // After widening to long the value is never negative, so 0x80000000 becomes
            // "80000000".
            _buffer[_index++] = Encode(value, 28);
            _buffer[_index++] = Encode(value, 24);
            _buffer[_index++] = Encode(value, 20);
            _buffer[_index++] = Encode(value, 16);
            _buffer[_index++] = Encode(value, 12);
            _buffer[_index++] = Encode(value, 8);
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, int value)
        {
            _index = index;
            Add(value);
        }

        public void Add(int value)
        {
            // The right shift copies the sign bit into the top, but Encode keeps only one nibble,
            // so -1 gives "FFFFFFFF" and int.MinValue gives "80000000".
            _buffer[_index++] = Encode(value, 28);
            _buffer[_index++] = Encode(value, 24);
            _buffer[_index++] = Encode(value, 20);
            _buffer[_index++] = Encode(value, 16);
            _buffer[_index++] = Encode(value, 12);
            _buffer[_index++] = Encode(value, 8);
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, long value)
        {
            _index = index;
            Add(value);
        }

        public void Add(long value)
        {
            // The long overload of Encode is used here, because an int shift count is masked to 5
            // bits and could not reach 32 to 60.
            _buffer[_index++] = Encode(value, 60);
            _buffer[_index++] = Encode(value, 56);
            _buffer[_index++] = Encode(value, 52);
            _buffer[_index++] = Encode(value, 48);
            _buffer[_index++] = Encode(value, 44);
            _buffer[_index++] = Encode(value, 40);
            _buffer[_index++] = Encode(value, 36);
            _buffer[_index++] = Encode(value, 32);
            _buffer[_index++] = Encode(value, 28);
            _buffer[_index++] = Encode(value, 24);
            _buffer[_index++] = Encode(value, 20);
            _buffer[_index++] = Encode(value, 16);
            _buffer[_index++] = Encode(value, 12);
            _buffer[_index++] = Encode(value, 8);
            _buffer[_index++] = Encode(value, 4);
            _buffer[_index++] = Encode(value, 0);
        }

        public void Add(int index, ulong value)
        {
            _index = index;
            Add(value);
        }

        public void Add(ulong value)
        {
            // The cast keeps all 64 bits. The nibble mask in Encode discards any sign fill from
            // the shift, so ulong.MaxValue becomes sixteen 'F's.
            _buffer[_index++] = Encode((long)value, 60);
            _buffer[_index++] = Encode((long)value, 56);
            _buffer[_index++] = Encode((long)value, 52);
            _buffer[_index++] = Encode((long)value, 48);
            _buffer[_index++] = Encode((long)value, 44);
            _buffer[_index++] = Encode((long)value, 40);
            _buffer[_index++] = Encode((long)value, 36);
            _buffer[_index++] = Encode((long)value, 32);
            _buffer[_index++] = Encode((long)value, 28);
            _buffer[_index++] = Encode((long)value, 24);
            _buffer[_index++] = Encode((long)value, 20);
            _buffer[_index++] = Encode((long)value, 16);
            _buffer[_index++] = Encode((long)value, 12);
            _buffer[_index++] = Encode((long)value, 8);
            _buffer[_index++] = Encode((long)value, 4);
            _buffer[_index++] = Encode((long)value, 0);
        }

        public void Add(int index, float value)
        {
            _index = index;
            Add(value);
        }

        public void Add(float value)
        {
            // The float's bits are written, not its numeric value, so 1.0f becomes "3F800000".
            Add(ToInt(value));
        }

        public void Add(int index, double value)
        {
            _index = index;
            Add(value);
        }

        public void Add(double value)
        {
            // The IEEE 754 bits are written, so -2.0 gives "C000000000000000".
            Add(BitConverter.DoubleToInt64Bits(value));
        }

        public static unsafe int ToInt(float value)
        {
            // The four bytes of the float are read back as an int with no conversion. For example,
            // -0.0f keeps its sign bit and gives "80000000".
            return *((int*)&value);
        }

        /// <summary>
        /// Always uppercase. DecodeBool also accepts lowercase.
        /// </summary>
        public static byte Encode(bool value)
        {
            if (value) return (byte)'Y';
            return (byte)'N';
        }

        public static byte Encode(long value, int shift)
        {
            // For a long the shift count is masked to 6 bits, so every shift used here, from 0 to
            // 60, is exact. For example, 0x1234 with shift 8 gives 0x12, and the mask then leaves
            // 2.
            value >>= shift;
            // After masking the value is 0..15, so the default case is never reached.
            value &= 0x00000000000000000F;
            switch (value)
            {
                case 0x00L: return (byte)'0';
                case 0x01L: return (byte)'1';
                case 0x02L: return (byte)'2';
                case 0x03L: return (byte)'3';
                case 0x04L: return (byte)'4';
                case 0x05L: return (byte)'5';
                case 0x06L: return (byte)'6';
                case 0x07L: return (byte)'7';
                case 0x08L: return (byte)'8';
                case 0x09L: return (byte)'9';
                case 0x0AL: return (byte)'A';
                case 0x0BL: return (byte)'B';
                case 0x0CL: return (byte)'C';
                case 0x0DL: return (byte)'D';
                case 0x0EL: return (byte)'E';
                case 0x0FL: return (byte)'F';
                default:
                    throw new ArgumentException("Invalid value to encode into hexadecimal.");
            }
        }

        /// <summary>
        /// For an int the shift count is masked to 5 bits, so this overload is used only with
        /// shifts up to 28. For example, 0xABCD with shift 4 gives 0xABC, and the mask leaves 0xC,
        /// which is written as 'C'.
        /// </summary>
        public static byte Encode(int value, int shift)
        {
            value >>= shift;
            value &= 0x0000000F;
            switch (value)
            {
                case 0x00: return (byte)'0';
                case 0x01: return (byte)'1';
                case 0x02: return (byte)'2';
                case 0x03: return (byte)'3';
                case 0x04: return (byte)'4';
                case 0x05: return (byte)'5';
                case 0x06: return (byte)'6';
                case 0x07: return (byte)'7';
                case 0x08: return (byte)'8';
                case 0x09: return (byte)'9';
                case 0x0A: return (byte)'A';
                case 0x0B: return (byte)'B';
                case 0x0C: return (byte)'C';
                case 0x0D: return (byte)'D';
                case 0x0E: return (byte)'E';
                case 0x0F: return (byte)'F';
                default:
                    throw new ArgumentException("Invalid value to encode into hexadecimal.");
            }
        }
    }
}
