using System;
using CalriRa.Collections;

namespace CalriRa.Data
{
	public class PacketReader
	{
		private readonly byte _prefix;
		private readonly byte _suffix;
		private readonly byte[] _buffer;
		private int _bufferIndex;
		private readonly MultithreadedQueue<HexDecoder> _packets;
		private bool _started;
		private readonly int _maxPendingPackets;

		/// <param name="maxPacketSize">Maximum packet size the reader will store.</param>
		/// <param name="maxPendingPackets">Maximum packets to store in memory waiting to be read passed which lead to old pending packets being dropped first.</param>
		public PacketReader(int maxPacketSize, int maxPendingPackets, byte prefix, byte suffix)
		{
			_maxPendingPackets = maxPendingPackets;
			_prefix = prefix;
			_suffix = suffix;
			_buffer = new byte[maxPacketSize];
			_bufferIndex = 0;
			_packets = new MultithreadedQueue<HexDecoder>(maxPendingPackets);
		}

		public void Add(byte[] data)
		{
			Add(data, 0, data.Length);
		}

		public void Add(byte[] data, int offset, int length)
		{
			if (length + offset > data.Length)
				throw new ArgumentException("Invalid length or offset value");

			for (var i = offset; i < offset + length; i++)
			{
				var d = data[i];
				if (_started)
				{
					_buffer[_bufferIndex++] = d;
					// The suffix is stored as part of the packet.
					if (d == _suffix)
					{
						var newPacket = new byte[_bufferIndex];
						for (var j = 0; j < newPacket.Length; j++)
						{
							newPacket[j] = _buffer[j];
						}
						_packets.Enqueue(new HexDecoder(newPacket));
						_started = false;
						_bufferIndex = 0;
					}
				}
				else if (d == _prefix)
				{
					_bufferIndex = 1;
					_buffer[0] = d;
					_started = true;
				}
				// A packet that fills the buffer without reaching a suffix is thrown away, and the
				// reader waits for the next prefix.
				if (_bufferIndex >= _buffer.Length)
				{
					_bufferIndex = 0;
					_started = false;
				}
			}
		}

		public void Clear()
		{
			// Any half-received packet is dropped too, and the reader waits for a new prefix.
			_packets.Clear();
			_bufferIndex = 0;
			_started = false;
		}

		public int Count => _packets.Count;

		public bool TryGetPacket(out HexDecoder packet)
		{
			return _packets.TryDequeue(out packet);
		}
	}
}
