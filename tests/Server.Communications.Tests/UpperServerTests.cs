/*
 * Tests a real loopback server. Each test gets its own acceptor on a free port and its own
 * processor. A TcpClient sends frames with a 4-byte length header and reads the replies
 * synchronously. Authorization is seen through ConnectionAuthorized, which stores the connection
 * and sets an event that the test can wait on. Dispose stops the acceptor after each test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Qualero.LineGene.Commons;
using Qualero.LineGene.Communications;
using Qualero.LineGene.Models;
using Qualero.LineGene.Models.Serialization;
using Xunit;

namespace Qualero.LineGene.Communications.Tests
{
	public class UpperServerTests : IDisposable
	{
		private UnauthorizedConnectionProcessor _processor = new UnauthorizedConnectionProcessor();

		private TcpAcceptor _acceptor;

		private UpperConnection _authorized;

		/// <summary>
		/// Lets a test block until the authorization event, raised on another thread, has fired.
		/// </summary>
		private ManualResetEventSlim _authorizedEvent = new ManualResetEventSlim();

		public UpperServerTests()
		{
			// Port 0 makes the OS choose a free port. The probe is stopped so the acceptor can
			// bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			this._acceptor = new TcpAcceptor(((IPEndPoint)probe.LocalEndpoint).Port);
			probe.Stop();
			this._processor.ConnectionAuthorized += delegate(object sender, ConnectionAuthorizedEventArgs e)
			{
				this._authorized = e.Connection;
				this._authorizedEvent.Set();
			};
		}

		public void Dispose()
		{
			this._acceptor.Stop();
		}

		/// <summary>
		/// Connects client handling to the processor, starts the acceptor and opens a client. Tests
		/// that need different handling set up the acceptor themselves.
		/// </summary>
		private TcpClient Connect()
		{
			this._acceptor.ConnectionEstablished += delegate(object sender, ConnectionEstablishedEventArgs e)
			{
				this._processor.AddUnauthorizedConnection(e.Client);
			};
			this._acceptor.Start();
			return this.Client();
		}

		private TcpClient Client()
		{
			TcpClient client = new TcpClient("127.0.0.1", this._acceptor.ListenPort);
			// A 5000 ms timeout makes a missing reply fail the read instead of hanging the test.
			client.ReceiveTimeout = 5000;
			return client;
		}

		/// <summary>
		/// Sends one frame and reads a 5-byte header: 4 length bytes and the command byte, which
		/// must echo the request's command. It then reads exactly that many body bytes and
		/// deserializes them as JSON. BitConverter.ToInt32 reads the length in host byte order,
		/// which matches the encoder on little-endian machines.
		/// </summary>
		private static T Request<T>(TcpClient client, char command, byte[] body)
		{
			byte[] frame = new PacketEncoder(4).Encode(new Packet(command, body));
			client.GetStream().Write(frame, 0, frame.Length);
			byte[] header = new byte[5];
			client.GetStream().ReadExactly(header, 0, 5);
			Assert.Equal((byte)command, header[4]);
			byte[] reply = new byte[BitConverter.ToInt32(header, 0)];
			client.GetStream().ReadExactly(reply, 0, reply.Length);
			return SerializationHelper.Deserialize<T>(reply);
		}

		private static byte[] LoginBody(string json)
		{
			// Two zero bytes, then 7 as a 4-byte int, then the JSON credentials. The login test
			// expects this 7 to become the connection's PlateType.
			return new byte[2].Concat(BitConverter.GetBytes(7)).Concat(Encoding.UTF8.GetBytes(json)).ToArray();
		}

		[Fact]
		public void LoginOfKnownUserIsAnsweredAndAuthorized()
		{
			UserLoginToken seen = null;
			this._processor.FuncUserLogin = delegate(UserLoginToken token)
			{
				seen = token;
				UserSet userSet = new UserSet { UserInfo = new UserInfo { UserID = 2, UserName = token.UserName } };
				return new UserLoginResult(UserLoginResults.Success, userSet);
			};

			UserLoginResult result = UpperServerTests.Request<UserLoginResult>(this.Connect(), '0', UpperServerTests.LoginBody("{\"UserName\":\"bob\",\"Password\":\"pw\"}"));

			Assert.Equal(UserLoginResults.Success, result.Result);
			Assert.Equal(2, result.CurrentUserSet.UserInfo.UserID);
			Assert.Equal("pw", seen.Password);
			// The address comes from the connection itself, which is the loopback client here.
			Assert.Equal("127.0.0.1", seen.Address);
			// The authorization event can fire after the reply arrives, so the test waits up to 5
			// s for it.
			Assert.True(this._authorizedEvent.Wait(5000));
			Assert.Equal("bob", this._authorized.UserName);
			Assert.Equal(2, this._authorized.UserID);
			Assert.Equal(7, this._authorized.PlateType);
		}

		[Theory]
		[InlineData(true, UserLoginResults.Failed)]
		[InlineData(false, UserLoginResults.Exception)]
		public void LoginThatFailsIsAnsweredAndNotAuthorized(bool hasLoginFunction, UserLoginResults expected)
		{
			// With no login function set, the expected reply is Exception, not Failed.
			if (hasLoginFunction)
			{
				this._processor.FuncUserLogin = (UserLoginToken token) => new UserLoginResult(UserLoginResults.Failed, null);
			}

			UserLoginResult result = UpperServerTests.Request<UserLoginResult>(this.Connect(), '0', UpperServerTests.LoginBody("{\"UserName\":\"bob\",\"Password\":\"x\"}"));

			Assert.Equal(expected, result.Result);
			// A 300 ms wait that times out shows that ConnectionAuthorized never fired.
			Assert.False(this._authorizedEvent.Wait(300));
		}

		[Fact]
		public void ConnectionCheckOnOwnUpperConnectionAnswersOne()
		{
			this._acceptor.ConnectionEstablished += delegate(object sender, ConnectionEstablishedEventArgs e)
			{
				// Passes an UpperConnection built from the client instead of the raw TcpClient.
				this._processor.AddUnauthorizedConnection(new UpperConnection(e.Client));
			};
			this._acceptor.Start();
			TcpClient client = this.Client();
			// An empty frame: length 0 and command 0x38, with no body.
			client.GetStream().Write(new byte[] { 0, 0, 0, 0, 0x38 }, 0, 5);
			byte[] reply = new byte[9];
			client.GetStream().ReadExactly(reply, 0, 9);

			// The reply has length 4, echoes command 0x38, and its body 1,0,0,0 is the int 1 in
			// little-endian order.
			Assert.Equal(new byte[] { 4, 0, 0, 0, 0x38, 1, 0, 0, 0 }, reply);
		}

		[Theory]
		[InlineData(true, "127.0.0.1")]
		[InlineData(false, null)]
		public void ServiceInfoComesFromFunctionOrIsDefault(bool hasServiceInfoFunction, string expected)
		{
			if (hasServiceInfoFunction)
			{
				this._processor.FuncGetUpperServiceInfo = (UpperConnection conn) => new UpperServiceInfo { HostAddress = conn.HostAddress };
			}

			UpperServiceInfo info = UpperServerTests.Request<UpperServiceInfo>(this.Connect(), 'B', new byte[0]);

			// Without FuncGetUpperServiceInfo, the reply's HostAddress is null.
			Assert.Equal(expected, info.HostAddress);
		}

		[Fact]
		public void AcceptorKeepsAcceptingUntilStopped()
		{
			int established = 0;
			bool stopped = false;
			this._acceptor.ListenerStop += delegate(object sender, EventArgs e)
			{
				stopped = true;
			};
			this._acceptor.ConnectionEstablished += delegate(object sender, ConnectionEstablishedEventArgs e)
			{
				Interlocked.Increment(ref established);
			};
			this._acceptor.Start();
			this.Client();
			this.Client();
			// Polls for up to 5 s, because the event may be raised after Client has returned.
			Assert.True(SpinWait.SpinUntil(() => established == 2, 5000));
			Assert.True(this._acceptor.IsRunning);

			this._acceptor.Stop();

			Assert.False(this._acceptor.IsRunning);
			Assert.True(stopped);
			// Once the acceptor is stopped, nothing listens on the port, so connecting throws
			// SocketException.
			Assert.Throws<SocketException>(() => this.Client());
		}
	}
}
