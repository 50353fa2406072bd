// Stand-in for the Unity engine's low-level transport, over TCP: every message, both ways, is a
// 4-byte length written by BitConverter, then that many bytes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking.Types {

	public enum NetworkID : ulong {
	}

	public enum NodeID : ushort {
	}
}

namespace UnityEngine.Networking {
	using UnityEngine.Networking.Types;

	public enum QosType {
		ReliableSequenced
	}

	public enum NetworkEventType {
		DataEvent,
		ConnectEvent,
		DisconnectEvent,
		Nothing
	}

	public class ConnectionConfig {

		private byte channelCount;

		public byte AddChannel(QosType value)
		{
			return this.channelCount++;
		}
	}

	public class HostTopology {

		public int maxConnections;

		public HostTopology(ConnectionConfig config, int maxConnections)
		{
			this.maxConnections = maxConnections;
		}
	}

	public static class NetworkTransport {

		private static TcpListener listener;
		private static int maxConnections;
		private static Dictionary<int, Socket> connections = new Dictionary<int, Socket>();
		private static int lastConnectionID;

		public static void Init()
		{
		}

		/// <summary>
		/// Listens on the port on all of this machine's IPv4 addresses; there is one host, 0.
		/// </summary>
		public static int AddHost(HostTopology topology, int port)
		{
			maxConnections = topology.maxConnections;
			listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			return 0;
		}

		/// <summary>
		/// Never blocks; reports at most one event. A connection past the host's maximum is closed at once.
		/// </summary>
		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			hostId = connectionId = channelId = receivedSize = 0;
			error = 0;
			while(listener.Pending())
			{
				Socket socket = listener.AcceptSocket();
				if(connections.Count >= maxConnections)
				{
					socket.Close();
					continue;
				}
				connectionId = ++lastConnectionID;
				connections.Add(connectionId, socket);
				return NetworkEventType.ConnectEvent;
			}
			foreach(KeyValuePair<int, Socket> pair in connections)
			{
				connectionId = pair.Key;
				Socket socket = pair.Value;
				byte[] length = new byte[4];
				// Waits until the whole message has arrived, so that it is read at once.
				if(socket.Available >= 4 && socket.Receive(length, SocketFlags.Peek) == 4 && socket.Available >= 4 + BitConverter.ToInt32(length))
				{
					socket.Receive(length);
					byte[] message = new byte[BitConverter.ToInt32(length)];
					socket.Receive(message);
					receivedSize = Math.Min(message.Length, bufferSize);
					Array.Copy(message, buffer, receivedSize);
					return NetworkEventType.DataEvent;
				}
				if(socket.Available == 0 && socket.Poll(0, SelectMode.SelectRead))
				{
					socket.Close();
					connections.Remove(connectionId);
					return NetworkEventType.DisconnectEvent;
				}
			}
			return NetworkEventType.Nothing;
		}

		/// <summary>
		/// Gives the peer's address as the engine reports it, IPv4 mapped into IPv6, e.g. "::ffff:127.0.0.1".
		/// </summary>
		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			IPEndPoint endPoint = (IPEndPoint)connections[connectionId].RemoteEndPoint;
			address = endPoint.Address.MapToIPv6().ToString();
			port = endPoint.Port;
			network = 0;
			dstNode = 0;
			error = 0;
		}

		public static void Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			Socket socket = connections[connectionId];
			socket.Send(BitConverter.GetBytes(size));
			socket.Send(buffer, size, SocketFlags.None);
			error = 0;
		}
	}
}
