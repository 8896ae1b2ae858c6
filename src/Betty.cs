/*
 * Plays cockpit voice lines on one AudioSource that Awake adds, with a priority rule and a wait
 * queue. Play does one of three things: it queues the sound, drops it while a line of higher
 * priority is still sounding, or clears the queue and starts the sound at once. Update starts the
 * next queued sound, at priority 0, once the source falls silent. Names missing from
 * Main.reader.sounds become ZSounds that hold only the name.
 */
using System.Collections.Generic;
using UnityEngine;

// The cockpit voice.
public class Betty : MonoBehaviour
{
    public ZSound snd_gyro_ok;
    public ZSound snd_gyro_overload;
    public ZSound snd_targetDestroyed;

    private AudioSource source;
    private int playingPriority;
    private List<ZSound> _queue;

    private List<ZSound> queue
    {
        get
        {
            if (_queue == null)
            {
                _queue = new List<ZSound>();
            }

            return _queue;
        }
    }

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
        snd_gyro_ok = Sound("betty_gyro_ok");
        snd_gyro_overload = Sound("betty_gyro_overload");
        snd_targetDestroyed = Sound("betty_target_destroyed");
    }

    private static ZSound Sound(string name)
    {
        ZSound s;
        Main.reader.sounds.TryGetValue(name, out s);
        // A name missing from the table yields a ZSound holding only its name, whose clip stays
        // null.
        return s ?? new ZSound { name = name };
    }

    void Update()
    {
        if (!source.isPlaying && queue.Count > 0)
        {
            ZSound next = queue[0];
            queue.RemoveAt(0);
            Say(next, 0);
        }
    }

    public void Play(ZSound s)
    {
        Play(s, 0, false);
    }

    // queue: wait for what she is saying. Otherwise she cuts it off, unless it has a higher
    // priority.
    public void Play(ZSound s, int priority, bool queue)
    {
        // A queued sound waits while anything is playing or already waiting, so queued sounds keep
        // their order.
        if (queue && (source.isPlaying || this.queue.Count > 0))
        {
            this.queue.Add(s);
            return;
        }

        // Only a strictly lower priority is dropped: with a line playing at 2, a call at 1 is
        // ignored and a call at 2 cuts it off.
        if (source.isPlaying && priority < playingPriority)
        {
            return;
        }

        // Interrupting also throws away everything still waiting.
        this.queue.Clear();
        Say(s, priority);
    }

    private void Say(ZSound s, int priority)
    {
        playingPriority = priority;
        source.clip = s.clip;
        source.loop = s.looped;
        source.volume = Main.reader.soundVolume;
        source.Play();
    }

    public void Stop()
    {
        queue.Clear();
        source.Stop();
    }
}
