// Stand-in for the netcode NetBench component that talks to the game's server. It only opens a TCP
// connection to the server and keeps the packets sent, where a run can read them.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

public class NetBench : MonoBehaviour
{
    public bool running;
    public bool fullAuthLocal;
    public int myClientID;
    public int myShardChannel;

    private TcpClient tcp;

    private Dictionary<int, NetBenchClient> _clients;

    public Dictionary<int, NetBenchClient> clients
    {
        get
        {
            if (_clients == null)
            {
                _clients = new Dictionary<int, NetBenchClient>();
            }

            return _clients;
        }
    }

    private List<NetBenchPacket> _sentPackets;

    public List<NetBenchPacket> sentPackets
    {
        get
        {
            if (_sentPackets == null)
            {
                _sentPackets = new List<NetBenchPacket>();
            }

            return _sentPackets;
        }
    }

    // Waits up to two seconds for the connection.
    public void QuickJoin(string host, int port)
    {
        tcp = new TcpClient();
        try
        {
            if (!tcp.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(2)))
            {
                throw new TimeoutException();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Could not join " + host + ":" + port + ": " + e.GetBaseException().Message);
            tcp.Close();
            tcp = null;
            return;
        }

        running = true;
        fullAuthLocal = true;
        clients[myClientID] = new NetBenchClient { clientID = myClientID };
    }

    public NetworkError SendReliableFile(NetBenchPacket p, int destiny = 1)
    {
        if (!running)
        {
            return NetworkError.WrongConnection;
        }

        p.channel = destiny;
        sentPackets.Add(p);
        return NetworkError.Ok;
    }

    public void ShutDown()
    {
        if (tcp != null)
        {
            tcp.Close();
            tcp = null;
        }

        running = false;
        fullAuthLocal = false;
        clients.Clear();
    }
}
