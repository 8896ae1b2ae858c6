/*
 * Creates bare named GameObjects in place of visual effects; each is destroyed on a timer or left
 * for the caller. The limb-loss sound is looked up once and cached. When the sound table lacks it,
 * a one-sample, one-channel clip at 22050 Hz is made instead.
 */
using UnityEngine;

// Effect objects. The engine here draws no particles, so each effect is its named object, removed
// when the effect is over.
public static class ParticleMachine
{
    private static ZSound _snd_limbLoss;

    public static ZSound snd_limbLoss
    {
        get
        {
            // Only a null cache triggers the lookup, so once it is filled, later changes to the
            // sound table are not seen.
            if (_snd_limbLoss == null)
            {
                Main.reader.sounds.TryGetValue("limb_loss", out _snd_limbLoss);
                if (_snd_limbLoss == null)
                {
                    _snd_limbLoss = new ZSound { name = "limb_loss", clip = AudioClip.Create("limb_loss", 1, 1, 22050, false) };
                }
            }

            return _snd_limbLoss;
        }
    }

    public static GameObject QuickFire(float lifeTime)
    {
        GameObject fx = new GameObject("Fire");
        // lifeTime is in seconds; 0 removes the object at the end of the frame.
        Object.Destroy(fx, lifeTime);
        return fx;
    }

    // The caller removes it.
    public static GameObject QuickMissileTrail()
    {
        return new GameObject("Missile trail");
    }

    public static GameObject QuickShockwave1(bool autoDestroy)
    {
        GameObject fx = new GameObject("Shockwave");
        if (autoDestroy)
        {
            // Removed after 2 seconds when autoDestroy is set; otherwise the caller owns it.
            // QuickChunky1 does the same with 5 seconds.
            Object.Destroy(fx, 2f);
        }

        return fx;
    }

    public static GameObject QuickChunky1(bool autoDestroy)
    {
        GameObject fx = new GameObject("Chunks");
        if (autoDestroy)
        {
            Object.Destroy(fx, 5f);
        }

        return fx;
    }
}
