/*
 * A mutable pair of an armour total and the damage taken from it. Copy gives a separate instance,
 * so edits to one do not reach the other.
 */
using System;

[Serializable]
public class FloatPair
{
    public float total;
    public float damage;

    public FloatPair()
    {
    }

    public FloatPair(float total, float damage)
    {
        this.total = total;
        this.damage = damage;
    }

    public void Set(float total, float damage)
    {
        this.total = total;
        this.damage = damage;
    }

    public FloatPair Copy()
    {
        return new FloatPair(total, damage);
    }
}
