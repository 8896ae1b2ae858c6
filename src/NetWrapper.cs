using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class NetWrapper : MonoBehaviour
{
    // Protocol numbers; keep them as they are.
    public enum DataType
    {
        GetUp = 0,
        Destroyed = 1,
        WeapSelect = 2,
        ClearMech = 3,
        FlushCoolant = 4,
        MASCon = 5,
        MASCoff = 6,
        ChangedAmmo = 7,
        LimbLoss = 8,
        TeamDefeat = 9,
        AdminLogin = 10,
        Respawn = 11
    }

    // From a mech3org://server:port:area:team:id:name link (Main.MultiplayerCommandParse).
    public class WeldatraURI
    {
        public string server;
        public string port;
        public string areaID;
        public string discordID;
        public string name;
        public IFF team;
    }

    public static WeldatraURI uriData;

    // The campaign year the server plays in; the server's answers set it and admin.
    public int year = 3068;
    public bool admin;
    public AreaAsset selectedStartOpPoint;

    private Dictionary<int, AreaAsset> _customAreaAssets;

    public Dictionary<int, AreaAsset> customAreaAssets
    {
        get
        {
            if (_customAreaAssets == null)
            {
                _customAreaAssets = new Dictionary<int, AreaAsset>();
            }

            return _customAreaAssets;
        }
    }

    public static string GetIP(string host)
    {
        IPAddress[] addresses;
        try
        {
            addresses = Dns.GetHostAddresses(host);
        }
        catch (SocketException)
        {
            // A name that does not resolve is handed on, and joining it fails as for a server that does not answer.
            return host;
        }

        foreach (IPAddress address in addresses)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address.ToString();
            }
        }

        return addresses[0].ToString();
    }

    private NetBenchClient myClient
    {
        get { return Main.reader.network.clients[Main.reader.network.myClientID]; }
    }

    public void SetMyScore(int value)
    {
        myClient.customInt1 = value;
    }

    public void SetMyDefeats(int value)
    {
        myClient.customInt2 = value;
    }

    public void SetMyScoreLocal(int value)
    {
        myClient.customInt5 = value;
    }

    public void SetMyDefeatsLocal(int value)
    {
        myClient.customInt6 = value;
    }

    // Tells everyone the team has no free allied op point left.
    public void SendTeamDefeat(IFF team)
    {
        NetBenchPacket p = new NetBenchPacket();
        p.type = (int) DataType.TeamDefeat;
        p.intValue = IFF.GetTeam(team.shortName);
        p.destination = -2;
        Main.reader.network.SendReliableFile(p);
    }

    // The server answers by granting admin.
    public void SendAdminLogin(string password)
    {
        NetBenchPacket p = new NetBenchPacket();
        p.type = (int) DataType.AdminLogin;
        p.stringValue = password;
        // -1: the server itself, not the other clients.
        p.destination = -1;
        Main.reader.network.SendReliableFile(p);
    }
}
