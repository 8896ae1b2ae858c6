// Stand-in for the netcode's NetBenchClient: a connected client and its counters.
public class NetBenchClient
{
    public int clientID;
    // Score, defeats, and their local copies.
    public int customInt1;
    public int customInt2;
    public int customInt5;
    public int customInt6;
}
