/*
 * Reads a stream on a thread-pool work item and passes each chunk to the decoder. Complete packets
 * are queued in a list, and locking that list shares it safely with consumers. PacketReceived
 * fires after each read that yielded packets, and consumers then pull the matching packets with
 * ReadReceivedPackets. Reading ends when the remote closes the stream or an exception occurs, and
 * both cases are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Communications;

namespace Qualero.LineGene.Commons
{
	public class DataReceiver
	{
		private ILogger _logger;

		private PacketDecoder _decoder;

		private List<Packet> _packets = new List<Packet>();

		private byte[] _buffer = new byte[4096];

		public event EventHandler PacketReceived;

		public DataReceiver(ILogger logger, PacketDecoder decoder)
		{
			this._logger = logger;
			this._decoder = decoder;
		}

		public void Start(Stream stream)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.DoReceive), stream);
		}

		/// <summary>
		/// Returns a new list of the matching packets. If peek is true, they stay queued for later
		/// calls; otherwise they are removed from the queue.
		/// </summary>
		public IEnumerable<Packet> ReadReceivedPackets(Func<Packet, bool> predicate, bool peek)
		{
			lock (this._packets)
			{
				List<Packet> packets = this._packets.Where(predicate).ToList();
				if (!peek)
				{
					this._packets.RemoveAll((Packet x) => packets.Contains(x));
				}
				return packets;
			}
		}

		/// <summary>
		/// An async void method has no task to carry exceptions, so every failure must be caught
		/// and logged inside it.
		/// </summary>
		private async void DoReceive(object state)
		{
			try
			{
				Stream stream = (Stream)state;
				int count;
				// A read of 0 means the remote closed the stream. Reusing _buffer is fine because
				// the decoder copies the first count bytes into its own list.
				while ((count = await stream.ReadAsync(this._buffer, 0, this._buffer.Length)) > 0)
				{
					List<Packet> packets = this._decoder.Decode(this._buffer, count);
					lock (this._packets)
					{
						this._packets.AddRange(packets);
					}
					if (packets.Count > 0 && this.PacketReceived != null)
					{
						this.PacketReceived(this, EventArgs.Empty);
					}
				}
				this._logger.Info("connection closed by remote.");
			}
			catch (Exception ex)
			{
				this._logger.Error(ex);
			}
		}
	}
}
