using UnityEngine;

// What every unit (mech, vehicle) shares: who drives it, its team, its aim and its network packets.
public class UnitEntity : MonoBehaviour
{
	public enum ControlMode
	{
		// The human at this machine.
		Player,
		Local = Player,
		AI,
		// AI run here in a networked game.
		NetAILocal,
		// Copies driven by another machine.
		RemoteAI,
		OnlinePlayer,
		Empty
	}

	public enum FireMode
	{
		Group,
		Linked
	}

	public enum UnitType
	{
		Mech,
		Vehicle
	}

	// A unit nobody claims is the player's, as the player's spawn sets no mode.
	public ControlMode controlMode = ControlMode.Player;
	public IFF iff;
	public string pilotName;
	public Transform aimPoint;
	public FireMode fireMode;
	public Critical.Group weaponGroup = Critical.Group.One;
	public UnitType unitType;
	public Mech mechOwner;
	public Vehicle vehicleOwner;

	public NetBenchPacket Network_TriggerPacket(NetWrapper.DataType type, int destination)
	{
		return Network_IntPacket(type, 0, destination);
	}

	public NetBenchPacket Network_IntPacket(NetWrapper.DataType type, int value, int destination = -2)
	{
		NetBenchPacket p = new NetBenchPacket();
		p.type = (int)type;
		p.intValue = value;
		p.destination = destination;
		return p;
	}
}
