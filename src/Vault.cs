using System.Collections.Generic;

/// <summary>
/// Every known blueprint, by id.
/// </summary>
public class Vault
{
    private Dictionary<int, CriticalBlueprint> _blueprints;
    public Dictionary<int, CriticalBlueprint> blueprints
    {
        get
        {
            if (_blueprints == null)
            {
                _blueprints = new Dictionary<int, CriticalBlueprint>();
            }
            return _blueprints;
        }
    }

    public CriticalBlueprint GetFromID(int id)
    {
        CriticalBlueprint bp = null;
        blueprints.TryGetValue(id, out bp);
        return bp;
    }

    // Weapon effect textures belong to the world, so they are looked up again for each world.
    public void RecacheWeaponGraphics()
    {
        foreach (CriticalBlueprint bp in blueprints.Values)
        {
            bp.graphic = null;
            if (bp.graphicName != null && Main.reader.world.zTextures != null)
            {
                Main.reader.world.zTextures.TryGetValue(bp.graphicName.ToLowerInvariant(), out bp.graphic);
            }
        }
    }
}
