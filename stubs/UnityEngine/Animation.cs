// Stand-in for the Unity engine: the legacy Animation component with its AnimationStates, and
// AnimationClip, AnimationCurve and Keyframe.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // The curves by object path (relative to the animated root), component type and property.
        internal List<(string path, Type type, string propertyName, AnimationCurve curve)> curves =
            new List<(string path, Type type, string propertyName, AnimationCurve curve)>();

        public bool legacy { get; set; }

        // Replaces any curve already on that path, type and property; a null curve removes it.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.propertyName == propertyName);
            if (curve != null)
            {
                curves.Add((relativePath, type, propertyName, curve));
            }
        }
    }

    public enum WrapMode
    {
        Loop = 2,
        ClampForever = 8
    }

    public class AnimationState
    {
        internal AnimationClip clip;
        internal float time;

        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    // Plays one clip at a time; the engine loop samples it after the frame's Updates.
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;

        public AnimationState this[string name]
        {
            get { return states.GetValueOrDefault(name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states[newName] = new AnimationState { clip = clip };
        }

        // The clip already playing goes on; another one stops it and starts from its beginning.
        public bool Play(string animation)
        {
            if (!states.TryGetValue(animation, out AnimationState s))
            {
                return false;
            }

            if (s != playing)
            {
                Stop();
                playing = s;
            }

            return true;
        }

        // Rewinds; the transforms keep their last values.
        public void Stop()
        {
            if (playing != null)
            {
                playing.time = 0f;
            }

            playing = null;
        }

        internal override void Kill()
        {
            EngineLoop.animations.Remove(this);
            base.Kill();
        }

        // Writes the playing clip's values at its time to the transforms on the curves' paths (the
        // rotation normalised), then moves its time on. The clip ends at its last key; a looping
        // clip starts over there, any other holds its ends. A path no longer found is skipped.
        internal void Sample()
        {
            if (playing == null)
            {
                return;
            }

            float end = playing.clip.curves.SelectMany(c => c.curve.keys).Select(k => k.time).DefaultIfEmpty(0f).Max();
            float t = playing.time;
            if (playing.wrapMode == WrapMode.Loop)
            {
                t = end > 0f ? t - (float)Math.Floor(t / end) * end : 0f;
            }

            foreach (var part in playing.clip.curves.GroupBy(c => c.path))
            {
                Transform target = part.Key == "" ? transform : transform.Find(part.Key);
                if (target == null)
                {
                    continue;
                }

                Dictionary<string, float> v = part.ToDictionary(c => c.propertyName, c => c.curve.Evaluate(t));
                Vector3 p = target.localPosition;
                Quaternion q = target.localRotation;
                target.localPosition = new Vector3(v.GetValueOrDefault("localPosition.x", p.x), v.GetValueOrDefault("localPosition.y", p.y), v.GetValueOrDefault("localPosition.z", p.z));
                target.localRotation = Quaternion.Normalize(new Quaternion(v.GetValueOrDefault("localRotation.x", q.x), v.GetValueOrDefault("localRotation.y", q.y),
                    v.GetValueOrDefault("localRotation.z", q.z), v.GetValueOrDefault("localRotation.w", q.w)));
            }

            playing.time += Time.deltaTime * playing.speed;
        }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    public class AnimationCurve
    {
        List<Keyframe> _keys;

        // The keys are kept in time order.
        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys.OrderBy(k => k.time).ToList();
        }

        // Copies; changing them does not change the curve.
        public Keyframe[] keys
        {
            get { return _keys.ToArray(); }
        }

        // Cubic Hermite between the keys around time, with the earlier key's out tangent and the later
        // key's in tangent, as Unity does; before the first key and after the last it keeps their value.
        // A curve without keys gives 0.
        public float Evaluate(float time)
        {
            if (_keys.Count == 0)
            {
                return 0f;
            }

            int i = _keys.FindIndex(k => k.time > time);
            if (i <= 0)
            {
                return i == 0 ? _keys[0].value : _keys[_keys.Count - 1].value;
            }

            Keyframe a = _keys[i - 1];
            Keyframe b = _keys[i];
            float dt = b.time - a.time;
            float s = (time - a.time) / dt;
            return (2f * s * s * s - 3f * s * s + 1f) * a.value + (s * s * s - 2f * s * s + s) * dt * a.outTangent +
                (3f * s * s - 2f * s * s * s) * b.value + (s * s * s - s * s) * dt * b.inTangent;
        }

        public Keyframe this[int index]
        {
            get { return _keys[index]; }
        }

        // Puts key in place of key index, keeping the old time if another key already has the
        // new one; returns where the key now sits in time order.
        public int MoveKey(int index, Keyframe key)
        {
            float oldTime = _keys[index].time;
            _keys.RemoveAt(index);
            if (_keys.Exists(k => k.time == key.time))
            {
                key.time = oldTime;
            }

            int at = _keys.FindIndex(k => k.time > key.time);
            if (at < 0)
            {
                at = _keys.Count;
            }

            _keys.Insert(at, key);
            return at;
        }
    }
}
