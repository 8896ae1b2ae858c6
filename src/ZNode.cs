using UnityEngine;

public class ZNode
{
    public enum NodeType
    {
        Empty,
        Object3d,
        Camera,
        Display,
        Light,
        Lod,
        Window,
        World
    }

    public NodeType abstractNodeType;

    // ZEmpty, ZObject3D, ZCamera, ZDisplay, ZLight, ZLod, ZWorld or the library's Window.
    public object obj;

    public GameObject unityOb;

    public int realIndex;

    private int _parent = -1;

    public NodeType nodeType
    {
        get { return abstractNodeType; }
    }

    public ZObject3D object3D
    {
        get { return obj as ZObject3D; }
    }

    public ZWorld zWorld
    {
        get { return obj as ZWorld; }
    }

    public ZLight light
    {
        get { return obj as ZLight; }
    }

    public ZDisplay display
    {
        get { return obj as ZDisplay; }
    }

    // Empty, Object3d and Lod nodes carry their own parent; the other kinds keep it here. -1 is none.
    public int parent
    {
        get { return obj is ZEmpty e ? e.parent : _parent; }
        set
        {
            if (obj is ZEmpty e)
            {
                e.parent = value;
            }
            else
            {
                _parent = value;
            }
        }
    }

    // Kinds without a name of their own are named after their kind ("Light", "Camera").
    public string name
    {
        get
        {
            string n = null;
            if (obj is ZEmpty e)
            {
                n = e.name;
            }
            else if (obj is ZWorld w)
            {
                n = w.name;
            }
            else if (obj is Mech3DotNet.Types.Nodes.Window win)
            {
                n = win.name;
            }

            return n ?? nodeType.ToString();
        }
    }
}
