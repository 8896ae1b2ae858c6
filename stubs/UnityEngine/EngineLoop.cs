// Stand-in for the Unity engine: the player loop, driven by the host (the start, tests, runs), and Time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime
        {
            // Every frame counts as exactly 1/60 of a second here, so Time.time moves in fixed
            // steps, where Unity measures the real time between frames.
            get { return 1f / 60f; }
        }

        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        // The Label and Button texts drawn in the last frame.
        public static List<string> guiTexts = new List<string>();
        internal static List<string> drawn = new List<string>();
        internal static List<string> clicked = new List<string>();
        static List<string> clicks = new List<string>();

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Animation> animations = new List<Animation>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float time)> destroys = new List<(Object obj, float time)>();
        internal static bool quit;
        internal static bool inFrame;
        internal static bool atEnd;

        // One frame: Start, Update, coroutines, animations, OnGUI, end-of-frame coroutines, then due destroys.
        public static void Frame()
        {
            inFrame = true;
            Time.frameCount++;
            Time.time = (Time.frameCount - 1) * Time.deltaTime;
            clicked = clicks;
            clicks = new List<string>();

            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && b && b.isActiveAndEnabled)
                {
                    b.RunStart();
                }
            }

            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b && b.isActiveAndEnabled)
                {
                    b.Send("Update");
                }
            }

            RunCoroutines(false);

            // Animations are sampled after the Updates, as in Unity's player loop.
            foreach (Animation a in animations.Where(a => a.isActiveAndEnabled).ToArray())
            {
                a.Sample();
            }

            drawn = new List<string>();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b && b.isActiveAndEnabled)
                {
                    // OnGUI runs once per frame here, where Unity calls it at least twice a frame,
                    // once for the layout event and once for the repaint event.
                    b.Send("OnGUI");
                }
            }

            // The console is the only screen there is.
            if (drawn.Count > 0 && !drawn.SequenceEqual(guiTexts))
            {
                Console.WriteLine("[GUI] " + string.Join(" | ", drawn));
            }

            guiTexts = drawn;

            atEnd = true;
            RunCoroutines(true);

            foreach (var d in destroys.FindAll(d => d.time <= Time.time))
            {
                destroys.Remove(d);
                if (d.obj)
                {
                    d.obj.Kill();
                }
            }

            atEnd = false;
            inFrame = false;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                // A coroutine ends with its behaviour or when its object goes inactive.
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                }

                if (!c.done && c.Ready(endOfFrame))
                {
                    c.Step();
                }
            }

            coroutines.RemoveAll(c => c.done);
        }

        public static int Run(int maxFrames)
        {
            int n = 0;
            while (!quit && n < maxFrames)
            {
                Frame();
                n++;
            }

            return n;
        }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }

            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            animations.Clear();
            coroutines.Clear();
            destroys.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            quit = false;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            guiTexts = new List<string>();
            drawn = new List<string>();
            clicked = new List<string>();
            clicks = new List<string>();
        }

        public static void Click(string text)
        {
            clicks.Add(text);
        }
    }
}
