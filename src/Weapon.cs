/// <summary>
/// A weapon of a variant, kept in Variant.weapons.
/// </summary>
public class Weapon
{
    public Critical crit;

    public Weapon(Critical crit)
    {
        this.crit = crit;
    }
}
