// Stand-in for the Unity engine: GameObject, its components and primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube = 3
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        Transform _transform;
        bool _activeSelf = true;
        static Mesh cubeMesh;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            _transform = (Transform)Attach(new Transform());
            EngineLoop.objects.Add(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, where Unity throws for a tag that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            _activeSelf = value;
            Wake();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }

            return default;
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (Component)Activator.CreateInstance(typeof(T), true);
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                Transform old = _transform;
                t._parent = old._parent;
                if (t._parent != null)
                {
                    t._parent.children[t._parent.children.IndexOf(old)] = t;
                }

                t.children = old.children;
                t.children.ForEach(ch => ch._parent = t);
                t.localPosition = old.localPosition;
                t.localRotation = old.localRotation;
                t.localScale = old.localScale;
                components.Remove(old);
                old.destroyed = true;
                _transform = t;
            }

            Attach(c);
            if (c is MeshCollider mc)
            {
                mc.sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
            }

            if (c is MonoBehaviour m && activeInHierarchy)
            {
                m.Wake();
            }

            return (T)c;
        }

        internal Component Attach(Component c)
        {
            c._gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m)
            {
                m.awoken = m.started = false;
                EngineLoop.behaviours.Add(m);
            }

            if (c is Collider col)
            {
                EngineLoop.colliders.Add(col);
            }

            if (c is Animation anim)
            {
                EngineLoop.animations.Add(anim);
            }

            return c;
        }

        // Behaviours on objects that were inactive get Awake when their object becomes active.
        internal void Wake()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour m && !m.awoken && !m.destroyed)
                {
                    m.Wake();
                }
            }

            foreach (Transform child in _transform)
            {
                child.gameObject.Wake();
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)MemberwiseClone();
            copy.components = new List<Component>();
            EngineLoop.objects.Add(copy);
            map[this] = copy;
            foreach (Component c in components)
            {
                map[c] = copy.Attach((Component)c.CloneObject());
            }

            copy._transform = (Transform)map[_transform];
            copy._transform._parent = null;
            copy._transform.children = new List<Transform>();
            foreach (Transform child in _transform.children)
            {
                Transform ct = child.gameObject.CloneTree(map)._transform;
                ct._parent = copy._transform;
                copy._transform.children.Add(ct);
            }

            return copy;
        }

        internal override void Kill()
        {
            foreach (Transform child in _transform)
            {
                child.gameObject.Kill();
            }

            foreach (Component c in components.ToArray())
            {
                c.Kill();
            }

            _transform._parent?.children.Remove(_transform);
            EngineLoop.objects.Remove(this);
            base.Kill();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            if (cubeMesh == null)
            {
                cubeMesh = new Mesh();
                cubeMesh.name = "Cube";
                var v = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    // The cube built here has only its 8 corners as vertices, where Unity's
                    // built-in cube has 24, four per face.
                    v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                }

                cubeMesh.vertices = v;
                cubeMesh.SetTriangles(new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 }, 0);
                cubeMesh.RecalculateBounds();
            }

            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = cubeMesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
