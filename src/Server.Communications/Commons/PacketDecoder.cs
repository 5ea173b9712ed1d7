/*
 * Rebuilds frames from byte chunks that may split frames or join several together. Bytes collect
 * in a buffer that is kept across calls. Each complete frame (a little-endian length, one command
 * byte, then the body) is cut out and returned as a packet. A partial frame stays buffered until a
 * later call completes it.
 */
using System.Collections.Generic;
using System.Linq;
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Communications;

namespace Qualero.LineGene.Commons
{
	public class PacketDecoder
	{
		private ILogger _logger;

		private int _lengthSize;

		private List<byte> _buffer = new List<byte>();

		public PacketDecoder(ILogger logger, int lengthSize)
		{
			this._logger = logger;
			this._lengthSize = lengthSize;
		}

		public List<Packet> Decode(byte[] data, int count)
		{
			List<Packet> packets = new List<Packet>();
			this._buffer.AddRange(data.Take(count));
			// The loop needs more than the header length, so at least the length bytes and the
			// command byte are present.
			while (this._buffer.Count > this._lengthSize)
			{
				int length = 0;
				for (int i = 0; i < this._lengthSize; i++)
				{
					// Little-endian: with a header size of 4, the bytes 2,0,0,0 give a length of
					// 2, so the frame takes 4+1+2=7 bytes.
					length |= this._buffer[i] << (8 * i);
				}
				int frameSize = this._lengthSize + 1 + length;
				if (this._buffer.Count < frameSize)
				{
					break;
				}
				Packet packet = new Packet((char)this._buffer[this._lengthSize], this._buffer.GetRange(this._lengthSize + 1, length).ToArray());
				this._buffer.RemoveRange(0, frameSize);
				this._logger.Info("packet '{0}' received, {1} bytes.", packet.Command, packet.Body.Length);
				packets.Add(packet);
			}
			return packets;
		}
	}
}
