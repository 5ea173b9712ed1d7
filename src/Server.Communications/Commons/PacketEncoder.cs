/*
 * Builds frames in the layout the decoder reads: the body length in _lengthSize little-endian
 * bytes, the command byte, then the body.
 */
using System;
using Qualero.LineGene.Communications;

namespace Qualero.LineGene.Commons
{
	public class PacketEncoder
	{
		private int _lengthSize;

		public PacketEncoder(int lengthSize)
		{
			this._lengthSize = lengthSize;
		}

		public byte[] Encode(Packet packet)
		{
			byte[] data = new byte[this._lengthSize + 1 + packet.Body.Length];
			for (int i = 0; i < this._lengthSize; i++)
			{
				// With a header size of 4, a body length of 300 is written as 44,1,0,0.
				data[i] = (byte)(packet.Body.Length >> (8 * i));
			}
			data[this._lengthSize] = (byte)packet.Command;
			Array.Copy(packet.Body, 0, data, this._lengthSize + 1, packet.Body.Length);
			return data;
		}
	}
}
