/*
 * Listens for TCP connections on every local address at ListenPort and hands each accepted client
 * to ConnectionEstablished subscribers. Start creates the listener once and arms an asynchronous
 * accept, and each completed accept raises the event and arms the next one. _listenerLock guards
 * _listener, which is null when stopped, and Start, Stop and the accept callback all share it.
 */
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Services;
using System;
using System.Net;
using System.Net.Sockets;

namespace Qualero.LineGene.Communications
{
	public class TcpAcceptor : IBackgroundService
	{
		private static ILogger log = LogManager.GetCurrentClassLogger();

		private TcpListener _listener;

		private object _listenerLock = new object();

		public readonly int ListenPort;

		public bool IsRunning
		{
			get
			{
				return this._listener != null;
			}
		}

		public event EventHandler ListenerStart;

		public event EventHandler ListenerStop;

		public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;

		public TcpAcceptor(int port)
		{
			this.ListenPort = port;
		}

		public void Start()
		{
			TcpAcceptor.log.Info("listener starting...");
			lock (this._listenerLock)
			{
				// A second Start while running returns here, so no second listener or accept chain
				// is created.
				if (this._listener != null)
				{
					return;
				}
				this._listener = new TcpListener(IPAddress.Any, this.ListenPort);
				this._listener.Start();
			}
			this.OnListenerStart();
			this.DoBeginAcceptTcpClient();
		}

		public void Stop()
		{
			lock (this._listenerLock)
			{
				if (this._listener != null)
				{
					this._listener.Stop();
				}
				this._listener = null;
			}
			this.OnListenerStop();
		}

		protected virtual void OnListenerStart()
		{
			TcpAcceptor.log.Info("listener started.");
			if (this.ListenerStart != null)
			{
				this.ListenerStart(this, EventArgs.Empty);
			}
		}

		protected virtual void OnListenerStop()
		{
			TcpAcceptor.log.Info("listener stop.");
			if (this.ListenerStop != null)
			{
				this.ListenerStop(this, EventArgs.Empty);
			}
		}

		protected virtual void OnConnectionEstablished(TcpClient client)
		{
			TcpAcceptor.log.Info("accept client:" + client.Client.RemoteEndPoint.ToString());
			if (this.ConnectionEstablished != null)
			{
				this.ConnectionEstablished(this, new ConnectionEstablishedEventArgs(client));
			}
		}

		private void DoBeginAcceptTcpClient()
		{
			this._listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAcceptTcpClientCallback), null);
		}

		/// <summary>
		/// Runs for each completed accept while holding _listenerLock, so ConnectionEstablished
		/// handlers run under the lock and Stop waits for them to return.
		/// </summary>
		private void DoAcceptTcpClientCallback(IAsyncResult ar)
		{
			lock (this._listenerLock)
			{
				try
				{
					// Stop has already cleared the listener, so returning here skips
					// EndAcceptTcpClient and ends the accept chain.
					if (this._listener == null)
					{
						return;
					}
					TcpClient client = this._listener.EndAcceptTcpClient(ar);
					this.OnConnectionEstablished(client);
					this.DoBeginAcceptTcpClient();
				}
				catch (Exception ex)
				{
					TcpAcceptor.log.Error(ex);
					// Any failure, including one thrown by a handler, stops and discards the
					// listener and raises ListenerStop; errors from Stop are swallowed because the
					// listener is dropped anyway.
					try
					{
						this._listener.Stop();
					}
					catch (Exception)
					{
					}
					this._listener = null;
					this.OnListenerStop();
				}
			}
		}
	}
}
