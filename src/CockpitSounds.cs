/*
 * Holds one AudioSource for cockpit effects. Play replaces whatever is sounding, with no priority
 * or queue, at the reader's current volume. A missing mechlab_move falls back to a ZSound holding
 * only its name.
 */
using UnityEngine;

public class CockpitSounds : MonoBehaviour
{
    public AudioSource source;
    public ZSound mechlab_move;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
        Main.reader.sounds.TryGetValue("mechlab_move", out mechlab_move);
        if (mechlab_move == null)
        {
            mechlab_move = new ZSound { name = "mechlab_move" };
        }
    }

    public void Play(ZSound s)
    {
        source.clip = s.clip;
        source.loop = s.looped;
        source.volume = Main.reader.soundVolume;
        source.Play();
    }

    public void Stop()
    {
        source.Stop();
    }
}
