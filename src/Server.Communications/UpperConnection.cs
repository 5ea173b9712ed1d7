/*
 * A server-side TCP connection that decodes incoming bytes into packets and raises each one again
 * through its own PacketReceived event. It also carries per-session data: the login identity and
 * PlateType that UnauthorizedConnectionProcessor writes during login, and a free-form item cache.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Qualero.LineGene.Commons;
using Qualero.LineGene.Commons.Log;
using System.Collections.Generic;

namespace Qualero.LineGene.Communications
{
	public class UpperConnection : AbstractTcpConnection
	{
		private static ILogger logger = LogManager.GetCurrentClassLogger();

		public string RemoteAddress
		{
			get
			{
				// Returns only the IP text of the remote endpoint, without the port.
				return ((IPEndPoint)base.Client.Client.RemoteEndPoint).Address.ToString();
			}
		}

		public string HostAddress
		{
			get
			{
				return ((IPEndPoint)base.Client.Client.LocalEndPoint).Address.ToString();
			}
		}

		public string UserName
		{
			get;
			set;
		}

		public int UserID
		{
			get;
			set;
		}

		public DateTime UserLoginTime
		{
			get;
			set;
		}

		public int PlateType
		{
			get;
			set;
		}

		/// <summary>
		/// Created in the constructor for each connection, so CahcedItems is never null.
		/// </summary>
		private Dictionary<string, object> _cachedItems;

		public Dictionary<string, object> CahcedItems
		{
			get
			{
				return this._cachedItems;
			}
		}

		public UpperConnection(TcpClient client)
		{
			this._cachedItems = new Dictionary<string, object>();
			base.Receiver = new DataReceiver(UpperConnection.logger, new PacketDecoder(UpperConnection.logger, 4));
			base.Encoder = new PacketEncoder(4);
			base.BindClient(client);
			base.Receiver.PacketReceived += new EventHandler(this.Receiver_PacketReceived);
		}

		public override ILogger GetLogger()
		{
			return UpperConnection.logger;
		}

		private void Receiver_PacketReceived(object sender, EventArgs e)
		{
			// Reads every packet the receiver returns, since the predicate accepts all, and raises
			// one PacketReceived per packet in the order returned.
			foreach (Packet packet in base.Receiver.ReadReceivedPackets((Packet x) => true, false))
			{
				this.PacketReceived(this, new PacketReceivedEventArgs(packet));
			}
		}

		public event EventHandler<PacketReceivedEventArgs> PacketReceived;
	}
}
