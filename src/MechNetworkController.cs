// The network side of a mech: the client whose data drives it.
public class MechNetworkController
{
	public NetBenchClient myClientData;
}
