public class IntergerPair
{
    public int total;
    public int damage;
    // Spill damage below half a point, kept until it adds up.
    public float internalDamage_smallDosage;

    public IntergerPair(int total, int damage)
    {
        this.total = total;
        this.damage = damage;
    }

    public void Set(int total, int damage)
    {
        this.total = total;
        this.damage = damage;
    }
}
