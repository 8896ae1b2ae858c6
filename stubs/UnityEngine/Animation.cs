// Stand-in for the Unity engine: AnimationClip, AnimationCurve and Keyframe (data holders).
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
