// Stand-in for the netcode's NetBenchPacket: one message for the game's server.
public class NetBenchPacket
{
    // The game's NetWrapper.DataType.
    public int type;
    public int intValue;
    // Text payload (the admin login's password).
    public string stringValue;
    // Client the packet is for; -2 means everyone.
    public int destination;
    // The delivery channel SendReliableFile was given.
    public int channel;
}
