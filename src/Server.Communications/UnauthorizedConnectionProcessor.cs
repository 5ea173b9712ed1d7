/*
 * Holds newly accepted connections until they log in, and answers the few commands handled before
 * authorization. Each connection is stored with the tick count of its arrival, and adding a
 * TcpClient first closes and drops entries older than 30 seconds. Packets arrive through
 * conn_PacketReceived and are dispatched by command character to thread-pool work items. A
 * successful login detaches the connection and raises ConnectionAuthorized. FuncUserLogin must be
 * assigned before then, while FuncGetUpperServiceInfo is optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Qualero.LineGene.Commons;
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Models;
using Qualero.LineGene.Models.Serialization;

namespace Qualero.LineGene.Communications
{
	public class UnauthorizedConnectionProcessor
	{
		/// <summary>
		/// Maps each pending connection to Environment.TickCount at insertion, and doubles as the
		/// lock object for every access.
		/// </summary>
		private Dictionary<UpperConnection, int> _conns = new Dictionary<UpperConnection, int>();

		public Func<UserLoginToken, UserLoginResult> FuncUserLogin;

		public Func<UpperConnection, UpperServiceInfo> FuncGetUpperServiceInfo;

		public event EventHandler<ConnectionAuthorizedEventArgs> ConnectionAuthorized;

		public void AddUnauthorizedConnection(TcpClient client)
		{
			lock (this._conns)
			{
				// Example: an entry added at tick 1000 is purged once TickCount exceeds 31000,
				// that is, after more than 30 seconds without logging in.
				foreach (KeyValuePair<UpperConnection, int> stale in (from x in this._conns
				where Environment.TickCount - x.Value > 30000
				select x).ToList())
				{
					this._conns.Remove(stale.Key);
					stale.Key.Close();
				}
				UpperConnection conn = new UpperConnection(client);
				this._conns.Add(conn, Environment.TickCount);
				conn.PacketReceived += new EventHandler<PacketReceivedEventArgs>(this.conn_PacketReceived);
			}
		}

		/// <summary>
		/// Unlike the TcpClient overload, this one purges nothing, and Dictionary.Add throws if the
		/// connection is already pending.
		/// </summary>
		public void AddUnauthorizedConnection(UpperConnection conn)
		{
			lock (this._conns)
			{
				this._conns.Add(conn, Environment.TickCount);
				conn.PacketReceived += new EventHandler<PacketReceivedEventArgs>(this.conn_PacketReceived);
			}
		}

		protected virtual void OnConnectionAuthorized(UpperConnection connection)
		{
			lock (this._conns)
			{
				// Unsubscribing and removing under the lock stops this processor from handling the
				// connection's later packets; the event is raised only after the lock is released.
				connection.PacketReceived -= new EventHandler<PacketReceivedEventArgs>(this.conn_PacketReceived);
				this._conns.Remove(connection);
			}
			if (this.ConnectionAuthorized != null)
			{
				this.ConnectionAuthorized(this, new ConnectionAuthorizedEventArgs(connection));
			}
		}

		private void conn_PacketReceived(object sender, PacketReceivedEventArgs e)
		{
			UpperCommunicationArgument arg = new UpperCommunicationArgument
			{
				conn = (UpperConnection)sender,
				e = e
			};
			// Queuing keeps login checks and sends off the thread that raised the event; commands
			// other than '0', '8' and 'B' are ignored.
			if (e.Packet.Command == '0')
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.DoUserLogin), arg);
				return;
			}
			if (e.Packet.Command == '8')
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConfirmUpperIsConnected), arg);
				return;
			}
			if (e.Packet.Command == 'B')
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetUpperServiceInfo), arg);
			}
		}

		private void ConfirmUpperIsConnected(object args)
		{
			try
			{
				UpperCommunicationArgument upperCommunicationArgument = (UpperCommunicationArgument)args;
				// Echoes the request's command with a 4-byte integer 1 as the body.
				upperCommunicationArgument.conn.Send(new Packet(upperCommunicationArgument.e.Packet.Command, BitConverter.GetBytes(1)));
			}
			catch (Exception e)
			{
				LogManager.GetCurrentClassLogger().Error(e);
			}
		}

		private void GetUpperServiceInfo(object args)
		{
			try
			{
				UpperCommunicationArgument upperCommunicationArgument = (UpperCommunicationArgument)args;
				UpperServiceInfo upperServiceInfo = null;
				if (this.FuncGetUpperServiceInfo != null)
				{
					upperServiceInfo = this.FuncGetUpperServiceInfo(upperCommunicationArgument.conn);
				}
				// A missing delegate or a null result still sends a default UpperServiceInfo.
				if (upperServiceInfo == null)
				{
					upperServiceInfo = new UpperServiceInfo();
				}
				upperCommunicationArgument.conn.Send(new Packet(upperCommunicationArgument.e.Packet.Command, SerializationHelper.Serialize<UpperServiceInfo>(upperServiceInfo)));
			}
			catch (Exception e)
			{
				LogManager.GetCurrentClassLogger().Error(e);
			}
		}

		protected virtual void DoUserLogin(object args)
		{
			UpperCommunicationArgument upperCommunicationArgument = (UpperCommunicationArgument)args;
			try
			{
				if (this.FuncUserLogin == null)
				{
					throw new ApplicationException("FuncUserLogin cannot be setted.");
				}
				// Body layout read here: bytes 2–5 hold PlateType as an Int32 and bytes 6 onward a
				// serialized UserInfo, while bytes 0–1 are skipped; for example, a 40-byte body
				// yields a 34-byte UserInfo.
				UserInfo userInfo = SerializationHelper.Deserialize<UserInfo>(upperCommunicationArgument.e.Packet.Body.Skip(6).ToArray<byte>());
				upperCommunicationArgument.conn.PlateType = BitConverter.ToInt32(upperCommunicationArgument.e.Packet.Body.Skip(2).Take(4).ToArray<byte>(), 0);
				UserLoginToken userLoginToken = new UserLoginToken
				{
					UserName = userInfo.UserName,
					Password = userInfo.Password,
					Address = upperCommunicationArgument.conn.RemoteAddress
				};
				UserLoginResult userLoginResult = this.FuncUserLogin(userLoginToken);
				// The result is sent whatever its outcome, and only Success copies the identity
				// onto the connection and hands it off.
				upperCommunicationArgument.conn.Send(new Packet(upperCommunicationArgument.e.Packet.Command, SerializationHelper.Serialize<UserLoginResult>(userLoginResult)));
				if (userLoginResult.Result == UserLoginResults.Success)
				{
					upperCommunicationArgument.conn.UserName = userLoginResult.CurrentUserSet.UserInfo.UserName;
					upperCommunicationArgument.conn.UserID = userLoginResult.CurrentUserSet.UserInfo.UserID;
					upperCommunicationArgument.conn.UserLoginTime = DateTime.Now;
					this.OnConnectionAuthorized(upperCommunicationArgument.conn);
				}
			}
			catch (Exception e)
			{
				// Any failure, including an unset FuncUserLogin, is answered with an Exception
				// result, and the connection stays pending.
				ILogger currentClassLogger = LogManager.GetCurrentClassLogger();
				currentClassLogger.Error(e);
				try
				{
					UserLoginResult exceptionResult = new UserLoginResult(UserLoginResults.Exception, null);
					upperCommunicationArgument.conn.Send(new Packet(upperCommunicationArgument.e.Packet.Command, SerializationHelper.Serialize<UserLoginResult>(exceptionResult)));
				}
				catch (Exception e2)
				{
					currentClassLogger.Error(e2);
				}
			}
		}
	}
}
