/*
 * Event data carrying the UpperConnection that passed login and left the unauthorized pool.
 */
using System;
namespace Qualero.LineGene.Communications
{
	public class ConnectionAuthorizedEventArgs : EventArgs
	{
		public readonly UpperConnection Connection;

		public ConnectionAuthorizedEventArgs(UpperConnection connection)
		{
			this.Connection = connection;
		}
	}
}
