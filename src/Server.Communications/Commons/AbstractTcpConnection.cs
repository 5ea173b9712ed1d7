/*
 * Base class for TCP connections. A subclass sets Receiver and Encoder and then calls BindClient,
 * which starts reading from the client's stream. Send encodes a packet and writes it under a lock,
 * so frames from concurrent senders never interleave.
 */
using System.Net.Sockets;
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Communications;

namespace Qualero.LineGene.Commons
{
	public abstract class AbstractTcpConnection
	{
		private object _sendLock = new object();

		public TcpClient Client
		{
			get;
			private set;
		}

		protected DataReceiver Receiver
		{
			get;
			set;
		}

		protected PacketEncoder Encoder
		{
			get;
			set;
		}

		protected void BindClient(TcpClient client)
		{
			this.Client = client;
			// Receiver must already be set here, or this line throws a NullReferenceException.
			this.Receiver.Start(client.GetStream());
		}

		public abstract ILogger GetLogger();

		public void Send(Packet packet)
		{
			byte[] data = this.Encoder.Encode(packet);
			lock (this._sendLock)
			{
				this.Client.GetStream().Write(data, 0, data.Length);
			}
		}

		public void Close()
		{
			this.GetLogger().Info("close connection:" + this.Client.Client.RemoteEndPoint.ToString());
			this.Client.Close();
		}
	}
}
