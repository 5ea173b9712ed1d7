/*
 * Wraps a received Packet for event handlers, and uses a command '\0' packet to mark data that did
 * not decode.
 */
using System;
namespace Qualero.LineGene.Communications
{
	public class PacketReceivedEventArgs : EventArgs
	{
		public readonly Packet Packet;

		public bool IsValid
		{
			get
			{
				return this.Packet.Command != 0;
			}
		}

		public PacketReceivedEventArgs(Packet packet)
		{
			this.Packet = packet;
		}

		/// <summary>
		/// Builds a packet with command '\0', so IsValid reports false for these arguments.
		/// </summary>
		public PacketReceivedEventArgs(byte[] invalidData)
		{
			this.Packet = new Packet('\0', invalidData);
		}
	}
}
