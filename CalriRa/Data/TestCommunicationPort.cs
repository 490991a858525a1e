/*
 * Imitates a port by producing a fixed synthetic packet every 0.1 s once Open has started its
 * stopwatch. No packet is made on a timer: BytesToRead and Read each check the elapsed time and
 * queue a new packet when the interval has passed. Write and Flush discard everything.
 */
using System;
using System.Diagnostics;
using CalriRa.Collections;

namespace CalriRa.Data
{
	public class TestCommunicationPort
	{
		private readonly string _portName;
		public readonly TimeSpan PacketTiming = TimeSpan.FromSeconds(0.1);
		private readonly Stopwatch _stopWatch = new Stopwatch();
		private readonly MultithreadedQueue<HexEncoder> _txPackets = new MultithreadedQueue<HexEncoder>(2);

		public TestCommunicationPort(string portName)
		{
			_portName = portName;
		}

		private void MakePacketIfNeeded()
		{
			if (IsOpen)
			{
				if (_stopWatch.Elapsed >= PacketTiming)
				{
					_stopWatch.Restart();
					_txPackets.Enqueue(CreatePacket());
				}
			}
		}

		private HexEncoder CreatePacket()
		{
			const int numInputs = 8;
			const ushort samples = 500;

			var packet = new HexEncoder(32768);

			// prefix
			packet.AddRaw((byte)'S');

			// selected inputs = true
			for (var i = 0; i < numInputs; i++)
			{
				packet.Add(true);
			}

			// mcu average
			for (var i = 0; i < numInputs; i++)
			{
				packet.Add((ushort)1);
			}

			packet.Add((ushort)1);

			// window size
			packet.Add(samples);

			packet.Add((ushort)1);

			packet.Add((ushort)1);

			packet.Add((ushort)100);

			// sample data for each input
			for (var i = 0; i < numInputs; i++)
			{
				for (var j = 0; j < samples; j++)
				{
					// Input i's sample j holds i*1000+j, so input 2's eighth sample is 2007.
					var value = (uint)(i * 1000 + j);
					packet.Add(value);
				}
			}

			// suffix
			packet.AddRaw((byte)'\n');

			return packet;
		}

		public void Write(byte[] data, int offset, int count)
		{

		}

		public void Flush()
		{

		}

		public int BytesToRead
		{
			get
			{
				MakePacketIfNeeded();
				HexEncoder encoder;
				if (_txPackets.TryPeek(out encoder))
					return encoder.Count;
				return 0;
			}
		}

		/// <summary>
		/// Nothing stops the stopwatch, so the port stays open once Open is called.
		/// </summary>
		public bool IsOpen => _stopWatch.IsRunning;

		public int Read(byte[] buffer, int offset, int count)
		{
			MakePacketIfNeeded();
			HexEncoder encoder;
			if (!_txPackets.TryDequeue(out encoder))
			{
				return 0;
			}
			// The packet is already dequeued, so a buffer smaller than the packet loses it;
			// callers should read with a count of at least BytesToRead.
			if (encoder.Count > count)
			{
				return 0;
			}
			Array.Copy(encoder.ToArray(false), 0, buffer, offset, encoder.Count);
			return encoder.Count;
		}

		public void Open()
		{
			_stopWatch.Start();
		}
	}
}
