/*
 * Runs a UNet transport host that logs connections, registers peers that announce themselves, and
 * answers queries with that registry. Start must run first to create the host and channel that
 * Update polls. Each Update call handles one received event. The connections, IPs and ports lists
 * are parallel, so each entry's values share an index and change together.
 */
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine;
using System.Collections.Generic;

public class Server : MonoBehaviour {
	
	private List<int> connections;
	private List<string> IPs;
	private List<int> ports;

	private int hostID;
	private int selfChannelID;

	private void Start () {
		this.connections = new List<int>();
		this.IPs = new List<string>();
		this.ports = new List<int>();

		NetworkTransport.Init();

		ConnectionConfig config = new ConnectionConfig();
		this.selfChannelID = config.AddChannel(QosType.ReliableSequenced);

		// Accepts at most 10 simultaneous connections on port 49610.
		HostTopology topology = new HostTopology(config, 10);
		this.hostID = NetworkTransport.AddHost(topology, 49610);
	}
	
	private void Update () {
		int recHostID, recConnectionID, recChannelID, receivedSize;
		byte error;
		byte[] buffer = new byte[1024];
		int size = buffer.Length;

		NetworkEventType recNetworkEvent = NetworkTransport.Receive(out recHostID, out recConnectionID, out recChannelID, buffer, size, out receivedSize, out error);

		if(NetworkEventType.ConnectEvent == recNetworkEvent)
		{
			int port;
			string IP;
			NetworkID networkID;
			NodeID node;
			byte errorInfo;
			NetworkTransport.GetConnectionInfo(recHostID, recConnectionID, out IP, out port, out networkID, out node, out errorInfo);
			// Drops the first seven characters of the reported address before it is logged or
			// stored.
			IP = IP.Remove(0, 7);
			Debug.Log("Connection from " + IP + ":" + port);
		}
		else if(NetworkEventType.DataEvent == recNetworkEvent)
		{
			// The payload starts with an int command. Command 0 logs a string. Command 2 carries a
			// bool that registers the sender when true or requests the registry when false. Other
			// commands are ignored.
			Buffer buff = new Buffer(buffer);
			int command = buff.readInt();
			switch(command)
			{
			case 0:
				string str = buff.readString();
				Debug.Log(str);
				break;
			case 2:
				bool connect = buff.readBool();
				if(connect)
				{
					int port;
					string IP;
					NetworkID networkID;
					NodeID node;
					byte errorInfo;
					NetworkTransport.GetConnectionInfo(recHostID, recConnectionID, out IP, out port, out networkID, out node, out errorInfo);
					IP = IP.Remove(0, 7);
					// A repeated sign-in keeps the one entry; a disconnect removes it.
					if(!this.connections.Contains(recConnectionID))
					{
						connections.Add(recConnectionID);
						IPs.Add(IP);
						ports.Add(port);
					}
				}
				else
				{
					for(int i = 0; i < connections.Count; i++)
					{
						// Each registered peer is sent as its own message of int 1, the IP string
						// and the port, back to the requester on the channel it used.
						Buffer bufferObject = new Buffer();
						bufferObject.writeInt(1);
						bufferObject.writeString(IPs[i]);
						bufferObject.writeInt(ports[i]);
						NetworkTransport.Send(hostID, recConnectionID, recChannelID, bufferObject.getArray(), bufferObject.getLength(), out error);
					}
				}
				break;
			}
		}
		else if(NetworkEventType.DisconnectEvent == recNetworkEvent)
		{
			int index = this.connections.IndexOf(recConnectionID);
			if(index >= 0)
			{
				this.connections.RemoveAt(index);
				this.IPs.RemoveAt(index);
				this.ports.RemoveAt(index);
			}
		}
	}
}
