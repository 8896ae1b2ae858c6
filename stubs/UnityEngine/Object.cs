// Stand-in for the Unity engine: UnityEngine.Object with its fake null, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1
    }

    public class Object
    {
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        internal bool destroyed;

        static bool Alive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        // A destroyed object equals null and is false, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null)
            {
                return !Alive(b);
            }

            if ((object)b == null)
            {
                return !Alive(a);
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        // Destroy takes effect at the end of the frame, or t seconds later.
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
            {
                EngineLoop.destroys.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                obj.Kill();
            }
        }

        internal virtual void Kill()
        {
            destroyed = true;
        }

        // The copy Instantiate makes of an asset (a Material, a Mesh); subclasses copy deeper where needed.
        protected internal virtual Object CloneObject()
        {
            return (Object)MemberwiseClone();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            Object copy;
            if (original is GameObject go)
            {
                var map = new Dictionary<Object, Object>();
                GameObject root = go.CloneTree(map);
                // References between the copied objects point into the copy, as Unity remaps them.
                foreach (Object o in map.Values)
                {
                    for (Type t = o.GetType(); o is MonoBehaviour && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (f.GetValue(o) is Object r && map.TryGetValue(r, out Object n))
                            {
                                f.SetValue(o, n);
                            }
                        }
                    }
                }

                root.transform.localPosition = go.transform.position;
                root.transform.localRotation = go.transform.rotation;
                root.Wake();
                copy = root;
            }
            else
            {
                copy = original.CloneObject();
                copy.destroyed = false;
            }

            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
    }
}
