using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

// A world animation from anim.zbd, one reader block each, named by the block:
// {"activation":"OnCall", "health":0, "nodes":["<node>",...],
//  "prereqs":[{"anim":"<anim>" or "valve":"<valve>", "active":true},...],
//  "events":[{"at":<s>, "type":"CallAnimation|StopAnimation|InvalidateAnimation|ResetAnimation", "anim":"<anim>"},
//            {"at":<s>, "type":"ObjectMotion", "node":"<node>", "translate":[x,y,z], "rotate":[x,y,z], "time":<s>},
//            {"at":<s>, "type":"Sound", "sound":"<sound>"},...]}
public class AnimDef
{
    // The radar and hit activations belong to structures that can be targeted.
    public enum AnimActivation
    {
        OnCall,
        RadarRangeStart,
        RadarRangeEnd,
        WeaponOrCollideHit
    }

    public string name;
    public AnimActivation activation;
    public float health;
    public List<string> nodeNames = new List<string>();
    public List<GameObject> objects = new List<GameObject>();
    public List<ActivationPrereq> prereqs = new List<ActivationPrereq>();
    public List<Event> events;

    // activated: started since the world was loaded or the animation was last reset.
    // invalid: may not start again until reset.
    public bool playing;
    public bool activated;
    public bool invalid;
    private int run;

    public AnimDef(string name, JSONNode data)
    {
        this.name = name;
        Enum.TryParse((string) data["activation"], out activation);
        health = data["health"];
        foreach (JSONNode n in data["nodes"].Children)
        {
            nodeNames.Add(n);
        }

        foreach (JSONNode p in data["prereqs"].Children)
        {
            prereqs.Add(new ActivationPrereq(p));
        }

        events = data["events"].Children.Select(e => new Event(e)).OrderBy(e => e.time).ToList();
    }

    // Binds every animation of the loaded world to its nodes, once the nodes and meshes are built.
    public static void SetupWorldAnimMachine()
    {
        List<AnimDef> anims = Main.reader.world.worldAnimation;
        if (anims != null)
        {
            foreach (AnimDef anim in anims)
            {
                anim.Bind();
            }
        }
    }

    // Finds the animation's nodes and marks them, and everything under them, as its parts.
    public void Bind()
    {
        objects.Clear();
        foreach (string n in nodeNames)
        {
            GameObject go = NodeObject(n);
            if (go != null)
            {
                objects.Add(go);
                Mark(go.transform);
            }
        }
    }

    private void Mark(Transform t)
    {
        ZAnimDefRefNode refNode = t.GetComponent<ZAnimDefRefNode>();
        if (refNode == null)
        {
            refNode = t.gameObject.AddComponent<ZAnimDefRefNode>();
        }

        refNode.parentAnimDef = this;
        foreach (Transform child in t)
        {
            Mark(child);
        }
    }

    // The object of the first world node with that name.
    internal static GameObject NodeObject(string nodeName)
    {
        foreach (ZNode zn in Main.reader.world.nodes.Values)
        {
            if (zn.name == nodeName)
            {
                return zn.unityOb;
            }
        }

        return null;
    }

    // Runs the events from time 0, unless the animation is invalid, already running, or a
    // prerequisite is not met.
    public void InitSequencesStart()
    {
        if (invalid || playing)
        {
            return;
        }

        foreach (ActivationPrereq p in prereqs)
        {
            if (!p.met)
            {
                return;
            }
        }

        playing = true;
        activated = true;
        Main.reader.StartCoroutine(Run(++run));
    }

    // Time starts once the world has finished loading. Each event runs when its time is reached;
    // the animation ends when all have run and its motions are complete.
    private IEnumerator Run(int myRun)
    {
        while (Main.loadingWorld)
        {
            yield return null;
        }

        if (run != myRun)
        {
            yield break;
        }

        LinkedList<TransformOperator> ops = Main.reader.tOperators;
        float t = 0f;
        int next = 0;
        while (next < events.Count || ops.Any(op => op.owner == this))
        {
            while (next < events.Count && events[next].time <= t)
            {
                events[next++].data.Run(this);
                if (run != myRun)
                {
                    yield break;
                }
            }

            yield return null;
            if (run != myRun)
            {
                yield break;
            }

            t += Time.deltaTime;
            for (LinkedListNode<TransformOperator> n = ops.First; n != null;)
            {
                LinkedListNode<TransformOperator> following = n.Next;
                if (n.Value.owner == this && n.Value.Step(Time.deltaTime))
                {
                    ops.Remove(n);
                }

                n = following;
            }
        }

        playing = false;
    }

    // Ends the run and its motions where they are.
    public void Stop()
    {
        run++;
        playing = false;
        LinkedList<TransformOperator> ops = Main.reader.tOperators;
        for (LinkedListNode<TransformOperator> n = ops.First; n != null;)
        {
            LinkedListNode<TransformOperator> following = n.Next;
            if (n.Value.owner == this)
            {
                ops.Remove(n);
            }

            n = following;
        }
    }

    // Met when the named animation's started state, or the mission valve's on state, equals
    // active. The animation is found by Recache once all are loaded.
    public class ActivationPrereq
    {
        public string animName;
        public string valve;
        public bool active;
        public AnimDef anim;

        public ActivationPrereq(JSONNode data)
        {
            animName = data["anim"];
            valve = data["valve"];
            active = data["active"];
            Main.reader.fineTuneCallAnimEvents.Add(this);
        }

        public void Recache()
        {
            anim = Main.reader.world.WorldAnimation_FirstOf(animName);
        }

        public bool met
        {
            get
            {
                if (valve != null)
                {
                    return Main.reader.world.valves.Contains(valve) == active;
                }

                return (anim != null && anim.activated) == active;
            }
        }
    }

    public class Event
    {
        public float time;
        public EventData data;

        public Event(JSONNode e)
        {
            time = e["at"];
            string anim = e["anim"];
            switch ((string) e["type"])
            {
                case "CallAnimation":
                    data = new EventData.CallAnimation(anim);
                    break;
                case "StopAnimation":
                    data = new EventData.StopAnimation(anim);
                    break;
                case "InvalidateAnimation":
                    data = new EventData.InvalidateAnimation(anim);
                    break;
                case "ResetAnimation":
                    data = new EventData.ResetAnimation(anim);
                    break;
                case "ObjectMotion":
                    data = new EventData.ObjectMotion(e);
                    break;
                case "Sound":
                    data = new EventData.Sound(e["sound"]);
                    break;
                default:
                    throw new FormatException("Unknown animation event " + (string) e["type"]);
            }
        }

        public abstract class EventData
        {
            public abstract void Run(AnimDef owner);

            // An event on another animation. The name is resolved by Recache once all animations
            // are loaded (Main.FineTuneAnimations); until then the event does nothing.
            public abstract class AnimEvent : EventData
            {
                public string animName;
                public AnimDef anim;

                protected AnimEvent(string animName)
                {
                    this.animName = animName;
                    Main.reader.fineTuneCallAnimEvents.Add(this);
                }

                public void Recache()
                {
                    anim = Main.reader.world.WorldAnimation_FirstOf(animName);
                }
            }

            public class CallAnimation : AnimEvent
            {
                public CallAnimation(string animName) : base(animName) { }

                public override void Run(AnimDef owner)
                {
                    if (anim != null)
                    {
                        anim.InitSequencesStart();
                    }
                }
            }

            public class StopAnimation : AnimEvent
            {
                public StopAnimation(string animName) : base(animName) { }

                public override void Run(AnimDef owner)
                {
                    if (anim != null)
                    {
                        anim.Stop();
                    }
                }
            }

            public class InvalidateAnimation : AnimEvent
            {
                public InvalidateAnimation(string animName) : base(animName) { }

                public override void Run(AnimDef owner)
                {
                    if (anim != null)
                    {
                        anim.Stop();
                        anim.invalid = true;
                    }
                }
            }

            public class ResetAnimation : AnimEvent
            {
                public ResetAnimation(string animName) : base(animName) { }

                public override void Run(AnimDef owner)
                {
                    if (anim != null)
                    {
                        anim.Stop();
                        anim.invalid = false;
                        anim.activated = false;
                    }
                }
            }

            // Moves a node by translate and turns it by rotate (Euler degrees) over time seconds.
            public class ObjectMotion : EventData
            {
                public string node;
                public Vector3 translate;
                public Vector3 rotate;
                public float time;

                public ObjectMotion(JSONNode e)
                {
                    node = e["node"];
                    translate = ZRoot.ReadPosition(e["translate"]);
                    JSONNode r = e["rotate"];
                    // A world mirrored across X turns the other way around Y and Z.
                    rotate = Main.mirrorData ? new Vector3(r[0], -(float) r[1], -(float) r[2]) : new Vector3(r[0], r[1], r[2]);
                    time = e["time"];
                }

                public override void Run(AnimDef owner)
                {
                    GameObject go = NodeObject(node);
                    if (go != null)
                    {
                        Main.reader.tOperators.AddLast(new TransformOperator(owner, go.transform, translate, rotate, time));
                    }
                }
            }

            // Plays at the animation's first object, or at the origin when it has none.
            public class Sound : EventData
            {
                public string sound;

                public Sound(string sound)
                {
                    this.sound = sound;
                }

                public override void Run(AnimDef owner)
                {
                    if (Main.reader.sounds.TryGetValue(sound, out ZSound s))
                    {
                        AudioSource.PlayClipAtPoint(s.clip, owner.objects.Count > 0 ? owner.objects[0].transform.position : Vector3.zero, Main.reader.soundVolume);
                    }
                }
            }
        }
    }
}
