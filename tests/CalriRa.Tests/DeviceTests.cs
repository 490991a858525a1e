/*
 * Tests that device requests come out as the expected ASCII text, that a reply read from the test
 * port frames into one packet with the expected fields, that hex fields survive an encode and
 * decode round trip, and that PacketReader frames byte streams into packets. The packet tests show
 * how PacketReader's arguments behave: a buffer length, a limit on pending packets, a prefix byte
 * and a suffix byte.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using CalriRa.Data;
using Xunit;

namespace CalriRa.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void RequestHoldsInputsAndSettingsAsUpperCaseHex()
        {
            var mcu = new MCUSettings();
            mcu.SelectedInputs[1] = false;
            mcu.Averages = 0xABCD;
            mcu.WindowSize = 1000;
            mcu.LedStart = 200;
            mcu.LedStop = 256;

            // The request is S, then one Y or N per input (input 1 is N), then Averages ABCD,
            // window 1000 as 03E8, start 200 as 00C8 and stop 256 as 0100, then a newline.
            Assert.Equal("SYNYYYYYYABCD03E800C80100\n", Encoding.ASCII.GetString(mcu.ToArray()));

            // A stop past the window is moved to just after the start before the request is built.
            mcu.WindowSize = 100;
            mcu.LedStart = 50;
            mcu.LedStop = 200;
            // Window 100 is 0064 and start 50 is 0032; the stop of 200 becomes 51, written as
            // 0033.
            Assert.Equal("SYNYYYYYYABCD006400320033\n", Encoding.ASCII.GetString(mcu.ToArray()));
        }

        [Fact]
        public void TestDeviceReplyDecodesAsOnePacket()
        {
            var port = new CommunicationPort(CommunicationPort.TestPortName);
            port.Open();
            var waited = Stopwatch.StartNew();
            // The loop waits at most five seconds for the port to report bytes. If none arrive,
            // data is empty and the TryGetPacket assert fails instead of the test hanging.
            while (port.BytesToRead == 0 && waited.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(1);
            }
            var data = new byte[port.BytesToRead];
            var read = port.Read(data, 0, data.Length);

            // 83 and 10 are the ASCII codes of 'S' and the newline, the same framing the requests
            // use.
            var reader = new PacketReader(262202, 4, 83, 10);
            reader.Add(data, 0, read);
            Assert.True(reader.TryGetPacket(out var packet));
            Assert.False(reader.TryGetPacket(out _));

            // Read in the order DataProcessor.Add reads a packet.
            Assert.Equal(83, packet.GetRaw());
            // All eight inputs report Y. Eight ushort fields are then skipped, and five more
            // follow. The second of those five is 500, which matches the 500 samples read per
            // input below.
            for (var i = 0; i < 8; i++)
            {
                Assert.True(packet.GetBool());
            }
            for (var i = 0; i < 8; i++)
            {
                packet.GetUShort();
            }
            packet.GetUShort();
            Assert.Equal(500, packet.GetUShort());
            packet.GetUShort();
            packet.GetUShort();
            packet.GetUShort();
            for (var i = 0; i < 8; i++)
            {
                for (var j = 0; j < 500; j++)
                {
                    // Sample j of input i holds i * 1000 + j, so input 2, sample 7 holds 2007.
                    Assert.Equal((uint)(i * 1000 + j), packet.GetUInt());
                }
            }
            Assert.Equal((byte)'\n', packet.GetRaw());
        }

        [Fact]
        public void DeviceListOffersTheTestDevice()
        {
            Assert.Contains(CommunicationPort.TestPortName, DataInterface.GetAvailablePorts());
        }

        [Fact]
        public void HexFieldsRoundTripAndDecodeBothCases()
        {
            var encoder = new HexEncoder(128);
            encoder.Add((byte)0x7F);
            encoder.Add((ushort)0xBEEF);
            encoder.Add((short)-2);
            encoder.Add(0x80000000u);
            encoder.Add(-123456789);
            encoder.Add(long.MinValue + 5);
            encoder.Add(ulong.MaxValue);
            encoder.Add(1.5f);
            encoder.Add(-2.25);
            encoder.Add(false);

            var decoder = new HexDecoder(encoder.ToArray(true));
            Assert.Equal(0x7F, decoder.GetByte());
            Assert.Equal(0xBEEF, decoder.GetUShort());
            Assert.Equal(-2, decoder.GetShort());
            Assert.Equal(2147483648u, decoder.GetUInt());
            Assert.Equal(-123456789, decoder.GetInt());
            Assert.Equal(long.MinValue + 5, decoder.GetLong());
            Assert.Equal(ulong.MaxValue, decoder.GetULong());
            Assert.Equal(1.5f, decoder.GetFloat());
            Assert.Equal(-2.25, decoder.GetDouble());
            Assert.False(decoder.GetBool());
            Assert.False(decoder.DataAvailable);

            // The byte takes 2 characters and the ushort takes 4, so offset 6 starts at the short.
            // The short -2 appears as its two's complement FFFE, followed by 80000000, both in
            // upper case.
            Assert.Equal("FFFE80000000", Encoding.ASCII.GetString(encoder.ToArray(true), 6, 12));

            // Lower-case hex digits decode, and y and n decode as true and false.
            var lower = new HexDecoder(Encoding.ASCII.GetBytes("beefyn"));
            Assert.Equal(0xBEEF, lower.GetUShort());
            Assert.True(lower.GetBool());
            Assert.False(lower.GetBool());

            // G is not a hex digit, and T is neither Y nor N, so each throws.
            Assert.Throws<ArgumentException>(() => new HexDecoder(Encoding.ASCII.GetBytes("12G4")).GetUShort());
            Assert.Throws<ArgumentException>(() => new HexDecoder(Encoding.ASCII.GetBytes("T")).GetBool());
        }

        [Fact]
        public void PacketReaderFramesPackets()
        {
            var reader = new PacketReader(8, 2, (byte)'S', (byte)'\n');

            // Noise before the prefix is skipped, and a packet split over two reads comes out whole.
            reader.Add(Encoding.ASCII.GetBytes("xxSAB"));
            Assert.Equal(0, reader.Count);
            reader.Add(Encoding.ASCII.GetBytes("C\n"));
            Assert.True(reader.TryGetPacket(out var packet));
            Assert.Equal("SABC\n", Encoding.ASCII.GetString(packet.ToArray(false)));

            // A run that fills the buffer with no suffix is dropped; the reader waits for a new prefix.
            reader.Add(Encoding.ASCII.GetBytes("S1234567X\nS1\n"));
            Assert.True(reader.TryGetPacket(out packet));
            Assert.Equal("S1\n", Encoding.ASCII.GetString(packet.ToArray(false)));
            Assert.False(reader.TryGetPacket(out _));

            // Past the pending limit the oldest packet goes first.
            reader.Add(Encoding.ASCII.GetBytes("Sa\nSb\nSc\n"));
            // With a pending limit of 2, Sa is discarded when Sc arrives.
            Assert.Equal(2, reader.Count);
            reader.TryGetPacket(out packet);
            Assert.Equal("Sb\n", Encoding.ASCII.GetString(packet.ToArray(false)));
        }
    }
}
