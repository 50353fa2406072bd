/*
 * Drives one shared Server through Start and Update by reflection, as the engine would, with
 * loopback TCP clients that frame each message as a 4-byte length and then its bytes, as the
 * transport stub does. Console output is captured so tests can check what the server logged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// Runs one Server on port 49610 as the engine does, Start once then Update each frame, with clients
/// on loopback.
/// </summary>
public class ServerTests {

	/// <summary>
	/// Shared by every test and never cleared, so assertions look for a contained line rather than
	/// exact output.
	/// </summary>
	private static readonly StringWriter log = new StringWriter();
	private static readonly Server server = new Server();
	private static readonly MethodInfo update = typeof(Server).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);

	static ServerTests()
	{
		// Debug.Log writes to the console, so redirecting it before Start captures everything the
		// server logs.
		Console.SetOut(log);
		typeof(Server).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(server, null);
	}

	/// <summary>
	/// Runs enough frames for every event already sent to be handled.
	/// </summary>
	private static void Frames()
	{
		for(int i = 0; i < 20; i++)
		{
			update.Invoke(server, null);
			Thread.Sleep(5);
		}
	}

	private static TcpClient Connect()
	{
		TcpClient client = new TcpClient("127.0.0.1", 49610);
		// A missing reply then fails the read after five seconds instead of hanging the test.
		client.GetStream().ReadTimeout = 5000;
		return client;
	}

	private static void Send(TcpClient client, Buffer message)
	{
		client.GetStream().Write(BitConverter.GetBytes(message.getLength()));
		client.GetStream().Write(message.getArray(), 0, message.getLength());
	}

	private static Buffer Command(int command, bool value)
	{
		Buffer message = new Buffer();
		message.writeInt(command);
		message.writeBool(value);
		return message;
	}

	private static Buffer Read(TcpClient client)
	{
		byte[] length = new byte[4];
		client.GetStream().ReadExactly(length);
		byte[] bytes = new byte[BitConverter.ToInt32(length)];
		client.GetStream().ReadExactly(bytes);
		return new Buffer(bytes);
	}

	[Fact]
	public void ConnectionIsLogged()
	{
		using TcpClient client = Connect();
		Frames();
		// The transport reports the address IPv6-mapped, yet the log is expected in plain IPv4
		// form with the client's own port.
		Assert.Contains("Connection from 127.0.0.1:" + ((IPEndPoint)client.Client.LocalEndPoint).Port + Environment.NewLine, log.ToString());
	}

	[Fact]
	public void Command0LogsString()
	{
		using TcpClient client = Connect();
		Buffer message = new Buffer();
		message.writeInt(0);
		message.writeString("hello lobby");
		Send(client, message);
		Frames();
		Assert.Contains(Environment.NewLine + "hello lobby" + Environment.NewLine, log.ToString());
	}

	[Fact]
	public void ListAnswersEachSignedInPlayer()
	{
		using TcpClient first = Connect(), second = Connect(), asker = Connect();
		Frames();
		Send(asker, Command(2, false));
		Frames();
		// Nobody has signed in yet, so the list request gets no reply.
		Assert.Equal(0, asker.Available);

		Send(first, Command(2, true));
		Send(first, Command(2, true));
		Send(second, Command(2, true));
		Frames();
		Send(asker, Command(2, false));
		Frames();
		foreach(TcpClient player in new[] { first, second })
		{
			Buffer reply = Read(asker);
			Assert.Equal(1, reply.readInt());
			Assert.Equal("127.0.0.1", reply.readString());
			Assert.Equal(((IPEndPoint)player.Client.LocalEndPoint).Port, reply.readInt());
		}
		// first signed in twice but is listed once, and the asker, never signed in, is not listed.
		Assert.Equal(0, asker.Available);

		second.Close();
		// Lets the server see the disconnect before asking again, so only first remains.
		Frames();
		Send(asker, Command(2, false));
		Frames();
		Buffer left = Read(asker);
		left.readInt();
		left.readString();
		Assert.Equal(((IPEndPoint)first.Client.LocalEndPoint).Port, left.readInt());
		Assert.Equal(0, asker.Available);
	}
}
