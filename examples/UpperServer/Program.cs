/*
 * Runs a TCP login server on the port given as the first argument and accepts any user whose
 * "name:password" matches one of the later arguments. The acceptor hands each new client to the
 * processor, which calls FuncUserLogin and FuncGetUpperServiceInfo and prints each authorized
 * connection. Pressing Enter stops the acceptor.
 */
using System;
using Qualero.LineGene.Communications;
using Qualero.LineGene.Models;

namespace Qualero.LineGene.Examples.UpperServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			// args[0] must parse as an int, or int.Parse throws before anything starts.
			TcpAcceptor acceptor = new TcpAcceptor(int.Parse(args[0]));
			UnauthorizedConnectionProcessor processor = new UnauthorizedConnectionProcessor();
			processor.FuncUserLogin = delegate(UserLoginToken token)
			{
				// The matching argument's index becomes the UserID, so for "9000 bob:pw" bob gets
				// UserID 1.
				for (int i = 1; i < args.Length; i++)
				{
					if (args[i] == token.UserName + ":" + token.Password)
					{
						UserSet userSet = new UserSet
						{
							UserInfo = new UserInfo
							{
								UserID = i,
								UserName = token.UserName
							}
						};
						return new UserLoginResult(UserLoginResults.Success, userSet);
					}
				}
				return new UserLoginResult(UserLoginResults.Failed, null);
			};
			processor.FuncGetUpperServiceInfo = (UpperConnection conn) => new UpperServiceInfo
			{
				HostAddress = conn.HostAddress
			};
			processor.ConnectionAuthorized += delegate(object sender, ConnectionAuthorizedEventArgs e)
			{
				Console.WriteLine("authorized: {0} (UserID {1}), plate type {2}, from {3}", e.Connection.UserName, e.Connection.UserID, e.Connection.PlateType, e.Connection.RemoteAddress);
			};
			acceptor.ConnectionEstablished += delegate(object sender, ConnectionEstablishedEventArgs e)
			{
				processor.AddUnauthorizedConnection(e.Client);
			};
			acceptor.Start();
			Console.ReadLine();
			acceptor.Stop();
		}
	}
}
