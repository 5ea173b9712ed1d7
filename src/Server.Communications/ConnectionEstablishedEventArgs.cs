/*
 * Event data handing a newly accepted TcpClient from TcpAcceptor to its subscribers.
 */
using System;
using System.Net.Sockets;
namespace Qualero.LineGene.Communications
{
	public class ConnectionEstablishedEventArgs : EventArgs
	{
		public readonly TcpClient Client;

		public ConnectionEstablishedEventArgs(TcpClient client)
		{
			this.Client = client;
		}
	}
}
