// Here we load and read Mech3 game data files at runtime.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

using Mech3AxInterop;
using Mech3DotNet;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mechlib;
using Mech3DotNet.Types.Gamez.Mesh;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Image;
using Mech3DotNet.Types.Motion;
using Mech3DotNet.Types.Nodes;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;
using Mech3DotNet.Zbd;
using SimpleJSON;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Vec3 = Mech3DotNet.Types.Vec3;


[SuppressMessage("ReSharper", "SwitchStatementHandlingOnlySomeEnumValues")]
public class Main: MonoBehaviour
{
    /// <summary>
    /// Start sets this from a command-line argument that begins with an 11-character scheme prefix
    /// and has more after it. MultiplayerCommandParse drops those 11 characters and splits the rest
    /// on colons. It stays null when no such argument is passed.
    /// </summary>
    public static                         string      URI;
    /// <summary>
    /// Start sets this when "-minimal" is on the command line. In that mode no game data is loaded,
    /// this instance becomes reader, and every argument after the flag is queued for
    /// MinimalArgCorutine.
    /// </summary>
    public static                         bool        minimal;
    public static                         float       damageMultiplier = 1f;
    public static                         float       throttleAcc      = 1.75f;
    public static                         float       heatMultiplier   = 10f;
    /// <summary>
    /// When true, the loaders in this class reflect positions across the X axis, mirror rotations,
    /// flip partition corners and reverse triangle winding in BakeMeshes. Vector3.Reflect with
    /// Vector3.right only negates x, so a point (3, 2, 5) becomes (-3, 2, 5). QuickWorldSeams also
    /// reads this flag to pick the sign of its steps. Data converted before the flag changes keeps
    /// its old handedness.
    /// </summary>
    public static                         bool        mirrorData       = true;
    /// <summary>
    /// Entry 0 is cast to the Flare that GenerateNodeGameObject puts on every directional light,
    /// and entry 1 is cast to the Flare that lightFlare returns. Both casts use `as`, so an asset
    /// of another type comes back as null rather than throwing.
    /// </summary>
    public        Object[]                prefabs;
    /// <summary>
    /// OnGUI draws its error box while either flag is true. Start sets zbdFolderError when the zbd
    /// subfolder is missing, and sets mech3FolderNotFound only when the game folder itself is
    /// missing as well.
    /// </summary>
    private       bool                    zbdFolderError           = false;
    private       bool                    mech3FolderNotFound      = false;
    public        List<UnitEntity>        units                    = new List<UnitEntity>();
    public        GameObject[]            puffers;
    private static InputAxes              _inputAxes;

    /// <summary>
    /// Start hands entry k to the k-th team in the enumeration order of IFF.teams.Values. The array
    /// therefore needs at least one entry per enumerated team, or that assignment throws
    /// IndexOutOfRangeException.
    /// </summary>
    [TextArea(3, 30)]
    public        string[]      teamDescriptions;
    [TextArea(3, 30)]
    public        string[]      miscStrings;
    [TextArea(3, 30)]
    public        string[]      strings;
    public        AnimationCurve[] curves;
    internal      bool             loadStockMechs = true;
    /// <summary>
    /// True for the whole run of LoadWorld, plus one second after it, and for the body of a full
    /// DeleteWorld. worldID reports 0 while it is set.
    /// </summary>
    private static bool            _loadingWorld;

    /// <summary>
    /// Draws a centred 512×128 box only when Start has flagged a missing folder. The nested
    /// flexible spaces centre the labels and the Close button both ways, and Close quits the
    /// application. The Begin and End layout calls must stay paired in reverse order, or IMGUI
    /// layout throws.
    /// </summary>
    void OnGUI()
    {
        if (zbdFolderError || mech3FolderNotFound)
        {
            float boxWidth = 512f;
            float boxHeight = 128f;
            // The area's top-left corner is half the box size up and left of the screen centre. On
            // a 1920×1080 screen that is (704, 476).
            GUILayout.BeginArea(new Rect(Screen.width / 2f - boxWidth / 2f, Screen.height / 2f - boxHeight / 2f, boxWidth, boxHeight));
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();

            if (zbdFolderError)
            {
                GUILayout.Label("ZBD folder not found!");
            }

            if (mech3FolderNotFound)
            {
                GUILayout.Label("Mech3 folder not found!");
            }

            if (zbdFolderError || mech3FolderNotFound)
            {
                if (GUILayout.Button("Close"))
                {
                    Application.Quit();
                }
            }

            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// A single holder shared by everything that reads the axes, created on first access. The
    /// Input_* callbacks write into it, so readers see the last value the input system pushed
    /// rather than polling a device.
    /// </summary>
    public static InputAxes inputAxes
    {
        get
        {
            if (_inputAxes == null)
            {
                _inputAxes = new InputAxes();
            }

            return _inputAxes;
        }
    }

    /// <summary>
    /// ReadUnprocessedValue returns the pointer position in screen pixels before any processors on
    /// the control are applied.
    /// </summary>
    public static Vector2 mousePosition
    {
        get { return Pointer.current.position.ReadUnprocessedValue(); }
    }

    /// <summary>
    /// Each Input_* method is meant as a callback on an input action. It copies the action's
    /// current value into the shared inputAxes. When an action is cancelled, ReadValue returns the
    /// default value, so the axis falls back to zero on release.
    /// </summary>
    public void Input_LeftRight(InputAction.CallbackContext context)
    {
        inputAxes.leftRight = context.ReadValue<float>();
    }

    public void Input_UpDown(InputAction.CallbackContext context)
    {
        inputAxes.upDown = context.ReadValue<float>();
    }

    public void Input_Twist(InputAction.CallbackContext context)
    {
        inputAxes.twist = context.ReadValue<float>();
    }

    public void Input_Pitch(InputAction.CallbackContext context)
    {
        inputAxes.pitch = context.ReadValue<float>();
    }

    public void Input_ThrottleSlider(InputAction.CallbackContext context)
    {
        inputAxes.throttleSlider = context.ReadValue<float>();
    }

    /// <summary>
    /// ReadValue&lt;Vector2&gt; needs an action whose control produces a Vector2. A float-valued
    /// binding here would throw InvalidOperationException.
    /// </summary>
    public void Input_MouseAxis(InputAction.CallbackContext context)
    {
        inputAxes.mouseAxis = context.ReadValue<Vector2>();
    }

    /// <summary>
    /// Only a networked custom area supplies a temperature. cCustomArea returns null whenever the
    /// game is offline, so single-player always reads 16.
    /// </summary>
    public static float temperature
    {
        get
        {
            return reader.cCustomArea != null ? reader.cCustomArea.temperature : 16;
        }
    }

    /// <summary>
    /// Exposes the loading flag read-only. Only LoadWorld and DeleteWorld change it.
    /// </summary>
    public static bool loadingWorld
    {
        get { return _loadingWorld; }
    }

    /// <summary>
    /// Returns 0 while a load is running or when no world is set, and -1 when no reader has been
    /// registered. Otherwise a networked custom area gives its own ID, and a normal world gives the
    /// NametoWorldID code. For example, cWorld "c4b" with no custom area gives 5.
    /// </summary>
    public static int worldID
    {
        get
        {
            if (loadingWorld)
            {
                return 0;
            }

            if (reader != null)
            {
                if (reader.world != null)
                {
                    return reader.cCustomArea != null ? reader.cCustomArea.ID : NametoWorldID(reader.cWorld);
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }
    }

    //Useful if you need to know what world ID you were just on in between interplanetary loading
    public static int worldIDUnsafe
    {
        // LoadWorld relies on this form. It compares asset shard channels while _loadingWorld is
        // still true, and at that point worldID would answer 0.
        get
        {

            if (reader != null)
            {
                if (reader.world != null)
                {
                    return reader.cCustomArea != null ? reader.cCustomArea.ID : NametoWorldID(reader.cWorld);
                }

                return 0;
            }

            return -1;
        }
    }

    /// <summary>
    /// Maps the six world codenames to 1 to 6. Any other name, including null, gives 0, because a
    /// switch on a null string falls to default. LoadWorld's customSky switch uses the same
    /// numbering, so sky 5 loads world "c4b".
    /// </summary>
    public static int NametoWorldID(string name)
    {
        switch (name)
        {
            case "c1":
                return 1;
            case "c2":
                return 2;
            case "c3":
                return 3;
            case "c4":
                return 4;
            case "c4b":
                return 5;
            case "t1":
                return 6;
            default:
                return 0;
        }
    }

    private NetBench _network;

    /// <summary>
    /// Caches the NetBench on this GameObject. When the component is absent the cache stays null,
    /// so the GetComponent lookup repeats on every access.
    /// </summary>
    public NetBench network
    {
        get
        {
            if (_network == null)
            {
                _network = gameObject.GetComponent<NetBench>();
            }

            return _network;
        }
    }

    private NetWrapper _netBenchWrapper;

    /// <summary>
    /// Offline this always returns null, which is why callers null-check it. Networked, the first
    /// access reuses an existing NetWrapper or adds one, so reading this property can create a
    /// component.
    /// </summary>
    public NetWrapper netBenchWrapper
    {
        get
        {
            if (networked)
            {
                if (_netBenchWrapper == null)
                {
                    _netBenchWrapper = gameObject.GetComponent<NetWrapper>();
                    if (_netBenchWrapper == null)
                    {
                        _netBenchWrapper = gameObject.AddComponent<NetWrapper>();
                    }
                }

                return _netBenchWrapper;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Drains the queue of animation events and prerequisites that were collected while a world was
    /// built. Each recognised type gets Recache, which an offline LoadWorld calls only after AI
    /// vehicles, mechs and turrets exist. Objects of any other type are skipped.
    /// </summary>
    internal void FineTuneAnimations()
    {
        foreach (object call in fineTuneCallAnimEvents)
        {
            if (call is AnimDef.Event.EventData.CallAnimation)
            {
                ((AnimDef.Event.EventData.CallAnimation)call).Recache();
            }
            else if (call is AnimDef.Event.EventData.StopAnimation)
            {
                ((AnimDef.Event.EventData.StopAnimation)call).Recache();
            }
            else if (call is AnimDef.Event.EventData.InvalidateAnimation)
            {
                ((AnimDef.Event.EventData.InvalidateAnimation)call).Recache();
            }
            else if (call is AnimDef.Event.EventData.ResetAnimation)
            {
                ((AnimDef.Event.EventData.ResetAnimation)call).Recache();
            }
            else if (call is AnimDef.ActivationPrereq)
            {
                ((AnimDef.ActivationPrereq)call).Recache();
            }
        }

        // The queue is emptied after each pass, so every entry is recached once per load and never
        // carried into the next world.
        fineTuneCallAnimEvents.Clear();
    }

    /// <summary>
    /// True only when a NetBench component exists and reports running. cCustomArea,
    /// netBenchWrapper, year, MoveToFirstAvailNavNode and LoadWorld all branch on it.
    /// </summary>
    public bool networked
    {
        get { return network != null && network.running; }
    }

    /// <summary>
    /// The value is clamped to [5, 10] on both read and write, so a stored 12 reads as 10 and
    /// assigning 3 stores 5. Without loaded settings it reads 10, and writes are dropped.
    /// </summary>
    public static float appliedTorsoTwist
    {
        get
        {
            return (reader != null && reader.quickSettings != null)
                ? Mathf.Clamp(reader.quickSettings.appliedTorsoTwist, 5, 10)
                : 10;
        }
        set
        {
            if (reader != null && reader.quickSettings != null)
            {
                reader.quickSettings.appliedTorsoTwist = Mathf.Clamp(value, 5, 10);
            }
        }
    }

    /// <summary>
    /// Clamped to [0.25, 1] both ways, so assigning 2 stores 1. Without loaded settings it reads
    /// 0.5, and writes are dropped.
    /// </summary>
    public static float torsoTwistMouseSens
    {
        get
        {
            return (reader != null && reader.quickSettings != null)
                ? Mathf.Clamp(reader.quickSettings.torsoTwistMouseSens, 0.25f, 1f)
                : 0.5f;
        }
        set
        {
            if (reader != null && reader.quickSettings != null)
            {
                reader.quickSettings.torsoTwistMouseSens = Mathf.Clamp(value, 0.25f, 1f);
            }
        }
    }

    /// <summary>
    /// Inversion is not stored separately. Any negative axisYsens counts as inverted, and missing
    /// settings count as not inverted.
    /// </summary>
    public static bool invertY
    {
        get { return reader != null && reader.quickSettings != null && reader.quickSettings.axisYsens < 0; }
    }

    /// <summary>
    /// Bit 0 is Unity's Default layer, so this mask is 1.
    /// </summary>
    public static LayerMask layer_solidGround    => 1 << 0;
    /// <summary>
    /// These masks are filled from named layers in Start and are empty (0) before then.
    /// LayerMask.GetMask leaves out any name that is not defined in the project's layers.
    /// </summary>
    public static LayerMask layer_noWalk;
    /// <summary>
    /// Recomputed on every access, so it picks up layer_damageCollider once Start has set it.
    /// Before that it holds only bit 0.
    /// </summary>
    public static LayerMask layer_noWeaponCollidees => layer_damageCollider | layer_solidGround;
    public static LayerMask layer_damageCollider;
    public static LayerMask layer_mech;
    public static LayerMask layer_transparentCollideable;

    private static EnginesReader _engines;

    /// <summary>
    /// Read once from the "EngineWeightGyro" text resource and then shared by the whole process,
    /// since both the field and the property are static.
    /// </summary>
    public static EnginesReader engines
    {
        get
        {
            if (_engines == null)
            {
                _engines = new EnginesReader();
                _engines.Load(Resources.Load("EngineWeightGyro") as TextAsset);
            }

            return _engines;
        }
    }

    private static CriticalsReader _rawBlueprints;

    /// <summary>
    /// Read once from the "defaultCriticals" text resource. Start pushes its contents into the
    /// vault after the teams are set up.
    /// </summary>
    public static CriticalsReader rawBlueprints
    {
        get
        {
            if (_rawBlueprints == null)
            {
                _rawBlueprints = new CriticalsReader();
                _rawBlueprints.Load(Resources.Load("defaultCriticals") as TextAsset);
            }

            return _rawBlueprints;
        }
    }

    //Also includes "NPC" mechs, not just the currently playing mech
    private List<Mech> _mechs;

    public List<Mech> mechs
    {
        get
        {
            if (_mechs == null)
            {
                _mechs = new List<Mech>();
            }

            return _mechs;
        }
    }

    private Mech _playerMech;

    /// <summary>
    /// Scans mechs for the first one in User control mode and caches it. If the cached mech has
    /// since left User mode, the cache is cleared and the property calls itself once, which runs
    /// the scan again.
    /// </summary>
    public Mech playerMech
    {
        get
        {
            if (_playerMech == null)
            {
                foreach (Mech mCheck in mechs)
                {
                    if (mCheck.controlMode == Mech.ControlMode.User)
                    {
                        _playerMech = mCheck;
                        break;
                    }
                }
            }
            else if (_playerMech.controlMode != Mech.ControlMode.User)
            {
                _playerMech = null;
                return playerMech;
            }

            return _playerMech;
        }
        // Assigning a mech that is not user-controlled is ignored. Assigning null clears the
        // cache, so the next read scans again.
        set
        {
            if (value != null)
            {
                if (value.controlMode == Mech.ControlMode.User)
                {
                    _playerMech = value;
                }
            }
            else
            {
                _playerMech = null;
            }
        }
    }

    static                          Main                            _reader;
    /// <summary>
    /// A set-once slot for the Main that owns the loaded data. Assignments are ignored while it
    /// holds a live object. Because the field is a UnityEngine.Object, a destroyed instance
    /// compares equal to null, and the slot can then be taken again. Start depends on this: a
    /// second Main that finds the slot filled destroys its own GameObject.
    /// </summary>
    public static                   Main                            reader
    {
        get { return _reader; }
        set
        {
            if (_reader == null)
            {
                _reader = value;
            }
        }
    }

    private static List<Variant> _variantSelection;

    /// <summary>
    /// On first access this reads usermechs.json from persistent data. Each entry is resolved
    /// through MechLab.allVariants by mech name and then variant name, and entries that do not
    /// resolve are skipped. A short list is padded with default Orion variants up to four, so two
    /// resolved entries gain two defaults. A longer list is kept as is until VariantSelectionClamp
    /// trims it.
    /// </summary>
    public static List<Variant> variantSelection
    {
        get
        {
            if (_variantSelection == null)
            {
                string jsonPath = Application.persistentDataPath + "/usermechs.json";
                if (File.Exists(jsonPath))
                {
                    string currentFileString = File.ReadAllText(jsonPath);
                    UserMechList userMechList = JsonUtility.FromJson<UserMechList>(currentFileString);

                    if (userMechList != null)
                    {
                        MainUI.MechLab.ReadAllVariants();

                        _variantSelection = new List<Variant>();

                        // ReadAllVariants runs just before this loop so that allVariants is filled
                        // before the names from the file are looked up.
                        foreach (UserMechListEntry entry in userMechList.variants)
                        {
                            Dictionary<string, Variant> variants;
                            if (MainUI.MechLab.allVariants.TryGetValue(entry.mech, out variants))
                            {
                                Variant variant;
                                if (variants.TryGetValue(entry.variant, out variant))
                                {
                                    _variantSelection.Add(variant);
                                }
                            }
                        }

                        if (_variantSelection.Count < 4)
                        {
                            do
                            {
                                _variantSelection.Add(new Variant(Mech.Chassis.Orion, true));
                            } while (_variantSelection.Count != 4);
                        }
                    }
                }
            }

            // Covers a missing file and a file that parses to null. Both cases end with four
            // default entries, so this getter never returns null.
            if (_variantSelection == null)
            {
                VariantSelectionEmptySet();
            }

            return _variantSelection;
        }
        // The list is replaced only when one already exists and the new value is a different
        // reference, and then both settings files are saved. Since the getter always creates a
        // list, this works once the selection has been read.
        set
        {
            if (value != _variantSelection && _variantSelection != null)
            {
                _variantSelection = value;
                reader.SaveSettings();
            }
        }
    }

    /// <summary>
    /// Produces the same four default Orion entries that the getter uses for padding. The getter
    /// falls back to this when no saved list can be read.
    /// </summary>
    internal static void VariantSelectionEmptySet()
    {
        _variantSelection = new List<Variant>
        {
            new(Mech.Chassis.Orion, true),
            new(Mech.Chassis.Orion, true),
            new(Mech.Chassis.Orion, true),
            new(Mech.Chassis.Orion, true)
        };
    }

    private static Variant _lastMechlabVariant;

    /// <summary>
    /// Defaults to the first entry of the selection, and is null only when the selection is empty.
    /// </summary>
    public static Variant lastMechlabVariant
    {
        get
        {
            if (variantSelection.Count > 0)
            {
                if (_lastMechlabVariant == null)
                {
                    _lastMechlabVariant = variantSelection[0];
                }

                return _lastMechlabVariant;
            }

            _lastMechlabVariant = null;
            return _lastMechlabVariant;
        }
        // A value already in the selection simply becomes current. A new value takes over the slot
        // of the previous current variant, so the list keeps its length: with [A, B, C, D] and B
        // current, setting X gives [A, X, C, D]. If the previous one is not in the list, the new
        // value is appended. Setting null only clears the current pointer.
        set
        {
            if (value != _lastMechlabVariant)
            {
                if (value != null)
                {
                    if (variantSelection.Contains(value))
                    {
                        _lastMechlabVariant = value;
                    }
                    else
                    {
                        if (_lastMechlabVariant != null && variantSelection.Contains(_lastMechlabVariant))
                        {
                            int indexOfLast = variantSelection.IndexOf(_lastMechlabVariant);
                            variantSelection[indexOfLast] = value;
                        }
                        else
                        {
                            variantSelection.Add(value);
                        }
                    }
                }

                _lastMechlabVariant = value;
            }
        }
    }

    /// <summary>
    /// Moves the current variant one step forward and returns it, wrapping from the last entry to
    /// the first. With four entries and index 3 current, the next one is index 0.
    /// </summary>
    public static Variant nextVariant
    {
        get
        {
            if (lastMechlabVariant != null)
            {
                int index = variantSelection.IndexOf(_lastMechlabVariant);
                if (variantSelection.Count == index + 1 && variantSelection.Count > 1)
                {
                    index = 0;
                }
                else
                {
                    index += 1;
                }

                lastMechlabVariant = variantSelection[index];
                return lastMechlabVariant;
            }

            return null;
        }
    }

    private LinkedList<TransformOperator> _tOperators;

    /// <summary>
    /// Created empty on first access.
    /// </summary>
    public LinkedList<TransformOperator> tOperators
    {
        get
        {
            if (_tOperators == null)
            {
                _tOperators = new LinkedList<TransformOperator>();
            }

            return _tOperators;
        }
    }

    /// <summary>
    /// The game's root folder. Start takes it from settings and falls back to two folders above the
    /// data path when the configured folder is missing.
    /// </summary>
    public string mech3GameLocation;
    /// <summary>
    /// Always the "zbd" subfolder of mech3GameLocation. Per-world archives sit in subfolders of it
    /// named by world codename.
    /// </summary>
    public string mech3ZbdLocation;
    /// <summary>
    /// The world codename. It is used as the archive subfolder name, as the NametoWorldID key and
    /// as the name of the interp script ("c2" runs "c2.gs").
    /// </summary>
    public string cWorld;
    /// <summary>
    /// The mission map name. The characters after the sixth form the mission code that LoadWorld
    /// uses for waynets, sequences and fog.
    /// </summary>
    public string cMap;

    /// <summary>
    /// These read quickSettings on every access, so they need Start to have loaded the settings
    /// first.
    /// </summary>
    public string PMGameLocation => quickSettings.pmLocation;

    public string PMZbdLocation => quickSettings.pmLocation + "/zbd";

    public bool usePMData => quickSettings.usePMData;

    //Related to the last loaded world

    private CustomAreaData _cCustomArea;

    /// <summary>
    /// A custom area is kept only while networked. An offline read also clears the stored value, so
    /// an area set during a session is forgotten the first time it is read after the network stops.
    /// Offline assignments are ignored.
    /// </summary>
    public CustomAreaData cCustomArea
    {
        get
        {
            if (networked)
            {
                return _cCustomArea;
            }

            _cCustomArea = null;
            return _cCustomArea;
        }
        set
        {
            if (networked)
            {
                _cCustomArea = value;
            }
        }
    }

    //Sound definition data from READER.ZBD
    public JSONNode mainReaderSoundDefs;

    public Wrapper.RawDataBlock[] _rawMainReaderData;

    /// <summary>
    /// Parsed from zbd/reader.zbd as GameType.Mw on first successful access. That same pass parses
    /// the "sounds" block into mainReaderSoundDefs, so that field stays null until this getter has
    /// been read. A null result from ReaderMain is not cached, and the read is tried again next
    /// time.
    /// </summary>
    public Wrapper.RawDataBlock[] rawMainReaderData
    {
        get
        {
            if (_rawMainReaderData == null)
            {
                Wrapper.RawDataBlock[] blocks = Wrapper.ReaderMain(mech3GameLocation + "/zbd/reader.zbd", GameType.Mw);
                if (blocks != null)
                {
                    _rawMainReaderData = blocks;
                    mainReaderSoundDefs = JSON.Parse(Wrapper.GetBlockEntry(_rawMainReaderData, "sounds").dataAsText);
                }
            }

            return _rawMainReaderData;
        }
    }

    public JSONNode PMReaderSoundDefs;

    public Wrapper.RawDataBlock[] _PMMainReaderData;

    /// <summary>
    /// Works the same way as rawMainReaderData, but reads from the folder in PMGameLocation as
    /// GameType.Pm and fills PMReaderSoundDefs.
    /// </summary>
    public Wrapper.RawDataBlock[] PMMainReaderData
    {
        get
        {
            if (_PMMainReaderData == null)
            {
                Wrapper.RawDataBlock[] blocks = Wrapper.ReaderMain(PMGameLocation + "/zbd/reader.zbd", GameType.Pm);
                if (blocks != null)
                {
                    _PMMainReaderData = blocks;
                    PMReaderSoundDefs = JSON.Parse(Wrapper.GetBlockEntry(_PMMainReaderData, "sounds").dataAsText);
                }
            }

            return _PMMainReaderData;
        }
    }

    static Vault _vault;

    /// <summary>
    /// A shared store created on first access. Start fills it from rawBlueprints, and LoadWorld
    /// asks it to recache weapon graphics.
    /// </summary>
    public static Vault vault
    {
        get
        {
            if (_vault == null)
            {
                _vault = new Vault();
            }

            return _vault;
        }
    }

    /// <summary>
    /// Keys in mechlib.items are lower-case, so the name is lower-cased first. A missing name
    /// throws KeyNotFoundException. The lookup goes through reader, not through this instance.
    /// </summary>
    public ModelMw LoadData_MechnameAndPrefix(string fileName)
    {
        fileName = fileName.ToLowerInvariant();
        Debug.Log("Loading '" + fileName + "'");
        return reader.mechlib.items[fileName];
    }

    public ModelPm LoadData_MechnameAndPrefixPM(string fileName)
    {
        fileName = fileName.ToLowerInvariant();
        Debug.Log("Loading '" + fileName + "'");
        return reader.mechlibPM.items[fileName];
    }

    //Not per world. word-agnostic-sound definitions.

    public Dictionary<string, ZSound> sounds;

    /// <summary>
    /// Built from interp.zbd at startup. LoadWorld runs "&lt;cWorld&gt;.gs" through it for each
    /// world.
    /// </summary>
    public ZInterp interp;

    //Mech related-data

    public Dictionary<string, Motion<Quaternion, Vector3>> motions;
    /// <summary>
    /// Motions are keyed by name. Their frames were converted by LoadMotions, with HackRotation
    /// applied to rotations and translations mirrored, before they were stored here.
    /// </summary>
    public MechlibArchiveMw mechlib;

    public Dictionary<string, Motion<Quaternion, Vector3>> motionsPM;
    public MechlibArchivePm mechlibPM;

    //Related to the last loaded world

    private ZRoot _world;

    /// <summary>
    /// The backing field changes only when a different reference is assigned. DeleteWorld sets it
    /// to null.
    /// </summary>
    public ZRoot world
    {
        get { return _world; }
        set
        {
            if (value != _world)
            {
                _world = value;
            }
        }
    }

    //Note about materials:
    //ZMaterial is a type made from parsing Mech3's material structure. Textured or colored property should not be null. A ZMaterial is made for every material
    //in the provided Mech3DotNet material array.
    //If the ZMaterial is a ZMaterialTextured it stores the texture as a 2D Unity texture in the tex variable and Mech3's texture information in the texInfo variable
    //If the ZMaterial is a ZMaterialColored it stores the texture as a color in the color variable and Mech3's material specular parameter in the specular variable

    //A Unity Material can be assigned to the finalMaterial property of a ZMaterial
    //Most %Zmaterial in a ZWorld will need a copy of a Unity Material since the Mech3 texture TerrainType and Tiling parameters could be different.
    //However some materials share the same data, so you can share the assigned Unity Materials.

    public static Material defaultColored;

    /// <summary>
    /// Start creates this and the other default materials as instances of Resources assets.
    /// defaultColored is a separate instance of the same asset, so changing one does not change the
    /// other.
    /// </summary>
    public static Material defaultMaterial;

    public static Material defaultMaterialAlpha;

    /// <summary>
    /// Put on every placeholder cube that GenerateNodeGameObject creates for a node.
    /// </summary>
    public static Material dummyMaterial;

    [Space]



    public Dictionary<string, ZTexture> mechTexturesMW;

    /// <summary>
    /// Rebuilt by MechMaterialDataSetupMW from mechlib.materials. Index k matches material index k
    /// of the mech library, which is the index polygons refer to.
    /// </summary>
    public ZMaterial[] mechMaterialsMW;

    public Dictionary<string, ZTexture> mechTexturesPM;

    public ZMaterial[] mechMaterialsPM;

    [TextArea]
    public string output;

    public List<object> _fineTuneCallAnimEvents;

    /// <summary>
    /// Animation objects queue here while a world is built. FineTuneAnimations drains the queue
    /// after all world objects exist.
    /// </summary>
    public List<object> fineTuneCallAnimEvents
    {
        get {
            if (_fineTuneCallAnimEvents == null)
            {
                _fineTuneCallAnimEvents = new List<object>();
            }
            return _fineTuneCallAnimEvents;
        }
    }

    private bool showNets = false;

    /// <summary>
    /// Builds a name-to-ZSound table. The high-definition archive is tried first and the
    /// low-definition one only if it fails. Loose .wav files in the zbd folder are read last, so a
    /// loose file replaces an archived sound with the same name. Failures are logged and skipped.
    /// </summary>
    static Dictionary<string, ZSound> LoadSounds(string zbdPath)
    {
        Dictionary<string, ZSound> sounds = new Dictionary<string, ZSound>(1000);

        // Every source passes through this callback. The key is the file name without extension,
        // so a later sound with the same name overwrites an earlier one.
        UnitySounds.ReadSoundCb createSound = (filename, channels, frequency, samples) =>
        {
            var name  = Path.GetFileNameWithoutExtension(filename);
            // Samples arrive interleaved, so the frame count is the total divided by the channel
            // count. For example, 88200 floats in stereo give 44100 frames.
            int count = samples.Length / channels;

            // The stream flag is false, so the clip is fully loaded and SetData can write all
            // samples from offset 0.
            AudioClip clip = AudioClip.Create(name, count, channels, frequency, false);
            clip.SetData(samples, 0);

            sounds[name] = new ZSound
            {
                name   = name,
                clip   = clip,
                looped = false
            };
        };

        // Only archive read failures are caught here. An exception from listing the folder below
        // reaches Start, which wraps this call in its own try block.
        try
        {
            UnitySounds.ReadSoundsAsWav(Path.Combine(zbdPath, "soundsH.zbd"), GameType.Mw, createSound);
        }
        catch
        {
            UnityEngine.Debug.LogError(
                "High definition sound files archive not found. Attempt to load low definition sound file archive instead.");

            try
            {
                UnitySounds.ReadSoundsAsWav(Path.Combine(zbdPath, "soundsL.zbd"), GameType.Mw, createSound);
            }
            catch
            {
                UnityEngine.Debug.LogError(
                    "Not even a low definition sound files archive was found. This is kind of bad.");
            }
        }

        foreach (string file in Directory.GetFiles(zbdPath))
        {
            // The check is case-sensitive, so a name ending in ".WAV" is not picked up.
            if (file.EndsWith(".wav"))
            {
                try
                {
                    UnitySounds.ReadSoundAsWav(file, createSound);
                }
                catch
                {
                    UnityEngine.Debug.LogError(file + " could not be loaded.");
                }
            }
        }

        return sounds;
    }

    static ZInterp LoadInterp(string zbdPath) { return new ZInterp(Interp.ReadAsDict(Path.Combine(zbdPath, "interp.zbd")));
    }

    /// <summary>
    /// Decodes every image in a texture archive into a Texture2D and keys it by lower-case name.
    /// The path is zbdPath, then worldName when given, then fileName. For example, ("zbd", "c1",
    /// "rtexture.zbd") reads zbd/c1/rtexture.zbd, and a null worldName reads straight from zbd.
    /// </summary>
    public static Dictionary<string, ZTexture> LoadTextures(string zbdPath, string worldName, string fileName)
    {
        string myPath = zbdPath;
        if (worldName != null)
        {
            myPath = Path.Combine(myPath, worldName);
        }

        myPath = Path.Combine(myPath, fileName);

        //Mission chassis skin textures are fileName

        //Terrain textures and some other object textures are "rtexture.zbd"
        //READER.ZBD has some one off textures as well

        Dictionary<string, FusedTexture> textures = Textures.ReadAsDict(myPath);

        Dictionary<string, ZTexture> zTextures = new Dictionary<string, ZTexture>(textures.Count);

        foreach (var (key, fusedTexture) in textures)
        {
            // Both Simple and Full source alpha map to Full, so GetMaterial gives either kind the
            // transparent material.
            ZTexture.AlphaMode alphaMode = ZTexture.AlphaMode.None;
            switch (fusedTexture.info.alpha)
            {
                case TextureAlpha.None:
                    break;
                case TextureAlpha.Simple:
                case TextureAlpha.Full:
                    alphaMode = ZTexture.AlphaMode.Full;
                    break;
            }

            // LoadImage replaces the size and format with those of the encoded data, so the 2×2
            // size is only a placeholder. The texture keeps the archive's original casing as its
            // name, and GetMaterial compares against that name.
            var texture2D = new Texture2D(2, 2);
            texture2D.LoadImage(fusedTexture.data);
            texture2D.name = key;

            // Two archive names that differ only in case would collide here, and Dictionary.Add
            // would throw.
            zTextures.Add(key.ToLowerInvariant(),
                new ZTexture
                {
                    name = key.ToLowerInvariant(),
                    alpha = alphaMode,
                    texture = texture2D
                });

            // Wrap modes are set after the entry is stored, but the entry holds the same Texture2D
            // reference, so they still apply. A stretched axis is clamped so its edge pixels do
            // not wrap around.
            switch (fusedTexture.info.stretch)
            {
                case TextureStretch.Horizontal:
                    texture2D.wrapModeU = TextureWrapMode.Clamp;
                    break;
                case TextureStretch.Vertical:
                    texture2D.wrapModeV = TextureWrapMode.Clamp;
                    break;
                case TextureStretch.Both:
                    texture2D.wrapMode = TextureWrapMode.Clamp;
                    break;
            }
        }

        return zTextures;
    }

    /// <summary>
    /// Reads motion.zbd for the given game type and rewrites every frame in place. Rotations go
    /// through HackRotation, and translations are mirrored when mirrorData is set, so (1, 2, 3)
    /// becomes (-1, 2, 3).
    /// </summary>
    private Dictionary<string, Motion<Quaternion, Vector3>> LoadMotions(string zbdPath, GameType gameType = GameType.Mw) {
        //motion.zbd
        var motions = Motions<Quaternion, Vector3>.ReadAsDict(Path.Combine(zbdPath, "motion.zbd"), gameType);

        foreach (var motion in motions.Values)
        {
            foreach (var part in motion.parts)
            {
                foreach (var frame in part.frames)
                {
                    frame.rotation = HackRotation(frame.rotation);

                    if (mirrorData) {
                        frame.translation = Vector3.Reflect(frame.translation, Vector3.right);
                    }
                }
            }
        }

        return motions;
    }

    /// <summary>
    /// Throws when the archive is missing. Start uses the PM form of this call as its probe for
    /// whether the PM data exists.
    /// </summary>
    internal MechlibArchiveMw LoadMechlib(string zbdPath)
    {
        //Mechlib.zbd
        return MechlibArchiveMw.Read(System.IO.Path.Combine(zbdPath, "mechlib.zbd"));
    }

    internal MechlibArchivePm LoadMechlibPM(string zbdPath)
    {
        //Mechlib.zbd
        return MechlibArchivePm.Read(System.IO.Path.Combine(zbdPath, "mechlib.zbd"));
    }

    /// <summary>
    /// The three static loaders read zbd/&lt;world&gt;/gamez.zbd with the reader type that matches
    /// the game.
    /// </summary>
    private static GameZDataMw LoadGamezMw(string zbdPath, string world)
    {
        //Mission/World data

        return GameZDataMw.Read(Path.Combine(zbdPath, world, "gamez.zbd"));
    }

    private static GameZDataRc LoadGamezRc(string zbdPath, string world)
    {
        //Mission/World data

        return GameZDataRc.Read(Path.Combine(zbdPath, world, "gamez.zbd"));
    }

    private static GameZDataPm LoadGamezPm(string zbdPath, string world)
    {
        //Mission/World data

        return GameZDataPm.Read(Path.Combine(zbdPath, world, "gamez.zbd"));
    }

    /// <summary>
    /// These instance wrappers resolve the world folder against mech3ZbdLocation.
    /// </summary>
    public GameZDataMw LoadGamezMw(string world) { return LoadGamezMw(mech3ZbdLocation, world); }
    public GameZDataPm LoadGamezPm(string world) { return LoadGamezPm(mech3ZbdLocation, world); }

    public GameZDataRc LoadGamezRc(string world) { return LoadGamezRc(mech3ZbdLocation, world); }

    /// <summary>
    /// Logs the exception, then pauses play mode in the editor or quits a player build.
    /// </summary>
    private static void DebugOrDie(Exception ex)
    {
        Debug.LogException(ex);
        if (Application.isEditor)
        {
            Debug.Break();
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Writes the current settings to unMech3Settings.json in persistent data. When no settings
    /// exist yet, defaults are made first from the current location and world with a Shadowcat
    /// chassis. usermechs.json is written only when a variant list has already been created, so
    /// saving never triggers the file read in variantSelection.
    /// </summary>
    public void SaveSettings()
    {
        if (quickSettings == null)
        {
            quickSettings = new QuickSettings();

            quickSettings.mech3GameLocation = mech3GameLocation;

            quickSettings.map = this.cWorld;

            quickSettings.chassis = Mech.Chassis.Shadowcat;
        }

        string textJson = JsonUtility.ToJson(quickSettings);

        File.WriteAllText(Application.persistentDataPath + "/unMech3Settings.json", textJson);

        if (_variantSelection != null)
        {
            File.WriteAllText(Application.persistentDataPath + "/usermechs.json", JsonUtility.ToJson(new UserMechList(_variantSelection)));
        }
    }

    /// <summary>
    /// Runs the arguments that followed "-minimal" in order, at least one frame apart. Each
    /// argument is split at its first colon only, so "-server:host:7777" gives ["-server",
    /// "host:7777"]. Case values are then split again on every colon.
    /// </summary>
    IEnumerator MinimalArgCorutine(List<string> args)
    {
        if (minimal)
        {

            // Waiting until the end of the first frame lets every object's Start finish before the
            // commands run.
            yield return new WaitForEndOfFrame();

            foreach (string arg in args)
            {
                string[] parameters = arg.Split(new[] { ':' }, 2);

                switch (parameters[0])
                {
                    case "-server":
                        // A server value must split into exactly host and port. Anything else is
                        // skipped without logging.
                        parameters = parameters[1].Split(new[] { ':' });
                        if (parameters.Length == 2)
                        {
                            string serverAddress = NetWrapper.GetIP(parameters[0]);
                            int serverPort = 0;
                            // A port that does not parse stays 0.
                            int.TryParse(parameters[1], out serverPort);
                            network.QuickJoin(serverAddress, serverPort);

                            bool connected = false;
                            float waited = 0f;
                            // Polls once per end of frame until the local side is running with
                            // full authority. It gives up once the summed Time.deltaTime passes 2
                            // seconds.
                            while (true)
                            {
                                waited += Time.deltaTime;

                                if (network.running && network.fullAuthLocal)
                                {
                                    connected = true;
                                    break;
                                }

                                if (waited > 2f)
                                {
                                    break;
                                }

                                yield return new WaitForEndOfFrame();
                            }

                            if (connected)
                            {
                                Debug.LogError("Connected to " + parameters[0]);
                            }
                            else
                            {
                                Debug.LogError("Could not connect to " + parameters[0]);
                            }
                        }

                        break;
                    // Only acts while the network is running. The value must split into two colon
                    // parts, and only the second part is sent: "-adminlogin:a:b" runs the console
                    // command "adminlogin b".
                    case "-adminlogin":
                        if (network.running)
                        {
                            parameters = parameters[1].Split(new[] { ':' });
                            if (parameters.Length == 2)
                            {
                                MainUI.ConsoleExecute("adminlogin " + parameters[1]);
                                yield return new WaitForEndOfFrame();

                                bool success = false;

                                // Waits up to 2 seconds of frame time for the wrapper to report
                                // admin rights.
                                float timeOut = 0f;
                                while (true)
                                {
                                    if (netBenchWrapper != null && netBenchWrapper.admin)
                                    {
                                        success = true;
                                    }

                                    if (success)
                                    {

                                        break;
                                    }

                                    timeOut += Time.deltaTime;

                                    if (timeOut > 2f)
                                    {
                                        break;
                                    }

                                    yield return new WaitForEndOfFrame();
                                }

                                if (success)
                                {
                                    Debug.LogError("Logged in as admin");
                                }
                                else
                                {
                                    Debug.LogError("Could not login as admin using the supplied credentials");
                                }

                                yield return new WaitForEndOfFrame();
                            }
                        }

                        break;
                    // Runs the batch through the console and then waits one extra second, so later
                    // arguments start after the batch has had time to take effect.
                    case "-readbatch":
                        MainUI.ConsoleExecute("readbatch " + parameters[1]);
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForSeconds(1f);
                        break;
                    // The network is shut down one frame before quitting.
                    case "-exit":
                        if (network.running)
                        {
                            network.ShutDown();
                        }

                        yield return new WaitForEndOfFrame();

                        Application.Quit();

                        break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Reads settings and locates the game folders. The first Main registers as reader and loads
    /// the shared sounds, interp, mech textures, motions and mech library, then sets layers and
    /// materials, team relations and blueprints, and parses a launch URI last. The order matters:
    /// teams must exist before MultiplayerCommandParse looks them up.
    /// </summary>
    void Start()
    {
        //Maybe not a good idea but I need to insure this culture crap never gets annoying culture rules
        Thread.CurrentThread.CurrentCulture   = CultureInfo.InvariantCulture;
        // With both cultures set to invariant, numbers parse and print with '.' as the decimal
        // mark on any system locale.
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

        string[] args = System.Environment.GetCommandLineArgs();
        List<string> minimalArgs = null;
        // The first argument is the executable path. Once "-minimal" is seen, every later
        // argument, including a URI-style one, goes to minimalArgs without being checked. The flag
        // itself is not queued.
        foreach (string arg in args)
        {
            if (!minimal)
            {
                if (arg == "-minimal")
                {
                    minimal = true;
                    reader = this;
                }

                // The 11 characters are the scheme prefix, and the length test requires something
                // after it.
                if (arg.Length > 11 && arg.Substring(0, 11) == "mech3org://")
                {
                    URI = arg;
                }
            }
            else
            {
                if (minimalArgs == null)
                {
                    minimalArgs = new List<string>();
                }

                minimalArgs.Add(arg);
            }
        }

        if (minimal && minimalArgs != null && minimalArgs.Count > 0)
        {
            StartCoroutine(MinimalArgCorutine(minimalArgs));
        }

        if (!minimal)
        {
            Thread.CurrentThread.CurrentCulture   = CultureInfo.InvariantCulture;
            //Load Unity specific settings

            string settingsPath = Application.persistentDataPath + "/unMech3Settings.json";

            Debug.Log("Settings path: " + settingsPath);

            // On first run, SaveSettings writes defaults so that the read below always finds a
            // file.
            if (!File.Exists(settingsPath))
            {
                SaveSettings();
            }

            if (File.Exists(settingsPath))
            {
                string currentFileString = File.ReadAllText(settingsPath);
                quickSettings = JsonUtility.FromJson<QuickSettings>(currentFileString);

                if (quickSettings != null)
                {
                    // Probes the PM data by loading its mech library. If that fails, PM is
                    // switched off in the settings and the change is saved, so later runs skip the
                    // probe.
                    if (quickSettings.usePMData)
                    {
                        try
                        {
                            LoadMechlibPM(quickSettings.pmLocation + "/zbd");
                            Debug.Log("Pirate's Moon successfully located.");
                        }
                        catch
                        {
                            //The game data in the placeholder location couldn't be loaded so we can safely disable it

                            Debug.Log("Pirate's Moon could not be located. Disabling...");

                            quickSettings.pmLocation = "";
                            quickSettings.usePMData = false;

                            SaveSettings();
                        }
                    }

                    mech3GameLocation = quickSettings.mech3GameLocation;

                    // When the configured folder does not exist, the game folder is assumed to be
                    // two levels above the data path.
                    if (!Directory.Exists(mech3GameLocation))
                    {
                        mech3GameLocation = Application.dataPath + "/../..";
                    }

                    Debug.Log("Game location path: " + mech3GameLocation);

                    mech3ZbdLocation = Path.Combine(mech3GameLocation, "zbd");

                    cWorld = quickSettings.map;

                    // If zbd is missing, nothing is loaded and OnGUI shows the error box instead.
                    if (Directory.Exists(mech3ZbdLocation))
                    {
                        // Only the first Main loads data. A later one finds reader set and
                        // destroys its own GameObject.
                        if (reader == null)
                        {
                            reader = this;

                            //Load up the required game data and store them in this instance. It's used by many different parts of the game
                            try
                            {
                                // All MW data loads first. PM data loads only when the settings
                                // enable it. Any exception skips the rest of the block, shows a
                                // delayed message box, and then pauses the editor or quits a build
                                // through DebugOrDie.
                                reader.sounds     = LoadSounds(mech3ZbdLocation);
                                reader.interp     = LoadInterp(mech3ZbdLocation);
                                reader.mechTexturesMW  = LoadTextures(mech3ZbdLocation, null, "rmechtex.zbd");
                                reader.motions    = LoadMotions(mech3ZbdLocation);
                                reader.mechlib    = LoadMechlib(mech3ZbdLocation);

                                 if (usePMData)
                                 {
                                     reader.mechTexturesPM = LoadTextures(PMZbdLocation, null, "rmechtex.zbd");
                                     reader.motionsPM = LoadMotions(PMZbdLocation, GameType.Pm);
                                     reader.mechlibPM = LoadMechlibPM(PMZbdLocation);
                                 }
                            }
                            catch (Exception ex)
                            {
                                StartCoroutine(MessageBox.MessageBoxDelayed(1,
                                    ex.Message));

                                DebugOrDie(ex);
                            }

                            layer_noWalk = LayerMask.GetMask("NonWalkable");
                            layer_damageCollider = LayerMask.GetMask("DamageCollider");
                            layer_mech = LayerMask.GetMask("Mech");
                            // Bit 0 gives layer index 0 when Object3d_ApplyMesh takes the base-2
                            // log of this mask.
                            layer_transparentCollideable = 1 << 0;

                            // Every default comes from Resources and is instantiated, so runtime
                            // changes do not touch the project asset.
                            defaultMaterial =
                                Instantiate(Resources.Load("Materials/DefaultZ") as Material);
                            defaultColored =
                                Instantiate(Resources.Load("Materials/DefaultZ") as Material);
                            defaultMaterialAlpha =
                                Instantiate(Resources.Load("Materials/DefaultZ_Trans") as Material);
                            dummyMaterial = Instantiate(Resources.Load("Materials/Dummy") as Material);

                            // Enumerating rawMainReaderData forces reader.zbd to be read and its
                            // sound definitions parsed during startup.
                            foreach (var block in rawMainReaderData)
                            {
                            }

                            //Team related data setup

                            /*
                             *  Belligerences we test for.
                             *  (nuetral) means we always derive a comparison result that at the very least there is no animosity between us.
                             *          A bandit could kill a merc, but the merc wouldn't kill a bandit just for being a mech.
                             *   (enemy) means we will always consider them a target, even if they are not hostile.
                             *    (ally) means as a very last resort they are allowed to shoot at our friendlies, but at the very least will never shoot us.
                             */

                            IFF lhorse = new IFF("Eridani Light Horse", "Light Horse", "lhorse", IFF.TeamType.Mercenary);
                            // The loop below works on IFF.teams rather than on these locals, and
                            // compares against comstar by reference.
                            IFF smoke = new IFF("Smoke Jaguar", "Jaguar", "jaguar", IFF.TeamType.Clan);
                            IFF falcon = new IFF("Jade Falcon", "Falcon", "falcon", IFF.TeamType.Clan);
                            IFF wolf = new IFF("Wolf", "Wolf", "wolf", IFF.TeamType.Clan);
                            IFF bear = new IFF("Ghost Bear", "Ghost Bear", "bear", IFF.TeamType.Clan);
                            IFF davion = new IFF("Federated Suns", "Federal", "davion", IFF.TeamType.InnerSphere);
                            IFF steiner = new IFF("Lyran Commonwealth", "Lyran", "steiner", IFF.TeamType.InnerSphere);
                            IFF kurita = new IFF("Draconis Combine", "Kuritan", "kurita", IFF.TeamType.InnerSphere);
                            IFF liao = new IFF("Capellan Confederation", "Capellan", "liao", IFF.TeamType.InnerSphere);
                            IFF marik = new IFF("Free Worlds League", "Leaguer", "marik", IFF.TeamType.InnerSphere);
                            IFF comstar = new IFF("Comstar", "Phone Operator", "comstar", IFF.TeamType.InnerSphere);
                            IFF pirate = new IFF("New Belt Pirates", "Pirate", "pirate", IFF.TeamType.Pirate);
                            IFF taurian = new IFF("Taurian Concordat", "Taurian", "taurian", IFF.TeamType.InnerSphere);

                            IFF graydeath = new IFF("Gray Death Legion", "Legionnaire", "graydeath",
                                IFF.TeamType.Mercenary);
                                IFF sraven = new IFF("Snow Raven", "Raven", "sraven", IFF.TeamType.Clan);
                                IFF dshark = new IFF("Diamond Shark", "Shark", "dshark", IFF.TeamType.Clan);

                            // These pairwise settings come before the blanket rules. The loop can
                            // still overwrite them where it matches: every team is set Enemy
                            // toward pirate, and comstar ends Neutral toward all teams.
                            lhorse.SetBelligerance(smoke, IFF.Belligerance.Enemy);
                            kurita.SetBelligerance(marik, IFF.Belligerance.Allied);
                            kurita.SetBelligerance(liao, IFF.Belligerance.Allied);
                            kurita.SetBelligerance(steiner, IFF.Belligerance.Enemy);
                            kurita.SetBelligerance(davion, IFF.Belligerance.Enemy);
                            steiner.SetBelligerance(davion, IFF.Belligerance.Allied);
                            steiner.SetBelligerance(marik, IFF.Belligerance.Enemy);
                            steiner.SetBelligerance(liao, IFF.Belligerance.Enemy);
                            marik.SetBelligerance(liao, IFF.Belligerance.Enemy);
                            davion.SetBelligerance(liao, IFF.Belligerance.Enemy);
                            taurian.SetBelligerance(marik, IFF.Belligerance.Allied);
                            taurian.SetBelligerance(davion, IFF.Belligerance.Enemy);
                            taurian.SetBelligerance(steiner, IFF.Belligerance.Enemy);
                            taurian.SetBelligerance(liao, IFF.Belligerance.Enemy);
                            graydeath.SetBelligerance(marik, IFF.Belligerance.Allied);
                            graydeath.SetBelligerance(liao, IFF.Belligerance.Enemy);

                            {
                                // ind counts teams in enumeration order and selects their
                                // description.
                                int ind = 0;
                                foreach (IFF team in IFF.teams.Values)
                                {
                                    //generalized attitudes that clans enemy all non-clans and ally amongst one another

                                    if (team.teamType == IFF.TeamType.Clan)
                                    {
                                        // For each clan team, every InnerSphere team is set Enemy
                                        // toward it and every other clan is set Allied toward it.
                                        // Mercenary and Pirate teams are left alone here.
                                        foreach (IFF otherTeam in IFF.teams.Values)
                                        {
                                            //if we are not ourself
                                            if (otherTeam != team)
                                            {
                                                //if we are a don't-touchy-plz-rez-pawn then all clans hate us
                                                if (otherTeam.teamType == IFF.TeamType.InnerSphere)
                                                {
                                                    otherTeam.SetBelligerance(team, IFF.Belligerance.Enemy);
                                                } // we are also a clanner in which case we are allied
                                                else
                                                {
                                                    if (otherTeam.teamType == IFF.TeamType.Clan)
                                                    {
                                                        otherTeam.SetBelligerance(team, IFF.Belligerance.Allied);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // since I deleted the pirates team info to just code it here ¯\_(ツ)_/¯
                                        if (team.teamType == IFF.TeamType.Pirate)
                                        {
                                            // Every team, pirate included, is set Enemy toward a
                                            // Pirate team.
                                            foreach (IFF otherTeam in IFF.teams.Values)
                                            {
                                                otherTeam.SetBelligerance(team, IFF.Belligerance.Enemy);
                                            }
                                        }
                                    }

                                    team.info = teamDescriptions[ind];

                                    // This runs after the clan and pirate rules for the same team,
                                    // so comstar's Enemy settings from those rules are replaced
                                    // with Neutral. Comstar ends neutral toward every other team.
                                    if (team != comstar)
                                    {
                                        comstar.SetBelligerance(team, IFF.Belligerance.Neutral);
                                    }

                                    ind++;
                                }

                                // These rivalries must come after the loop, or its blanket
                                // clan-to-clan Allied settings would overwrite them.
                                wolf.SetBelligerance(falcon, IFF.Belligerance.Enemy);
                                wolf.SetBelligerance(smoke, IFF.Belligerance.Enemy);

                                dshark.SetBelligerance(sraven, IFF.Belligerance.Enemy);
                                dshark.SetBelligerance(wolf, IFF.Belligerance.Enemy);
                                dshark.SetBelligerance(falcon, IFF.Belligerance.Enemy);

                                sraven.SetBelligerance(falcon, IFF.Belligerance.Enemy);

                                // MultiplayerCommandParse runs last because it looks up teams by
                                // name.
                                rawBlueprints.AddToVault(vault);

                                MultiplayerCommandParse();
                            }
                        }
                        else
                        {
                            // Destroying the whole GameObject also removes this duplicate Main.
                            Destroy(gameObject);
                        }
                    }
                    else
                    {
                        // mech3FolderNotFound is set only when the root folder is missing as well,
                        // so OnGUI can tell the two cases apart.
                        zbdFolderError = true;
                        mech3FolderNotFound = !Directory.Exists(mech3GameLocation);
                    }
                }
            }

            // -1 - (1 << 10) has every bit set except bit 10, so the camera renders all layers but
            // layer 10.
            UnityEngine.Camera.main.cullingMask = -1 - (1 << 10);

            // With vSyncCount at 1, Unity ignores targetFrameRate on most platforms and paces
            // frames by vertical sync.
            Application.targetFrameRate = 60;

            QualitySettings.vSyncCount = 1;
        }
        else
        {
            reader = this;
        }
    }

    /// <summary>
    /// Reads the launch URI after the scheme prefix as six colon-separated fields: server, port,
    /// area ID, team, discord ID and name. For example "host:7777:3:kurita:1:Pilot/" gives the name
    /// "Pilot", because a trailing slash is trimmed. Team "FFA" maps to the pirate team. Any other
    /// field count, or a team name that does not resolve, leaves everything unchanged.
    /// </summary>
    internal void MultiplayerCommandParse()
    {
        if (URI == null || URI == "")
        {
            return;
        }

        string[] fields = URI.Substring(11).Split(':');

        if (fields.Length == 6)
        {
            NetWrapper.WeldatraURI uriData = new NetWrapper.WeldatraURI();
            uriData.server = fields[0];
            uriData.port = fields[1];
            uriData.areaID = fields[2];
            uriData.discordID = fields[4];
            uriData.name = fields[5];

            // The trim only happens for names of two or more characters, so a lone "/" stays as it
            // is.
            if (uriData.name.Length >= 2)
            {
                if (uriData.name[uriData.name.Length - 1].ToString() == "/")
                {
                    uriData.name = uriData.name.Substring(0, uriData.name.Length - 1);
                }
            }

            int team = -1;

            if (fields[3] == "FFA")
            {
                team = IFF.GetTeam("pirate");
            }
            else
            {
                team = IFF.GetTeam(fields[3]);
            }

            // An unknown key gives null here, and then nothing is stored.
            uriData.team = IFF.teams.GetValueOrDefault(team);

            if (uriData.team != null)
            {
                NetWrapper.uriData = uriData;
                reader.quickSettings.playerName = NetWrapper.uriData.name;
                reader.quickSettings.team = team;
            }
        }
    }

    /// <summary>
    /// LoadWorld calls this after the mission textures exist, because MaterialsFromDotNet falls
    /// back to world.zTextures for names that the mech texture tables lack.
    /// </summary>
    public void MechMaterialDataSetup()
    {
        MechMaterialDataSetupMW();
        MechMaterialDataSetupPM();
    }

    public void MechMaterialDataSetupMW()
    {
        if (mechlib != null)
        {
            // The previous Unity materials are destroyed before the rebuild, so repeated loads do
            // not pile up material instances.
            if (mechMaterialsMW != null)
            {
                foreach (ZMaterial material in mechMaterialsMW)
                {
                    if (material.finalMaterial != null)
                    {
                        Destroy(material.finalMaterial);
                    }
                }
            }

            mechMaterialsMW = MaterialsFromDotNet(mechlib.materials, mechTexturesMW);
            AppendMechSkins(mechMaterialsMW, mechTexturesMW);
        }
    }

    /// <summary>
    /// For each textured material, probes the name plus Mech.SkinPrefix(i) for i from 1 to 7. Each
    /// texture found is stored in variantTextures under key i. Keys that already exist are kept, so
    /// repeated calls add nothing twice. ApplyObject3DMeshes later picks one of these by skin
    /// number.
    /// </summary>
    private void AppendMechSkins(ZMaterial[] materials, Dictionary<string, ZTexture> textures) {

        foreach (ZMaterial material in materials)
        {
            if(material.textured != null)
            {
                if (material.textured.zTex != null)
                {
                    string texName = material.textured.zTex.name;
                    for (int i = 1; i < 8; i++)
                    {
                        var skin = Mech.SkinPrefix(i);
                        if (textures.TryGetValue(texName + skin, out var tex))
                        {
                            if(material.textured.zTex.variantTextures == null)
                            {
                                material.textured.zTex.variantTextures = new Dictionary<int, ZTexture>();
                            }
                            if (!material.textured.zTex.variantTextures.ContainsKey(i))
                            {
                                material.textured.zTex.variantTextures.Add(i, tex);
                            }
                        }
                    }
                }
            }  
        }
    }

    /// <summary>
    /// Same as the MW setup, but for the PM mech library and PM mech textures. It does nothing
    /// while mechlibPM is null.
    /// </summary>
    public void MechMaterialDataSetupPM()
    {
        if (mechlibPM != null)
        {
            if (mechMaterialsPM != null)
            {
                foreach (ZMaterial material in mechMaterialsPM)
                {
                    if (material.finalMaterial != null)
                    {
                        Destroy(material.finalMaterial);
                    }
                }
            }

            mechMaterialsPM = MaterialsFromDotNet(mechlibPM.materials, mechTexturesPM);
            AppendMechSkins(mechMaterialsPM, mechTexturesPM);
        }
    }

    /// <summary>
    /// Picks a spawn spot in this order: the first spawn point of a custom area, a spread-out team
    /// op point when networked, then the waynet node "MSG_WAYNET_START" or else
    /// "MSG_MISSION_START". If the world has no waynet, the position is left unchanged.
    /// </summary>
    public void MoveToFirstAvailNavNode(GameObject t)
    {
        if (t != null)
        {
            if (cCustomArea != null)
            {
                if (cCustomArea.spawnPoints != null && cCustomArea.spawnPoints.Length > 0)
                {
                    t.transform.position = cCustomArea.spawnPoints[0];
                }
            }
            else
            {
                if (networked)
                {

                    //Empties are ment to be placeholders for spawn point selection.
                    //For multiplayer I guess it just makes sense to select a random one if that option is selected
                    //I assume the idea is to place them around the map somewhere and then once added to the dll pull
                    //them all up and randomly chose which one the player should.. well.. chose.. but every client
                    //would only talk to one another about that chosen one..

                    MoveToRandomNode(t, IFF.teams[quickSettings.team], true);
                    return;
                }

                // The synthetic waynet that LoadWorld builds when it finds no mission waynet names
                // its first node MSG_WAYNET_START and puts it at the origin. Such missions
                // therefore start the player at the origin.
                if (world.waynet != null)
                {
                    world.waynet.sortedNodes.TryGetValue("MSG_WAYNET_START", out AStar.Node first);
                    if (first == null)
                    {
                        world.waynet.sortedNodes.TryGetValue("MSG_MISSION_START", out first);
                    }

                    if (first != null)
                    {
                        t.transform.position = first.position;
                    }
                    else
                    {
                        Debug.LogError("Start node not found in selected mission");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the networked area assets for op points on this client's shard channel that have a
    /// team (iff 0 or above) equal to or allied with compIff. Returns the one nearest to t's
    /// current position, or null when none qualifies. It reads netBenchWrapper, so it assumes a
    /// networked session.
    /// </summary>
    public AreaAsset ClosestAvailableOpPoint(GameObject t, IFF compIff)
    {
        //Deploy next to the closest available allied op point.

        AreaAsset returnVal = null;
        float closestDist = Mathf.Infinity;
        foreach (var asset in reader.netBenchWrapper.customAreaAssets.Values)
        {
            if (asset.type == AreaAsset.Type.OpPoint)
            {
                if (asset.pdu != null)
                {
                    if (asset.pdu.shardChannel == reader.network.myShardChannel)
                    {
                        if (asset.iff <= -1) continue;
                        {
                            IFF assetTeam = IFF.teams[asset.iff];
                        

                            if (assetTeam.IsAllied(compIff) || assetTeam == compIff)
                            {
                                var dist = Vector3.Distance(t.transform.position, asset.spawnLocation);

                                // The first match is taken unconditionally. Later ones replace it
                                // only when strictly closer, so on a tie the earliest match wins.
                                if (returnVal != null)
                                {
                                    if (dist < closestDist)
                                    {
                                        returnVal = asset;
                                        closestDist = dist;
                                    }
                                }
                                else
                                {
                                    returnVal = asset;
                                    closestDist = dist;
                                }
                            }
                        }
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// With avoidOverlap, a spot counts as taken when any mech that is not destroyed lies within
    /// 120 units of it. The first pick is checked, and then up to 101 more picks are tried. If
    /// every one overlaps, t goes back to the first pick, and the result of the last attempt is
    /// returned.
    /// </summary>
    public bool MoveToRandomNode(GameObject t, IFF compIff, bool avoidOverlap)
    {
        bool returnVal = false;
        if (avoidOverlap)
        {
            returnVal = MoveToRandomNode(t, compIff);

            Vector3 stored = t.transform.position;

            Vector3 test = stored;
            //Limit it to 100 tries
            int tries = 0;
            do
            {
                bool overlap = false;
                foreach (Mech mCheck in reader.mechs)
                {
                    if (mCheck.state != Mech.State.Destroyed)
                    {
                        if (Vector3.Distance(test, mCheck.mNode.transform.position) < 120f)
                        {
                            //Another mech is too close. Just find another location
                            overlap = true;
                            break;
                        }
                    }
                }

                if (!overlap)
                {
                    return returnVal;
                }

                returnVal = MoveToRandomNode(t, compIff);
                test = t.transform.position;
                tries++;
            } while (tries <= 100);

            t.transform.position = stored;
        }
        else
        {
            returnVal = MoveToRandomNode(t, compIff);
        }

        return returnVal;
    }

    /// <summary>
    /// Op points, once any are registered, override everything else. Otherwise it uses a uniformly
    /// random custom-area spawn point or a random waynet node, with MSG_MISSION_START as a last
    /// resort. Outside the op-point branch it returns true for any non-null t, even if nothing
    /// moved.
    /// </summary>
    public bool MoveToRandomNode(GameObject t, IFF compIff)
    {
        if (t != null)
        {
            if (opPointNodes.Count > 0)
            {
                AreaAsset chosenPoint = ClosestAvailableOpPoint(t, compIff);

                if (chosenPoint != null)
                {
                    t.transform.position = chosenPoint.spawnLocation;
                    t.transform.rotation = Quaternion.Euler(0, chosenPoint.angle, 0);

                    return true;
                }

                return false;
            }

            if (cCustomArea != null)
            {
                if (cCustomArea.spawnPoints != null && cCustomArea.spawnPoints.Length > 0)
                {
                    // The integer form of Random.Range excludes the upper bound, so any index from
                    // 0 to Length-1 can come up.
                    t.transform.position = cCustomArea.spawnPoints[UnityEngine.Random.Range(0, cCustomArea.spawnPoints.Length)];
                }
            }
            else
            {
                if (world.waynet != null)
                {
                    AStar.Node first = null;
                    if (world.waynet.sortedNodes.Values.Count > 0)
                    {
                        first = world.waynet.sortedNodes.ElementAt(
                            UnityEngine.Random.Range(0, world.waynet.sortedNodes.Count)).Value;
                    }

                    if (first == null)
                    {
                        world.waynet.sortedNodes.TryGetValue("MSG_MISSION_START", out first);
                    }

                    if (first != null)
                    {
                        t.transform.position = first.position;
                    }
                    else
                    {
                        Debug.LogError("Start node not found in selected mission");
                    }
                }
            }

            return true;
        }

        return false;
    }

    public MainUI ui => MainUI.mainUI;

    /// <summary>
    /// A coroutine that loads the current world in stages, yielding between them so the loading bar
    /// and status text can redraw. Nodes must exist before meshes, because BakeMeshes attaches
    /// meshes to world.nodes. The mech materials are built after the mission textures. AI and
    /// animation fix-ups run last.
    /// </summary>
    public IEnumerator LoadWorld()
    {
        _loadingWorld = true;
        ui.ProgressLoadingBar(0f);
        yield return null;

        GameObject customSky = null;
        // For a custom sky, LoadCustomZAsset first loads a whole other world and copies one node
        // out of it. DeleteWorld(true) then throws that world away before the real one loads. The
        // numbers are node indices inside each world's data.
        if (cCustomArea != null)
        {
            if (cCustomArea.customSky != 0)
            {
                switch (cCustomArea.customSky)
                {
                    case 1:
                        customSky = LoadCustomZAsset(GameType.Mw, "c1", 3591);
                        break;
                    case 2:
                        customSky = LoadCustomZAsset(GameType.Mw, "c2", 1948);
                        // Two of the sky copies have a "horblack" child hidden.
                        var u = customSky.transform.Find("horblack");
                        if (u != null) { u.gameObject.SetActive(false); }
                        break;
                    case 3:
                        customSky = LoadCustomZAsset(GameType.Mw, "c3", 3020);
                        break;
                    case 4:
                        customSky = LoadCustomZAsset(GameType.Mw, "c4", 2961);
                        break;
                    case 5:
                        customSky = LoadCustomZAsset(GameType.Mw, "c4b", 430);
                        var b = customSky.transform.Find("horblack");
                        if (b != null) { b.gameObject.SetActive(false); }
                        break;
                    case 6:
                        customSky = LoadCustomZAsset(GameType.Mw, "t1", 44);
                        break;
                }

                if (customSky != null)
                {
                    DeleteWorld(true);
                    ui.ProgressLoadingBar(0f);
                    yield return null;
                }
            }
        }

        ui.NIOS.gameObject.SetActive(true);
        ui.NIOS.transform.SetSiblingIndex(ui.loadingLogos.transform.GetSiblingIndex() + 1);
        Text niosText = ui.NIOS.transform.GetChild(1).GetComponent<Text>();
        string nText = "";
        // (uiHeight / 4) * 2 is half the UI height, so 1080 gives 540.
        niosText.gameObject.GetComponent<LayoutElement>().preferredHeight = (MainUI.uiHeight / 4f) * 2;
        nText = "Neurohelmet interface initialized\nCallsign: " + quickSettings.playerName;
        niosText.text = nText;
        yield return null;

        nText = nText + "\nVitals optimal";
        niosText.text = nText;

        yield return null;

        nText = nText + "\n" + IFF.teams[quickSettings.team].title + " protocol";
        niosText.text = nText;
        yield return null;

        nText = nText + "\nPower curve optimal";
        niosText.text = nText;
        yield return null;

        // The cWorld set here is also the folder name for the texture archive below.
        world = ZRoot.GetCachedOrNew(cWorld);

        // A custom area clears both mission names. With readerMissionFile null, the waynet block
        // below is skipped, and cleared names change the lookups for startup sequences and fog.
        if (cCustomArea == null)
        {
            world.missionName = cMap;
        }
        else
        {
            world.missionName = null;
            world.readerMissionFile = null;
        }

        // Textures and materials are built only when missing on the world object, so a world
        // fetched again through GetCachedOrNew can reuse them.
        if (world.zTextures == null)
        {
            world.zTextures = LoadTextures(reader.mech3ZbdLocation, cWorld, "rtexture.zbd");
        }

        if (world.materials == null)
        {
            world.materials = MaterialsFromDotNet(world.materialsDotNet, world.zTextures);
        }

        GenerateWorldNodes();
        ui.ProgressLoadingBar(1f / 8f);
        yield return null;

        GenerateWorldMeshes();
        ui.ProgressLoadingBar(2f / 8f);
        yield return null;

        QuickWorldSeams();
        ui.ProgressLoadingBar(3f / 8f);
        yield return null;

        // Weapon graphics are recached once the world meshes exist.
        vault.RecacheWeaponGraphics();

        AnimDef.SetupWorldAnimMachine();

        nText = nText + "\nDeployment coordinates confirmed";
        niosText.text = nText;
        yield return null;
        ui.ProgressLoadingBar(4f / 8f);
        yield return null;

        try
        {
            // The region net loads once per world object. A failure only logs, and loading goes on
            // without it.
            if (world.reg_ionet == null)
            {
                world.reg_ionet = ZRoot.LoadNetPath(world.rawWorldReaderData, "reg_ionet_" + cWorld);
                world.reg_ionet.netType = AStar.Net.NetType.Region;
            }
        }
        catch
        {
            Debug.LogError("Expected reg_ionet data not found in this mission.");
        }

        world.LoadAINets();
        world.LoadAINets(AStar.Net.NetType.Region, true);

        // A networked custom area adds the AI nets of the mission files of the world it is based
        // on. For example, c3 loads "c3/readerm1" to "c3/readerm6". Areas based on other worlds
        // add none.
        if (networked)
        {
            if (cCustomArea != null)
            {
                string customAreaWorld
                    = MainUI.AreaIDtoCodename(cCustomArea.basedOnWorldID);

                const string extraAreas = "/readerm";

                switch (customAreaWorld)
                {
                    case "c1":
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "1", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "2", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "3", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "4", AStar.Net.NetType.AINet);
                        break;
                    case "c2":
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "1", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "2", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "3", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "4", AStar.Net.NetType.AINet);
                        break;
                    case "c3":
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "1", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "2", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "3", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "4", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "5", AStar.Net.NetType.AINet);
                        world.LoadAINet_Specific(customAreaWorld + extraAreas + "6", AStar.Net.NetType.AINet);
                        break;
                }
            }
        }

        if (world.readerMissionFile != null && cMap != null)
        {
            string waynetTerm = null;

            // The mission code starts after the first six characters of the map name. "ia"/"mp"
            // codes keep their prefix and number. "m" codes keep only the number, so "m3" gives
            // waynet "waynet_3". A code that is not numeric keeps -1 and gets the start net.
            if (cMap.Length > 6)
            {
                string MissionString = cMap.Substring(6);

                world.abbreviatedMissionName = MissionString;

                if (MissionString.Length >= 2)
                {
                    string prefix = MissionString.Substring(0, 2);
                    if (prefix == "ia" || prefix == "mp")
                    {
                        int mMissionNumber = -1;
                        // An unparsable number falls back to -1. With MissionString "mp12", the
                        // net becomes "waynet_mp12".
                        mMissionNumber = int.TryParse(MissionString.Substring(2), out int parsed) ? parsed : -1;

                        if (mMissionNumber != -1)
                        {
                            waynetTerm = prefix + mMissionNumber;
                        }
                    } // solitons revenge is mn. number missions
                    else if (MissionString.Substring(0, 1) == "m")
                    {
                        int mMissionNumber = -1;
                        // With MissionString "m3", this gives waynetTerm "3" and the net
                        // "waynet_3".
                        mMissionNumber = int.TryParse(MissionString.Substring(1), out int parsed) ? parsed : -1;

                        if (mMissionNumber != -1)
                        {
                            waynetTerm = mMissionNumber.ToString();
                        }
                    }
                }
            }

            // A named waynet that cannot be found only logs, and world.waynet is left null.
            if (waynetTerm != null)
            {
                world.waynet = ZRoot.LoadNetPath(world.rawWorldReaderData, "waynet_" + waynetTerm);

                if (world.waynet != null)
                {
                    world.waynet.netType = AStar.Net.NetType.WayNet;

                    //Create the op point gizmos
                    foreach (AStar.Node node in world.waynet.nodes)
                    {
                        WorldWaynet.Create("OP Point " + node.name, node.position);
                    }
                }
                else
                {
                    Debug.LogError("Expected waynet data not found in this mission.");
                }
            }
            else
            {
                // A mission code with no waynet gets a two-node placeholder net at the origin. Its
                // first node has the start name, so the spawn lookups still find a node.
                world.waynet = new AStar.Net();
                world.waynet.netType = AStar.Net.NetType.WayNet;
                world.waynet.nodes.AddLast(new AStar.Node(world.waynet, Vector3.zero)
                    {name = "MSG_WAYNET_START"});
                world.waynet.nodes.AddLast(new AStar.Node(world.waynet, Vector3.zero));
            }
        }

        // Valves load after all nets have been set up.
        world.LoadValves();

        nText = nText + "\nNavigation data initialized";
        niosText.text = nText;
        yield return null;

        switch (world.worldType)
        {
            case GameType.Mw:
            case GameType.Pm:
            {
                // Block 0 of the "world" entry holds per-mission settings. Its fog is read below
                // under the paths "<mission>/fog/...".
                JSONNode worldInterp = JSON.Parse(Wrapper.GetBlockEntry(world.rawWorldReaderData, "world").dataAsText);
                if (worldInterp != null)
                {
                    string sequencePrefix = "start_single_player";
                    string mission = world.abbreviatedMissionName;
                    string marker = "_";

                    //Sequence names are "start_single_player_m#" where # is the mission number,
                    //or "start_single_player" for the default map of c1/c2/c3/etc
                    //When a player starts a round, animations for the given world & mission indeces are checked for and called if they exist

                    if (networked)
                    {
                        sequencePrefix = "start_multiplayer";
                        mission = "";
                        marker = "";
                    }
                    else
                    {
                        // Single-player suffix rules per world. c2 m1, c3 m1, m2 and m5, c4
                        // missions other than m1 to m3, and c4b missions other than m5 and m6 all
                        // use the plain sequence. For example, c4 with "m4" looks up
                        // "start_single_player", while c4 with "m2" looks up
                        // "start_single_player_m2". t1 always uses "start_training".
                        switch (cWorld)
                        {
                            case "c1":
                                sequencePrefix = "start_single_player";
                                break;
                            case "c2":
                                if (mission == "m1")
                                {
                                    mission = "";
                                    marker = "";
                                }

                                break;
                            case "c3":
                                if (mission == "m1" || mission == "m2" || mission == "m5")
                                {
                                    mission = "";
                                    marker = "";
                                }

                                break;
                            case "c4":
                                if (mission != "m1" && mission != "m2" && mission != "m3")
                                {
                                    mission = "";
                                    marker = "";
                                }

                                break;
                            case "c4b":
                                if (mission != "m5" && mission != "m6")
                                {
                                    mission = "";
                                    marker = "";
                                }

                                break;
                            case "t1":
                                sequencePrefix = "start_training";
                                mission = "";
                                marker = "";
                                break;
                        }
                    }

                    AnimDef sequence = null;
                    if (world.worldAnimation != null)
                    {
                        // The sequence name is sequencePrefix + marker + mission. For example,
                        // "start_single_player_m4", or "start_single_player" when the suffix is
                        // cleared.
                        sequence = world.WorldAnimation_FirstOf(sequencePrefix + marker + mission);
                    }
                    else
                    {
                        Debug.LogError("anim.zbd not loaded!");
                    }

                    // The matched sequence starts here, so it runs as soon as the world is ready.
                    if (sequence != null)
                    {
                        sequence.InitSequencesStart();
                    }

                    JSONNode fogColor;
                    JSONNode fogRange;
                    JSONNode fogYRange;
                    // The mission's own fog settings are tried first. On failure the loop runs
                    // once more with "defaults".
                    string fogMission = world.abbreviatedMissionName;
                    while (true)
                    {
                        try
                        {
                            fogColor = ZMechDFN.ZRDnode(worldInterp[0], fogMission + "/fog/color");
                            fogRange = ZMechDFN.ZRDnode(worldInterp[0], fogMission + "/fog/range");
                            fogYRange = ZMechDFN.ZRDnode(worldInterp[0], fogMission + "/fog/altitude");
                            Shader.SetGlobalColor("_FogColorOriginal",
                                new Color((float) fogColor[0], (float) fogColor[1], (float) fogColor[2]));
                            Shader.SetGlobalColor("_FogColor",
                                new Color((float) fogColor[0], (float) fogColor[1], (float) fogColor[2]));
                            Shader.SetGlobalFloat("_FogStart", 0);
                            // Fog starts at distance 0 and ends at element 1 of the range node.
                            // The altitude pair takes elements 0 and 1. Any missing node or
                            // element throws, which sends the loop to its "defaults" retry.
                            Shader.SetGlobalFloat("_FogEnd", (float) fogRange[1]);
                            Shader.SetGlobalVector("_FogAltitude", new Vector2((float) fogYRange[0], (float) fogYRange[1]));

                            // The camera background gets the fog colour as well, so empty sky
                            // matches distant fog.
                            if (UnityEngine.Camera.main != null)
                            {
                                UnityEngine.Camera.main.backgroundColor = new Color((float) fogColor[0], (float) fogColor[1],
                                    (float) fogColor[2]);
                            }
                        }
                        catch
                        {
                            if (fogMission != "defaults")
                            {
                                Debug.LogError(
                                    "Could not load specific mission's fog parameters. Trying to load default now...");
                                fogMission = "defaults";
                                continue;
                            }
                            else
                            {
                                Debug.LogError("Failed to load fog paremeters at all!");
                            }
                        }

                        break;
                    }
                }

                break;
            }
            // Worlds of type Rc have no reader fog block. Their fog comes from the world node that
            // GenerateNodeDotNet filled in.
            case GameType.Rc:
            {
                ZWorld worldNode = null;

                foreach (ZNode zn in world.nodes.Values)
                {
                    if (zn.nodeType == ZNode.NodeType.World)
                    {
                        worldNode = zn.zWorld;
                        break;
                    }
                }

                Shader.SetGlobalColor("_FogColorOriginal", worldNode.fogColor);
                Shader.SetGlobalColor("_FogColor", worldNode.fogColor);
                Shader.SetGlobalFloat("_FogStart", worldNode.fogRange.x);
                Shader.SetGlobalFloat("_FogEnd", worldNode.fogRange.y);
                Shader.SetGlobalVector("_FogAltitude", worldNode.fogAltitude);

                Debug.Log("Recoil's fog parameters read from world node.");

                break;
            }
        }

        // Only the first node named "horizon" with a GameObject is handled. With a custom sky, the
        // original is hidden, and the copy gets the Horizon component and moves under the same
        // parent.
        foreach (ZNode zn in world.nodes.Values)
        {
            if (zn.unityOb != null)
            {
                if (zn.name == "horizon")
                {
                    if (customSky != null)
                    {
                        zn.unityOb.SetActive(false);

                        customSky.AddComponent<Horizon>();
                        customSky.SetActive(true);
                        customSky.transform.SetParent(zn.unityOb.transform.parent);
                    }
                    else
                    {
                        zn.unityOb.SetActive(true);

                        zn.unityOb.AddComponent<Horizon>();
                    }

                    break;
                }
            }
        }

        //Disable a valley/ravine feature
        foreach (ZNode zn in world.nodes.Values)
        {
            // Looks for the node named like the world. The first descendant named "inout"
            // (case-insensitive, depth-first) is hidden. The loop stops at the first such node
            // whether or not one is found.
            if (zn.unityOb != null && zn.name == cWorld)
            {
                var valley = FindByName(zn.unityOb.transform, "inout");
                if (valley == null) break;

                Transform t = null;
                if (cMap != null)
                {
                    if (cWorld == "t1")
                    {
                        t = FindByName(zn.unityOb.transform, "inoutt");
                    }
                    else
                    {
                        t = FindByName(zn.unityOb.transform, "inout" + cMap.Substring(6));
                    }
                }

                valley.gameObject.SetActive(false);

                break;
            }
        }

        try
        {
            // Runs the world script, for example "c2.gs". A failure only logs.
            interp.Process(string.Format("{0}.gs", cWorld));
        }
        catch
        {
            Debug.LogError("Could not process Interp.");
        }

        // These custom-area settings run after the world's own fog, so they win. Fog colour and
        // ambient light change only when their custom flags are set.
        if (cCustomArea != null)
        {
            Shader.SetGlobalFloat("_FogStart", cCustomArea.fogStart);
            Shader.SetGlobalFloat("_FogEnd", cCustomArea.fogEnd);
            Shader.SetGlobalVector("_FogAltitude",
                new Vector2(cCustomArea.fogHeightStart, cCustomArea.fogHeightEnd));

            if (cCustomArea.customFog)
            {
                Shader.SetGlobalColor("_FogColor",
                    new Color(cCustomArea.cFog.x, cCustomArea.cFog.y, cCustomArea.cFog.z));
            }

            if (cCustomArea.customAmbient)
            {
                RenderSettings.ambientLight = new Color(cCustomArea.cAmb.x, cCustomArea.cAmb.y, cCustomArea.cAmb.z);
            }

            ZNode sunLight = null;
            // The sun is the first Light node named exactly "Light".
            if (cCustomArea.customSun || cCustomArea.customSunAng)
            {
                foreach (var ZNpair in world.nodes)
                {
                    if (ZNpair.Value.abstractNodeType == ZNode.NodeType.Light)
                    {
                        if (ZNpair.Value.name == "Light")
                        {
                            sunLight = ZNpair.Value;
                            break;
                        }
                    }
                }
            }

            if (cCustomArea.customSun)
            {
                if (sunLight != null)
                {
                    // The stored colour and the live Light component are both updated, so later
                    // reads of the node data agree with what is rendered.
                    sunLight.light.color = cCustomArea.cSun;
                    sunLight.unityOb.GetComponent<UnityEngine.Light>().color = new Color(sunLight.light.color.x, sunLight.light.color.y,
                        sunLight.light.color.z);
                }
            }

            if (cCustomArea.customSunAng)
            {
                if (sunLight != null)
                {
                    sunLight.unityOb.transform.rotation = Quaternion.Euler(cCustomArea.cSunAng);
                }
            }
        }


        nText = nText + "\nMission data initialized";
        niosText.text = nText;
        yield return null;
        ui.ProgressLoadingBar(5f / 8f);
        yield return null;

        MechMaterialDataSetup();

        ui.ProgressLoadingBar(6f / 8f);
        yield return null;

        float precacheProgress = 0;

        // Walks chassis values 0 to 31. Each available chassis gets a temporary mech that is set
        // up and deleted, so its data is prepared before the player spawns. Every index adds a
        // status line and moves progress by 1/32, so the bar shows the precache fraction and then
        // drops back to 6/8 afterwards.
        unchecked
        {
            for (int indx = 0; indx < 32; indx++)
            {
                Mech.Chassis chass = (Mech.Chassis) indx;

                if (Mech.ChassisAvailable(chass))
                {
                    Mech precacher = new GameObject("Mech").AddComponent<Mech>();
                    precacher.variant = new Variant(chass, true);
                    precacher.chassis = precacher.variant.chassis;
                    precacher.SetUp();
                    precacher.Del(false);

                    yield return null;
                }

                precacheProgress = Mathf.MoveTowards(precacheProgress, 1, 1f / 32f);
                nText = "Targeting data init: " + Mech.ChassisLoreName(chass,
                            IFF.teams[quickSettings.team].teamType) + "\n" +
                        nText;
                niosText.text = nText;
                yield return null;
                ui.ProgressLoadingBar(precacheProgress);
                yield return null;
            }
        }

        ui.ProgressLoadingBar(6f / 8f);
        yield return null;

        // The condition equals "offline or not in commander mode". Only a networked commander gets
        // no mech of their own.
        if (!networked || (networked && !commanderMode))
        {
            //Spawn a mech for the player.
            GameObject playerMechGO = new GameObject("Mech");

            // A start op point chosen in the network UI is used once and then cleared.
            if (netBenchWrapper != null && netBenchWrapper.selectedStartOpPoint != null)
            {
                playerMechGO.transform.position = netBenchWrapper.selectedStartOpPoint.spawnLocation;
                playerMechGO.transform.rotation = Quaternion.Euler(0, netBenchWrapper.selectedStartOpPoint.angle, 0);
                netBenchWrapper.selectedStartOpPoint = null;
            }
            else
            {
                MoveToFirstAvailNavNode(playerMechGO);
            }

            Mech playerMech = playerMechGO.AddComponent<Mech>();

            // The chassis is saved so the autosave below names its file after it.
            quickSettings.chassis = lastMechlabVariant.chassis;

            playerMech.variant = (VariantMini)lastMechlabVariant; // a copy per spawn: a Variant binds its first user only
            playerMech.chassis = lastMechlabVariant.chassis;
            // Offline play always puts the player on the first registered team. Networked play
            // uses the team from the settings.
            if (!networked)
            {
                playerMech.iff = IFF.teams[0];
            }
            else
            {
                playerMech.iff = IFF.teams[quickSettings.team];
            }

            playerMech.SetUp();
        }

        MainUI.MechLab.ReadAllVariants();

        // Offline, AI vehicles, mechs and turrets load first, and FineTuneAnimations runs after
        // them so the queued events can reach every object. Networked, the area assets on this
        // shard channel are redeployed instead.
        if (!networked)
        {
            world.LoadAIVehiclesAndMechs();
            world.LoadAITurrets();
            FineTuneAnimations();
        }
        else
        {
            foreach (var asset in netBenchWrapper.customAreaAssets)
            {
                if (asset.Value.pdu.shardChannel == worldIDUnsafe)
                {
                    asset.Value.ReDeploy(true);
                }
            }
        }

        niosText.text = "";
        ui.NIOS.gameObject.SetActive(false);
        ui.ProgressLoadingBar(8f / 8f);
        yield return null;

        //Autosave last mech config
        if (playerMech != null)
        {
            // Saves the player mech's variant as "Last<chassis>.json", for example
            // "LastOrion.json", with pretty-printed JSON. playerMech here is the property, which
            // finds the user-controlled mech.
            File.WriteAllText(
                Application.persistentDataPath + "/Last" + quickSettings.chassis.ToString() + ".json",
                JsonUtility.ToJson((VariantMini)playerMech.variant, true));
        }

        // The stage moves forward only from LoadWorld, so a UI that has moved on is left alone.
        if (ui != null)
        {
            if (ui.stage == MainUI.Stage.LoadWorld)
            {
                ui.stage = MainUI.Stage.WorldReady;
            }
        }

        CapturePanel.Create();

        // The loading flag stays set for one more second after the world is ready, and worldID
        // keeps returning 0 until then.
        yield return new WaitForSeconds(1f);
        _loadingWorld = false;
        yield return null;
    }

    /// <summary>
    /// A full delete destroys the op point objects and every mech while marking the world as
    /// loading. With onlyWorld, as LoadWorld uses it for a custom sky, mech objects are left alive,
    /// but the mechs list is still emptied. In both modes the world's node data and animation are
    /// dropped and world becomes null.
    /// </summary>
    public void DeleteWorld(bool onlyWorld = false)
    {
        if (!onlyWorld)
        {
            _loadingWorld = true;
            foreach (OpPointNode op in opPointNodes)
            {
                UnityEngine.Object.Destroy(op.gameObject);
            }

            // Deletion runs over a copy of the list, in case Del changes mechs while the loop is
            // running.
            foreach (Mech mCheck in mechs.ToList())
            {
                mCheck.Del(false);
            }
        }

        mechs.Clear();

        if (world != null)
        {
            world.ClearNodeData();
            world.worldAnimation = null;
            world = null;
        }

        if (!onlyWorld)
        {
            _loadingWorld = false;
        }
    }

    internal static int year
    {
        // Networked games take the year from the server wrapper. Offline play uses a fixed value.
        get { return reader.networked ? reader.netBenchWrapper.year : 3068; }
    }

    private Flare _lightFlare;
    /// <summary>
    /// Cached from prefabs[1] on first access.
    /// </summary>
    internal Flare lightFlare
    {
        get {
            if(_lightFlare == null)
            {
                _lightFlare = prefabs[1] as Flare;
            }
            return _lightFlare;
        }
    }

    /// <summary>
    /// Falls back to "Comstar" when no reader or settings exist.
    /// </summary>
    internal static string playerName
    {
        get
        {
            if (reader != null)
            {
                if (reader.quickSettings != null)
                {
                    return reader.quickSettings.playerName;
                }
            }

            return "Comstar";
        }
    }

    private List<OpPointNode> _opPointNodes;

    public List<OpPointNode> opPointNodes
    {
        get
        {
            if (_opPointNodes == null)
            {
                _opPointNodes = new List<OpPointNode>();
            }

            return _opPointNodes;
        }
    }

    internal bool commanderMode = false;

    private PlayerInput _inputs;

    /// <summary>
    /// On first access, takes the PlayerInput on this GameObject and applies the binding overrides
    /// saved in keymaps.json, if that file exists and is not empty. The overrides are applied only
    /// once.
    /// </summary>
    public PlayerInput inputs
    {
        get
        {
            if (_inputs == null)
            {
                _inputs = gameObject.GetComponent<PlayerInput>();

                string overrides = "";

                if (File.Exists(Application.persistentDataPath + "/keymaps.json"))
                {
                    overrides = File.ReadAllText(Application.persistentDataPath + "/keymaps.json");
                }

                if (overrides != null && overrides != "")
                {
                    _inputs.actions.LoadBindingOverridesFromJson(overrides);
                }
            }

            return _inputs;
        }
    }

    internal bool skipCockpits = false;
    internal bool debugDamage = false;
    internal bool showScoreBoard = false;

    void Update()
    {
        if (networked)
        {
            if (netBenchWrapper != null)
            {
            }
        }

        // Escape quits only when no MainUI exists. The Unity bool conversion treats a destroyed UI
        // as absent.
        if (Keyboard.current[Key.Escape].wasPressedThisFrame)
        {
            if (!MainUI.mainUI)
            {
                Application.Quit();
            }
        }
    }

    internal void ChangeResExt(int value, int screen = -1)
    {
        StartCoroutine(ChangeRes(value, screen));
    }

    /// <summary>
    /// Waits one second and optionally activates another display. It then applies resolution index
    /// toRes from Screen.resolutions in windowed full screen, where -1 keeps the current one. After
    /// a frame it rebuilds MainUI from scratch, so the UI is laid out again for the new size.
    /// </summary>
    public IEnumerator ChangeRes(int toRes, int screen = -1)
    {
        yield return new WaitForSeconds(1f);
        var displayChanged = false;
        if (screen > -1)
        {
            UnityEngine.Display.displays[screen].Activate();
            displayChanged = true;
        }

        if (toRes > -1)
        {
            Screen.SetResolution(Screen.resolutions[toRes].width, Screen.resolutions[toRes].height, FullScreenMode.FullScreenWindow);
        }

        // After switching displays, the main window moves to the origin of that display.
        if (displayChanged)
        {
            var displayInfo = Screen.mainWindowDisplayInfo;
            Screen.MoveMainWindowTo(ref displayInfo, new Vector2Int(0, 0));
        }

        yield return new WaitForEndOfFrame();

        var go = MainUI.mainUI.gameObject;
        go.transform.position = new Vector2(0, 0);

        // Every child of the UI root is destroyed so that the new MainUI starts from an empty
        // canvas.
        foreach (RectTransform rt in (RectTransform) MainUI.mainUI.transform)
        {
            Destroy(rt.gameObject);
        }

        var prefs = MainUI.mainUI.prefabs;

        // The prefab list is copied out before the component is destroyed and is handed to the
        // replacement.
        Destroy(MainUI.mainUI);
        MainUI.mainUI = null;

        MainUI.mainUI = go.AddComponent<MainUI>();
        MainUI.mainUI.prefabs = prefs;

        yield return null;
    }

    /// <summary>
    /// Divides each component by the four-component length, so (0, 0, 0, 2) becomes (0, 0, 0, 1). A
    /// zero quaternion divides by zero and gives NaN components.
    /// </summary>
    public static Quaternion GetNormalized(Quaternion q)
    {
        float inverseLength = 1 / Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return new Quaternion(q.x * inverseLength, q.y * inverseLength, q.z * inverseLength, q.w * inverseLength);
    }

    public static Quaternion HackRotation(Quaternion rotation)
    {
        // The source stores w first. Its (w, x, y, z) is moved into Unity's (x, y, z, w) order, so
        // the identity stored as (1, 0, 0, 0) becomes Unity's (0, 0, 0, 1).
        rotation = new Quaternion(rotation.y, rotation.z, rotation.w, rotation.x);
        rotation = Quaternion.Normalize(rotation);

        // Mirroring happens after normalising, and the result is normalised again to remove
        // rounding drift.
        if (mirrorData) {
            rotation = ReflectRotation(rotation, Vector3.right).normalized;
        }

        return rotation;
    }

    /// <summary>
    /// Reflects the rotated forward and up vectors and builds a proper rotation from them. A yaw of
    /// +30° about Y has forward (0.5, 0, 0.87), which reflects across X to (-0.5, 0, 0.87), a yaw
    /// of -30°.
    /// </summary>
    public static Quaternion ReflectRotation(Quaternion source, Vector3 normal) {
        return Quaternion.LookRotation(Vector3.Reflect(source * Vector3.forward, normal),
            Vector3.Reflect(source * Vector3.up, normal));
    }

    /// <summary>
    /// Keeps the angle and reflects only the axis. A 30° rotation about (1, 1, 0)/√2 with plane
    /// normal right becomes 30° about (-1, 1, 0)/√2.
    /// </summary>
    public static Quaternion MirrorQuaternionAxis(Quaternion quat, Vector3 plane)
    {
        Vector3 axis;
        float angle;
        quat.ToAngleAxis(out angle, out axis);

        axis = Vector3.Reflect(axis, plane);
        return Quaternion.AngleAxis(angle, axis);
    }

    /// <summary>
    /// Builds a legacy clip that drives each named part's local position and rotation. Parts are
    /// found by case-insensitive name under hierarchy, and parts with no match are skipped. It
    /// returns null when either argument is null.
    /// </summary>
    public static AnimationClip GenerateClip(Motion<Quaternion, Vector3> motion, Transform hierarchy)
    {
        if (motion == null || hierarchy == null)
        {
            return null;
        }

        AnimationClip clip = new AnimationClip();
        clip.legacy = true; //I don't know why but animator controller didn't agree with this.

        foreach (MotionPart<Quaternion, Vector3> part in motion.parts)
        {
            Transform partTransform = FindByName(hierarchy, part.name);
            if (partTransform != null)
            {
                string specificName = "";
                // A part found at the root itself keeps the empty path, which makes the curves
                // apply to the root.
                if (partTransform != hierarchy)
                {
                    //Explicit path needed to make sure moving the right part

                    //Climb up hierarchy until we reach prefab root and append in order
                    List<string> pathStrings = new List<string>();
                    Transform ancestor = partTransform;
                    pathStrings.Add(ancestor.name);
                    // Climbs from the part up to just below hierarchy. A part at
                    // hierarchy/hip/torso collects ["torso", "hip"], and after the reverse the
                    // path is "hip/torso".
                    while (ancestor.parent != null && ancestor.parent != hierarchy)
                    {
                        ancestor = ancestor.parent;
                        pathStrings.Add(ancestor.name);
                    }

                    pathStrings.Reverse();

                    specificName = string.Join("/", pathStrings.ToArray());
                }

                int frames = part.frames.Count;

                //Setting a per frame transformation value would look different proportional to how many bone transform
                //frames a particular piece of animation needed to make so we take values at every sec/frame under the clip's null hypothesis.
                Keyframe[] px, py, pz;
                px = new Keyframe[frames];
                py = new Keyframe[frames];
                pz = new Keyframe[frames];

                Keyframe[] rx, ry, rz, rw;
                rx = new Keyframe[frames];
                ry = new Keyframe[frames];
                rz = new Keyframe[frames];
                rw = new Keyframe[frames];

                for (int i = 0; i < frames; i++)
                {
                    // Keys are spaced 1/frames apart, so every motion spans just under one second
                    // whatever its frame count. Four frames are keyed at 0, 0.25, 0.5 and 0.75.
                    float time = (i * 1f / frames);

                    px[i].value = part.frames[i].translation.x;
                    px[i].time = time;
                    py[i].value = part.frames[i].translation.y;
                    py[i].time = time;
                    pz[i].value = part.frames[i].translation.z;
                    pz[i].time = time;


                    rx[i].value = part.frames[i].rotation.x;
                    rx[i].time = time;
                    ry[i].value = part.frames[i].rotation.y;
                    ry[i].time = time;
                    rz[i].value = part.frames[i].rotation.z;
                    rz[i].time = time;
                    rw[i].value = part.frames[i].rotation.w;
                    rw[i].time = time;
                }

                AnimationCurve posx = new AnimationCurve(px);
                AnimationCurve posy = new AnimationCurve(py);
                AnimationCurve posz = new AnimationCurve(pz);


                AnimationCurve rotx = new AnimationCurve(rx);
                AnimationCurve roty = new AnimationCurve(ry);
                AnimationCurve rotz = new AnimationCurve(rz);
                AnimationCurve rotw = new AnimationCurve(rw);

                // The curves are keyed by path and property, so two motion parts that resolve to
                // the same path would overwrite each other's curves.
                clip.SetCurve(specificName, typeof(Transform), "localPosition.x", posx);
                clip.SetCurve(specificName, typeof(Transform), "localPosition.y", posy);
                clip.SetCurve(specificName, typeof(Transform), "localPosition.z", posz);

                clip.SetCurve(specificName, typeof(Transform), "localRotation.x", rotx);
                clip.SetCurve(specificName, typeof(Transform), "localRotation.y", roty);
                clip.SetCurve(specificName, typeof(Transform), "localRotation.z", rotz);
                clip.SetCurve(specificName, typeof(Transform), "localRotation.w", rotw);
            }
        }

        return clip;
    }

    /// <summary>
    /// Sets each key's tangents to the straight-line slopes to its neighbours. The first key gets
    /// in-tangent 0 and the last key gets out-tangent 0. For keys (0, 0), (1, 2), (3, 2), the
    /// middle key gets in 2 and out 0. Two keys at the same time give a slope of infinity or NaN.
    /// </summary>
    public static void SetCurveLinear(AnimationCurve curve) {

        for (int i = 0; i < curve.keys.Length; i++)
        {
            float inTangent = 0;
            float outTangent = 0;
            bool step_next = false;
            bool step_prev = false;

            if (i == 0)
            {
                step_prev = true;
            }

            if (i == curve.keys.Length - 1)
            {
                step_next = true;
            }

            if (!step_prev)
            {
                Vector2 point = new Vector2();
                Vector2 next_point = new Vector2();

                point.x = curve.keys[i - 1].time;
                point.y = curve.keys[i - 1].value;

                next_point.x = curve.keys[i].time;
                next_point.y = curve.keys[i].value;

                Vector2 diff = next_point - point;

                inTangent = diff.y / diff.x;
            }

            if (!step_next)
            {
                Vector2 point = new Vector2();
                Vector2 next_point = new Vector2();

                point.x = curve.keys[i].time;
                point.y = curve.keys[i].value;

                next_point.x = curve.keys[i + 1].time;
                next_point.y = curve.keys[i + 1].value;

                Vector2 diff = next_point - point;

                outTangent = diff.y / diff.x;
            }

            // The key is a struct copy, so it has to be written back. MoveKey keeps its time, so
            // the key order does not change.
            Keyframe key = curve[i];

            key.inTangent = inTangent;
            key.outTangent = outTangent;

            curve.MoveKey(i, key);
        }
    }

    /// <summary>
    /// Searches depth-first in pre-order and returns the first transform whose name matches
    /// case-insensitively. parnt itself is tested before its children. Null is returned when
    /// nothing matches.
    /// </summary>
    public static Transform FindByName(Transform parnt, string name)
    {
        //if we have a valid transform
        Transform returnVal = null;
        if (parnt.gameObject.name.ToLowerInvariant() == name.ToLowerInvariant())
        {
            returnVal = parnt;
        }
        else
        {
            foreach (Transform child in parnt)
            {
                //traverse the heiarchy to see if we have anything useful. Mech children generally share the same family so I do this

                Transform search = FindByName(child, name);
                if (search != null)
                {
                    returnVal = search;
                    break;
                }
            }
        }

        //return out
        return returnVal;
    }

    /// <summary>
    /// Same search, but with a substring match, so "arm" matches "leftarm". An empty name matches
    /// parnt itself.
    /// </summary>
    public static Transform FindContainingName(Transform parnt, string name) {
        
        //if we have a valid transform
        Transform returnVal = null;
        if (parnt.gameObject.name.ToLowerInvariant().Contains(name.ToLowerInvariant()))
        {
            returnVal = parnt;
        }
        else
        {
            foreach (Transform child in parnt)
            {
                //traverse the heiarchy to see if we have anything useful. Mech children generally share the same family so I do this

                Transform search = FindContainingName(child, name);
                if (search != null)
                {
                    returnVal = search;
                    break;
                }
            }
        }
        
        //return out
        return returnVal;
    }

    /// <summary>
    /// Projects the point onto the segment and clamps it to the ends. With origin (0, 0, 0), end
    /// (10, 0, 0) and point (15, 3, 0), the dot product 15 is clamped to 10, giving (10, 0, 0). For
    /// a zero-length segment, Normalize yields zero, and the result is origin.
    /// </summary>
    public static Vector3 ProjectOnLine(Vector3 origin, Vector3 end, Vector3 point)
    {
        Vector3 diff = end - origin;
        var len = diff.magnitude;
        diff.Normalize();

        var bounded = Vector3.Dot(point - origin, diff);
        bounded = Mathf.Clamp(bounded, 0f, len);

        return origin + (diff * bounded);
    }

    /// <summary>
    /// Vector3.Angle gives an unsigned angle, and the sign is negative when Cross(a, b) points
    /// along n. From forward to right with n up, the cross product is up, so the result is -90.
    /// </summary>
    public static float SignedVectorAngle(Vector3 a, Vector3 b, Vector3 n)
    {
        // angle in [0,180]
        float angle = Vector3.Angle(a, b);

        if (Vector3.Dot(n, Vector3.Cross(a, b)) > 0f)
        {
            angle = -angle;
        }

        return angle;
    }

    /// <summary>
    /// Sets the layer on obj and every descendant. A null object is ignored.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }

            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Moves objects with a renderer-bounds volume under volumeLimit to layer 8, and recurses
    /// through all children either way. The bounds are the world-space box, so 4×4×4 gives 64 and
    /// moves, while 5×5×5 gives exactly 125 and stays. An object with no renderer counts as
    /// infinitely large and keeps its layer.
    /// </summary>
    public static void ConvertToNonWalkable(GameObject obj,
        float volumeLimit = 125f)
    {
        if (obj != null)
        {
            Renderer renderer = obj.GetComponent<Renderer>();

            float volume = Mathf.Infinity;
            if (renderer != null)
            {
                volume = renderer.bounds.size.x *
                         renderer.bounds.size.y *
                         renderer.bounds.size.z;
            }


            if (volume < volumeLimit)
            {
                obj.layer = 8;
            }

            foreach (Transform child in obj.transform)
            {
                ConvertToNonWalkable(child.gameObject, volumeLimit);
            }
        }
    }

    /// <summary>
    /// Puts the node's mesh on its GameObject with the default material. When materials are passed,
    /// each submesh gets the material named by subMeshMaterialIndices in the matching skin. Nodes
    /// with no Object3d, mesh index -1 or no GameObject are left alone.
    /// </summary>
    public static void ApplyObject3DMeshes(ZNode n, ZMesh[] meshArray, ZMaterial[] useTheseMaterials = null,
        int skin = 0)
    {
        if (n != null)
        {
            if (n.object3D != null)
            {
                if (n.object3D.mesh_index != -1)
                {
                    if (n.unityOb != null)
                    {
                        MeshFilter mf = n.unityOb.GetComponent<MeshFilter>();
                        if (mf == null)
                        {
                            mf = n.unityOb.AddComponent<MeshFilter>();
                        }

                        // meshArray is indexed by the node's mesh_index, so the array must be the
                        // same mesh list the model's nodes refer to.
                        mf.sharedMesh = meshArray[n.object3D.mesh_index].finalMesh;

                        MeshRenderer mr = n.unityOb.GetComponent<MeshRenderer>();
                        if (mr == null)
                        {
                            mr = n.unityOb.AddComponent<MeshRenderer>();
                        }

                        mr.material = defaultMaterial;

                        if (useTheseMaterials != null)
                        {
                            if (n.object3D.mesh_index != -1)
                            {
                                if (meshArray[n.object3D.mesh_index].subMeshMaterialIndices != null)
                                {
                                    Material[] actualMats =
                                        new Material[
                                            meshArray[n.object3D.mesh_index].subMeshMaterialIndices.Count];

                                    unchecked
                                    {
                                        int i = 0;
                                        foreach (int materialIndex in meshArray[n.object3D.mesh_index]
                                            .subMeshMaterialIndices)
                                        {
                                            ZMaterial zMaterial = useTheseMaterials[materialIndex];

                                            // A negative skin is replaced by a random value from 1
                                            // to 6 on the first submesh. skin is overwritten, so
                                            // every other submesh of this node reuses that same
                                            // pick.
                                            if (skin < 0)
                                            {
                                                skin = UnityEngine.Random.Range(1, 7);
                                            }

                                            actualMats[i] = zMaterial.SpecificMaterial(skin);

                                            i++;
                                        }
                                    }

                                    n.unityOb.GetComponent<MeshRenderer>().materials = actualMats;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts every library material into a ZMaterial with the same index. Textured and colored
    /// data are filled independently. A material that is neither keeps only its index, and a null
    /// list gives null.
    /// </summary>
    public static ZMaterial[] MaterialsFromDotNet(List<Mech3DotNet.Types.Gamez.Materials.Material> materials, Dictionary<string, ZTexture> textures)
    {
        /*
            Mech3 Term             -> My Term
            ------------------------------------
            AlphaMaterial          -> ZMaterialAlpha          -> .alpha
            ColoredMaterial        -> ZMaterialColored        -> .colored
            CombinedMaterial       -> ZMaterialCombined       -> .combined
            TexturedMaterial       -> ZMaterialTextured       -> .textured
            TextureShiftMaterial   -> ZMaterialTextureShift   -> .textureShift
        */
        if (materials == null)
        {
            return null;
        }

        ZMaterial[] returnArray = new ZMaterial[materials.Count];
        for (int i = 0; i < materials.Count; i++)
        {
            Mech3DotNet.Types.Gamez.Materials.Material m = materials[i];

            ZMaterial toReturn = new ZMaterial();

            toReturn.realIndex = i;

            returnArray[i] = toReturn;

            if (m.IsTextured())
            {
                var zT = m.AsTextured();
                // Texture keys are file names without extension, lower-cased, so "Foo.TIF" looks
                // up "foo".
                string texKey = Path.GetFileNameWithoutExtension(zT.texture).ToLowerInvariant();

                ZTexture zTex = null;

                // The lookup falls through the given table, the loaded world's textures, the MW
                // mech textures, and the PM mech textures when PM data is enabled. The fallbacks
                // run only when reader, its world and its world textures all exist. Otherwise zTex
                // stays null.
                if (textures == null || !textures.TryGetValue(texKey, out zTex))
                {
                    if (reader != null)
                    {
                        if (reader.world != null)
                        {
                            if (reader.world.zTextures != null)
                            {
                                if (!reader.world.zTextures.TryGetValue(texKey, out zTex))
                                {
                                    if (!reader.mechTexturesMW.TryGetValue(texKey, out zTex))
                                    {
                                        if (reader.quickSettings.usePMData)
                                        {
                                            reader.mechTexturesPM.TryGetValue(texKey, out zTex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                ZTextured textured = new ZTextured();
                textured.zTex = zTex;

                toReturn.textured = textured;
                toReturn.specular = zT.specular;

                textured.cycle = zT.cycle;
                textured.flag = zT.flag;
                textured.pointer = zT.pointer;

                // Reads the raw bits of the specular float as an unsigned integer. A specular of
                // 1.0 yields 0x3F800000 (1065353216).
                textured.terrainType = BitConverter.ToUInt32(BitConverter.GetBytes(zT.specular));
            }

            if (m.IsColored())
            {
                Mech3DotNet.Types.Gamez.Materials.ColoredMaterial zC = m.AsColored();

                // The colour channels are cast straight to byte, and the material's alpha is
                // copied into both the colour and the ZColored alpha.
                Color32 colo = new Color32()
                {
                    r = (byte) zC.color.r,
                    g = (byte) zC.color.g,
                    b = (byte) zC.color.b,
                    a = zC.alpha
                };

                ZColored colored = new ZColored();
                colored.color = colo;
                colored.alpha = zC.alpha;

                toReturn.colored = colored;
                toReturn.specular = zC.specular;
            }
        }

        return returnArray;
    }

    /// <summary>
    /// Builds the ZNode table for the world's game type, then parents the GameObjects. Root
    /// Object3d nodes with an area partition go under that partition's centre object. Nodes with a
    /// parent go under their parent's object. The table becomes world.nodes, and CleanupHierarchy
    /// runs once everything is attached.
    /// </summary>
    void GenerateWorldNodes(bool clearCurrentWorldNodes = true, Dictionary<int, ZNode> nodes = null)
    {
        if (clearCurrentWorldNodes)
        {
            world.ClearNodeData();
        }

        if (nodes == null)
        {
            switch (world.worldType)
            {
                case GameType.Mw:
                    nodes = IndexedNodeList(world.nodesDotNet_mw);
                    break;
                case GameType.Pm:
                    nodes = IndexedNodeList(world.nodesDotNet_pm);
                    break;
                case GameType.Rc:
                    nodes = IndexedNodeList(world.nodesDotNet_rc);
                    break;
            }
        }

        if (nodes != null)
        {
            // The world node is needed to resolve partition indices. Only the first World node is
            // used.
            ZWorld worldNode = null;

            foreach (ZNode zn in nodes.Values)
            {
                if (zn.nodeType == ZNode.NodeType.World)
                {
                    worldNode = zn.zWorld;
                    break;
                }
            }

            foreach (KeyValuePair<int, ZNode> p in nodes)
            {
                ZNode node = p.Value;
                bool hasPartition = false;
                if (node.parent == 0)
                {
                    bool hasAreaPartition = false;
                    ZPartition.Indices indx = null;
                    if (node.nodeType == ZNode.NodeType.Object3d)
                    {
                        hasAreaPartition = true;
                        indx = node.object3D.area_partition;
                    }


                    if (hasAreaPartition)
                    {
                        if (indx != null)
                        {
                            // Partitions are stored by row and then column, so indices (x, y)
                            // select partitions[y][x].
                            if (worldNode.partitions.TryGetValue(indx.y, out var rowPartitions))
                            {
                                if (rowPartitions.TryGetValue(indx.x, out var partition))
                                {
                                    node.unityOb.transform.SetParent(partition.partitionCenter.transform);
                                    hasPartition = true;
                                }
                            }
                        }
                    }
                }

                // Nodes whose parent is negative or their own index stay where they are.
                if (node.parent > -1)
                {
                    if (node.parent != node.realIndex)
                    {
                        Transform partitionParent = null;

                        if (hasPartition)
                        {
                            partitionParent = node.unityOb.transform.parent;
                        }

                        nodes.TryGetValue(node.parent, out ZNode pNode);

                        if (pNode != null)
                        {
                            if (pNode != node)
                            {
                                GeneratedNodeGameObject_Setparent(node, pNode, true);
                            }
                        }

                        // SetParent keeps world position, so a partitioned node moves back under
                        // its partition while keeping the placement it got from its real parent.
                        if (hasPartition)
                        {
                            node.unityOb.transform.SetParent(partitionParent);
                        }
                    }
                }
            }

            world.nodes = nodes;

            world.CleanupHierarchy();
        }
    }

    /// <summary>
    /// Temporarily switches cWorld to another world, builds its nodes and meshes into world, and
    /// returns a detached copy of the node at index together with its children. cWorld is restored
    /// afterwards, but world still holds the other world, which is why LoadWorld calls
    /// DeleteWorld(true) next.
    /// </summary>
    GameObject LoadCustomZAsset(GameType game, string worldName, int index)
    {
        string storedWorld = cWorld;
        cWorld = worldName;

        world = ZRoot.GetCachedOrNew(cWorld);

        if (world.zTextures == null)
        {
            world.zTextures = LoadTextures(mech3ZbdLocation, worldName, "rtexture.zbd");
        }

        if (world.materials == null)
        {
            world.materials = MaterialsFromDotNet(world.materialsDotNet, world.zTextures);
        }

        GenerateWorldNodes();
        GenerateWorldMeshes();

        GameObject customAreaMaster = UnityEngine.Object.Instantiate(world.nodes[index].unityOb);
        customAreaMaster.transform.SetParent(null);
        //Un set loaded world. IE select the current world as the world that we'll be able to get extra data out of. Such as temperature values
        cWorld = storedWorld;
        return customAreaMaster;
    }

    /// <summary>
    /// Links each node to its parent using the same rules as GenerateWorldNodes, but without any
    /// partition handling.
    /// </summary>
    void LoadCustomZAssetNodes(Dictionary<int, ZNode> nodes)
    {
        foreach (KeyValuePair<int, ZNode> p in nodes)
        {
            ZNode node = p.Value;

            if (node.parent > -1)
            {
                if (node.parent != node.realIndex)
                {
                    nodes.TryGetValue(node.parent, out ZNode pNode);

                    if (pNode != null)
                    {
                        if (pNode != node)
                        {
                            GeneratedNodeGameObject_Setparent(node, pNode, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts one MW library node into a ZNode whose obj holds a payload for its kind and whose
    /// abstractNodeType records that kind. An unsupported kind is logged, and a ZNode without a
    /// payload is returned.
    /// </summary>
    public static ZNode GenerateNodeDotNet(NodeMw node)
    {
        if (node == null)
        {
            return null;
        }

        ZNode returnVal = new ZNode();

        if (node.IsEmpty())
        {
            Mech3DotNet.Types.Nodes.Mw.Empty e = node.AsEmpty();

            ZEmpty ze = new ZEmpty();

            ze.zoneID = e.zoneId;

            ze.name = e.name;
            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);
            ze.bboxes.unk116.asBlock = e.unk116;
            ze.bboxes.unk140.asBlock = e.unk140;
            ze.bboxes.unk164.asBlock = e.unk164;
            ze.parent = (int) e.parent;

            returnVal.abstractNodeType = ZNode.NodeType.Empty;
            returnVal.obj = ze;
        }
        else if (node.IsObject3d())
        {
            Mech3DotNet.Types.Nodes.Mw.Object3d e = node.AsObject3d();

            ZObject3D ze = new ZObject3D();

            ze.name = e.name;
            ze.matrix_signs = (int) e.matrixSigns;

            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);

            // The partition index is nullable. Nodes without one are not attached to any partition
            // by GenerateWorldNodes.
            if (e.areaPartition != null)
            {
                ze.area_partition = new ZPartition.Indices(e.areaPartition.Value.x, e.areaPartition.Value.y);
            }

            ze.mesh_index = e.meshIndex;

            if (e.parent != null)
            {
                ze.parent = (int) e.parent;
            }

            ze.bboxes.unk116.asBlock = e.unk116;
            ze.bboxes.unk140.asBlock = e.unk140;
            ze.bboxes.unk164.asBlock = e.unk164;

            ze.zoneID = e.zoneId;

            if (e.transformation != null)
            {
                Mech3DotNet.Types.Nodes.Transformation t = e.transformation;

                ze.transformation = new ZTransformation()
                {
                    rotation = new Vector3((float) t.rotation.x, (float) t.rotation.y, (float) t.rotation.z),
                    translation =
                        new Vector3((float) t.translation.x, (float) t.translation.y,
                            (float) t.translation.z)
                };

                // The translation's x is negated, and the rotation axis is reflected across the up
                // normal, which negates its y. A 30° yaw about (0, 1, 0) becomes a -30° yaw, the
                // same result ReflectRotation gives for an X mirror.
                if (mirrorData)
                {
                    ze.transformation.translation = Vector3.Reflect(ze.transformation.translation, Vector3.right);

                    // Euler angles are stored in radians, so they are converted to degrees for
                    // Quaternion.Euler and back to radians afterwards.
                    Quaternion.Euler(ze.transformation.rotation * Mathf.Rad2Deg)
                        .ToAngleAxis(out float angle, out Vector3 axis);

                    axis = Vector3.Reflect(axis, Vector3.up);
                    ze.transformation.rotation = (Quaternion.AngleAxis(angle, axis)).eulerAngles * Mathf.Deg2Rad;
                }
            }

            if (e.children != null)
            {
                ze.children = new int[e.children.Count];

                for (int indx = 0; indx < e.children.Count; indx++)
                {
                    ze.children[indx] = (int) e.children[indx];
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.Object3d;
            returnVal.obj = ze;
        }
        else if (node.IsCamera())
        {
            Mech3DotNet.Types.Nodes.Camera e = node.AsCamera();

            ZCamera ze = new ZCamera();

            // Camera clip and field of view are kept as (min, max) pairs.
            ze.clip = new Vector2(e.clip.min, e.clip.max);
            ze.fov = new Vector2(e.fov.min, e.fov.max);

            returnVal.abstractNodeType = ZNode.NodeType.Camera;
            returnVal.obj = ze;
        }
        else if (node.IsDisplay())
        {
            Mech3DotNet.Types.Nodes.Display e = node.AsDisplay();

            ZDisplay ze = new ZDisplay();

            ze.clear_color = new Vector3(e.clearColor.r, e.clearColor.g, e.clearColor.b);
            ze.resolution = new Vector2(e.resolutionX, e.resolutionY);

            returnVal.abstractNodeType = ZNode.NodeType.Display;
            returnVal.obj = ze;
        }
        else if (node.IsLight())
        {
            Mech3DotNet.Types.Nodes.Mw.Light e = node.AsLight();

            ZLight ze = new ZLight();

            // The light's direction is stored in radians. GenerateNodeGameObject negates it when
            // it builds the light's rotation.
            ze.direction = new Vector3(e.direction.x, e.direction.y, e.direction.z);
            ze.diffuse = e.diffuse;
            ze.ambient = e.ambient;
            ze.color = new Vector3(e.color.r, e.color.g, e.color.b);
            ze.range = new Vector2(e.range.min, e.range.max);
            ze.partition = e.parentPtr;

            returnVal.abstractNodeType = ZNode.NodeType.Light;
            returnVal.obj = ze;
        }
        else if (node.IsLod())
        {
            Mech3DotNet.Types.Nodes.Mw.Lod e = node.AsLod();

            ZLod ze = new ZLod();

            ze.zoneID = e.zoneId;
            ze.name = e.name;
            ze.level = e.level;
            ze.range = new[] {e.range.min, e.range.max};
            ze.unk60 = e.unk60;
            if (e.unk76 != null)
            {
                ze.unk76 = e.unk76;
            }

            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);
            ze.zone_id = (int) e.zoneId;

            if (e.areaPartition != null)
                ze.area_partition = e.areaPartition;

            ze.parent = (int) e.parent; //signed

            ze.children = new object[e.children.Count];

            for (int i = 0; i < e.children.Count; i++)
            {
                ze.children[i] = e.children[i];
            }

            // The two corners of the box are flattened into six floats: a.x, a.y, a.z, b.x, b.y,
            // b.z.
            ze.unk116 = new[] {e.unk116.a.x, e.unk116.a.y, e.unk116.a.z, e.unk116.b.x, e.unk116.b.y, e.unk116.b.z};

            returnVal.abstractNodeType = ZNode.NodeType.Lod;
            returnVal.obj = ze;
        }
        else if (node.IsWindow())
        {
            Window w = node.AsWindow();

            returnVal.abstractNodeType = ZNode.NodeType.Window;
            returnVal.obj = w;
        }
        else if (node.IsWorld())
        {
            Mech3DotNet.Types.Nodes.Mw.World e = node.AsWorld();

            ZWorld ze = new ZWorld();
            ze.name = e.name;
            ze.area = new Vector4(e.area.left, e.area.top, e.area.right, e.area.bottom);

            // Rows are keyed by enumeration index and columns by position within the row, giving
            // the partitions[row][column] layout that GenerateWorldNodes indexes.
            int rowIndex = 0;
            foreach (var partitionRow in e.partitions)
            {
                var rowPartitions = new Dictionary<int, ZPartition>(partitionRow.Count);
                ze.partitions.Add(rowIndex, rowPartitions);
                rowIndex++;

                int columnIndex = 0;
                foreach (PartitionPg p in partitionRow)
                {
                    ZPartition zP = new ZPartition();
                    rowPartitions.Add(columnIndex, zP);
                    columnIndex++;
                    zP.x = p.x;
                    zP.y = p.y;
                    zP.z_min = p.zMin;
                    zP.z_max = p.zMax;
                    // The midpoint height is the average of zMin and zMax, so 10 and 30 give 20.
                    zP.z_mid = (p.zMin + p.zMax) / 2;

                    // The 2-D partition coordinate maps onto the XZ plane. Partition (512, 256)
                    // gets a centre at (512, 0, 256), or (-512, 0, 256) when mirrored.
                    Vector3 corner = new Vector3(zP.x, 0, zP.y); //Apply Y positioning as well as mirroring when appropriate.


                    if (mirrorData) {
                        corner = Vector3.Reflect(corner, Vector3.right);
                    }

                    // Each centre object exists before the world node's GameObject does.
                    // GenerateNodeGameObject later parents all of them under it.
                    zP.partitionCenter = new GameObject("Partition");
                    zP.partitionCenter.transform.position = corner;
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.World;
            returnVal.obj = ze;
        }
        else
        {
            Debug.LogError(string.Format("Got node {0}, which isn't supported yet", node.Variant));
        }

        return returnVal;
    }

    /// <summary>
    /// The PM variant of the node converter. It has no Empty case, its area partition is not
    /// nullable, its lights have fixed white colour with diffuse 1 and ambient 0, and its LODs
    /// carry no flags or bounding data.
    /// </summary>
    public static ZNode GenerateNodeDotNet(NodePm node)
    {
        if (node == null)
        {
            return null;
        }

        ZNode returnVal = new ZNode();

        if (node.IsObject3d())
        {
            Mech3DotNet.Types.Nodes.Pm.Object3d e = node.AsObject3d();

            ZObject3D ze = new ZObject3D();

            ze.name = e.name;
            ze.matrix_signs = (int) e.matrixSigns;

            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);

            if (e.areaPartition != null)
            {
                ze.area_partition = new ZPartition.Indices(e.areaPartition.x, e.areaPartition.y);
            }

            ze.mesh_index = e.meshIndex;

            if (e.parent != null)
            {
                ze.parent = (int) e.parent;
            }

            ze.bboxes.unk116.asBlock = e.unk116;
            ze.bboxes.unk140.asBlock = e.unk140;
            ze.bboxes.unk164.asBlock = e.unk164;

            if (e.transformation != null)
            {
                Mech3DotNet.Types.Nodes.Transformation t = e.transformation;

                ze.transformation = new ZTransformation()
                {
                    rotation = new Vector3((float) t.rotation.x, (float) t.rotation.y, (float) t.rotation.z),
                    translation =
                        new Vector3((float) t.translation.x, (float) t.translation.y,
                            (float) t.translation.z)
                };

                if (mirrorData)
                {
                    ze.transformation.translation = Vector3.Reflect(ze.transformation.translation, Vector3.right);

                    
                    Quaternion.Euler(ze.transformation.rotation * Mathf.Rad2Deg)
                        .ToAngleAxis(out float angle, out Vector3 axis);

                    axis = Vector3.Reflect(axis, Vector3.up);
                    ze.transformation.rotation = (Quaternion.AngleAxis(angle, axis)).eulerAngles * Mathf.Deg2Rad;
                    
                }
            }

            if (e.children != null)
            {
                ze.children = new int[e.children.Count];

                for (int i = 0; i < e.children.Count; i++)
                {
                    ze.children[i] = (int) e.children[i];
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.Object3d;
            returnVal.obj = ze;
        }
        else if (node.IsCamera())
        {
            Mech3DotNet.Types.Nodes.Camera e = node.AsCamera();

            ZCamera ze = new ZCamera();

            ze.clip = new Vector2(e.clip.min, e.clip.max);
            ze.fov = new Vector2(e.fov.min, e.fov.max);

            returnVal.abstractNodeType = ZNode.NodeType.Camera;
            returnVal.obj = ze;
        }
        else if (node.IsDisplay())
        {
            Mech3DotNet.Types.Nodes.Display e = node.AsDisplay();

            ZDisplay ze = new ZDisplay();

            ze.clear_color = new Vector3(e.clearColor.r, e.clearColor.g, e.clearColor.b);
            ze.resolution = new Vector2(e.resolutionX, e.resolutionY);

            returnVal.abstractNodeType = ZNode.NodeType.Display;
            returnVal.obj = ze;
        }
        else if (node.IsLight())
        {
            Mech3DotNet.Types.Nodes.Pm.Light e = node.AsLight();

            ZLight ze = new ZLight();

            // The PM light direction is built from two of the source fields, with a zero third
            // component.
            ze.direction = new Vector3(e.unk004, e.unk156, 0);
            ze.diffuse = 1f;
            ze.ambient = 0;
            ze.color = Vector3.one;
            ze.range = new Vector2(e.range.min, e.range.max);

            returnVal.abstractNodeType = ZNode.NodeType.Light;
            returnVal.obj = ze;
        }
        else if (node.IsLod())
        {
            Mech3DotNet.Types.Nodes.Pm.Lod e = node.AsLod();

            ZLod ze = new ZLod();

            ze.name = e.name;
            ze.level = e.level;
            ze.range = new[] {e.range.min, e.range.max};

            ze.zone_id = (int) e.zoneId;
            ze.parent = (int) e.parent; //signed

            ze.children = new object[e.children.Count];

            for (int i = 0; i < e.children.Count; i++)
            {
                ze.children[i] = e.children[i];
            }

            returnVal.abstractNodeType = ZNode.NodeType.Lod;
            returnVal.obj = ze;
        }
        else if (node.IsWindow())
        {
            Window w = node.AsWindow();

            returnVal.abstractNodeType = ZNode.NodeType.Window;
            returnVal.obj = w;
        }
        else if (node.IsWorld())
        {
            Mech3DotNet.Types.Nodes.Pm.World e = node.AsWorld();

            ZWorld ze = new ZWorld();
            ze.name = e.name;
            ze.area = new Vector4(e.area.left, e.area.top, e.area.right, e.area.bottom);

            int rowIndex = 0;
            foreach (var partitionRow in e.partitions)
            {
                var rowPartitions = new Dictionary<int, ZPartition>(partitionRow.Count);
                ze.partitions.Add(rowIndex, rowPartitions);
                rowIndex++;

                int columnIndex = 0;
                foreach (PartitionNg p in partitionRow)
                {
                    ZPartition zP = new ZPartition();
                    rowPartitions.Add(columnIndex, zP);
                    columnIndex++;
                    zP.x = p.x;
                    zP.y = p.y;
                    zP.z_min = p.zMin;
                    zP.z_max = p.zMax;
                    zP.z_mid = (p.zMin + p.zMax) / 2;

                    Vector3 corner = new Vector3(zP.x, 0, zP.y); //Apply Y positioning as well as mirroring when appropriate.


                    if (mirrorData) {
                        corner = Vector3.Reflect(corner, Vector3.right);
                    }

                    zP.partitionCenter = new GameObject("Partition");
                    zP.partitionCenter.transform.position = corner;
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.World;
            returnVal.obj = ze;
        }
        else
        {
            Debug.LogError(string.Format("Got node {0}, which isn't supported yet", node.Variant));
        }

        return returnVal;
    }

    /// <summary>
    /// The RC variant of the node converter. Its transformations come in four forms, its LOD parent
    /// is nullable, and its world node also carries fog colour, range and altitude for LoadWorld.
    /// </summary>
    public static ZNode GenerateNodeDotNet(NodeRc node)
    {
        if (node == null)
        {
            return null;
        }

        ZNode returnVal = new ZNode();

        if (node.IsEmpty())
        {
            Mech3DotNet.Types.Nodes.Rc.Empty e = node.AsEmpty();

            ZEmpty ze = new ZEmpty();

            ze.name = e.name;
            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);
            ze.bboxes.unk116.asBlock = e.unk116;
            ze.bboxes.unk140.asBlock = e.unk140;
            ze.bboxes.unk164.asBlock = e.unk164;
            ze.parent = (int) e.parent; //signed

            returnVal.abstractNodeType = ZNode.NodeType.Empty;
            returnVal.obj = ze;
        }
        else if (node.IsObject3d())
        {
            Mech3DotNet.Types.Nodes.Rc.Object3d e = node.AsObject3d();

            ZObject3D ze = new ZObject3D();

            ze.name = e.name;
            ze.matrix_signs = (int) e.matrixSigns;

            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);

            if (e.areaPartition != null)
            {
                ze.area_partition = new ZPartition.Indices(e.areaPartition.Value.x, e.areaPartition.Value.y);
            }

            ze.mesh_index = e.meshIndex;

            if (e.parent != null)
            {
                ze.parent = (int) e.parent;
            }

            ze.bboxes.unk116.asBlock = e.unk116;
            ze.bboxes.unk140.asBlock = e.unk140;
            ze.bboxes.unk164.asBlock = e.unk164;

            if (e.transformation != null)
            {
                Mech3DotNet.Types.Nodes.Rc.Transformation t = e.transformation;

                if (t.IsRotationTranslation())
                {
                    RotationTranslation rt = t.AsRotationTranslation();

                    ze.transformation = new ZTransformation()
                    {
                        rotation = new Vector3((float) rt.rotation.x, (float) rt.rotation.y, (float) rt.rotation.z),
                        translation = new Vector3((float) rt.translation.x, (float) rt.translation.y,
                            (float) rt.translation.z)
                    };
                }
                else
                {
                    // A translation-only transform leaves the rotation at zero, and a scale-only
                    // one leaves the translation at zero. The mirror step below then works on
                    // those values.
                    if (t.IsTranslationOnly())
                    {
                        TranslationOnly to = t.AsTranslationOnly();

                        ze.transformation = new ZTransformation()
                        {
                            translation = new Vector3((float) to.translation.x, (float) to.translation.y,
                                (float) to.translation.z),
                        };
                    }
                    else
                    {
                        if (t.IsScaleOnly())
                        {
                            ze.transformation = new ZTransformation()
                            {
                                scale = Conversions.ToUnity(t.AsScaleOnly())
                            };
                        }
                        else
                        {
                            // Any other transform kind gets an empty ZTransformation, so the
                            // mirror step below still has an object to work on.
                            ze.transformation = new ZTransformation();
                        }
                    }
                }

                if (mirrorData)
                {
                    ze.transformation.translation = Vector3.Reflect(ze.transformation.translation, Vector3.right);

                    Quaternion.Euler(ze.transformation.rotation * Mathf.Rad2Deg)
                        .ToAngleAxis(out float angle, out Vector3 axis);

                    axis = Vector3.Reflect(axis, Vector3.up);
                    ze.transformation.rotation = (Quaternion.AngleAxis(angle, axis)).eulerAngles * Mathf.Deg2Rad;
                }
            }

            if (e.children != null)
            {
                ze.children = new int[e.children.Count];

                for (int i = 0; i < e.children.Count; i++)
                {
                    ze.children[i] = (int) e.children[i];
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.Object3d;
            returnVal.obj = ze;
        }
        else if (node.IsCamera())
        {
            Mech3DotNet.Types.Nodes.Camera e = node.AsCamera();

            ZCamera ze = new ZCamera();

            ze.clip = new Vector2(e.clip.min, e.clip.max);
            ze.fov = new Vector2(e.fov.min, e.fov.max);

            returnVal.abstractNodeType = ZNode.NodeType.Camera;
            returnVal.obj = ze;
        }
        else if (node.IsDisplay())
        {
            Mech3DotNet.Types.Nodes.Display e = node.AsDisplay();

            ZDisplay ze = new ZDisplay();

            ze.clear_color = new Vector3(e.clearColor.r, e.clearColor.g, e.clearColor.b);
            ze.resolution = new Vector2(e.resolutionX, e.resolutionY);

            returnVal.abstractNodeType = ZNode.NodeType.Display;
            returnVal.obj = ze;
        }
        else if (node.IsLight())
        {
            Mech3DotNet.Types.Nodes.Rc.Light e = node.AsLight();

            ZLight ze = new ZLight();

            ze.direction = new Vector3(e.unk008, e.unk012, 0);
            ze.diffuse = 1f;
            ze.ambient = 0;
            ze.color = new Vector3(e.color.r, e.color.g, e.color.b);
            ze.range = new Vector2(e.range.min, e.range.max);

            returnVal.abstractNodeType = ZNode.NodeType.Light;
            returnVal.obj = ze;
        }
        else if (node.IsLod())
        {
            Mech3DotNet.Types.Nodes.Rc.Lod e = node.AsLod();

            ZLod ze = new ZLod();

            ze.name = e.name;
            ze.level = e.level;
            ze.range = new[] {e.range.min, e.range.max};
            ze.unk60 = e.unk60;
            if (e.unk76 != null)
            {
                ze.unk76 = e.unk76;
            }

            ze.flags = ZNodeBitFlags.FromDotNet(e.flags);

            ze.zone_id = (int) e.zoneId;

            // When the parent value is missing, the error is logged and parent keeps its default.
            try
            {
                ze.parent = (int) e.parent.Value; //signed
            }
            catch
            {
                Debug.LogError("Some weird error here about a nullable needing a value.");
            }

            ze.children = new object[e.children.Count];

            for (int i = 0; i < e.children.Count; i++)
            {
                ze.children[i] = e.children[i];
            }

            ze.unk116 = new[] {e.unk116.a.x, e.unk116.a.y, e.unk116.a.z, e.unk116.b.x, e.unk116.b.y, e.unk116.b.z};

            returnVal.abstractNodeType = ZNode.NodeType.Lod;
            returnVal.obj = ze;
        }
        else if (node.IsWindow())
        {
            Window w = node.AsWindow();

            returnVal.abstractNodeType = ZNode.NodeType.Window;
            returnVal.obj = w;
        }
        else if (node.IsWorld())
        {
            Mech3DotNet.Types.Nodes.Rc.World e = node.AsWorld();

            ZWorld ze = new ZWorld();
            ze.name = e.name;
            ze.area = new Vector4(e.area.left, e.area.top, e.area.right, e.area.bottom);
            // These values feed the Rc branch of LoadWorld's fog setup.
            ze.fogColor = Conversions.ToUnity(e.fogColor);
            ze.fogRange = Conversions.ToUnity(e.fogRange);
            ze.fogAltitude = Conversions.ToUnity(e.fogAltitude);

            int rowIndex = 0;
            foreach (var partitionRow in e.partitions)
            {
                var rowPartitions = new Dictionary<int, ZPartition>(partitionRow.Count);
                ze.partitions.Add(rowIndex, rowPartitions);
                rowIndex++;

                int columnIndex = 0;
                foreach (PartitionPg p in partitionRow)
                {
                    ZPartition zP = new ZPartition();
                    rowPartitions.Add(columnIndex, zP);
                    columnIndex++;
                    zP.x = p.x;
                    zP.y = p.y;
                    zP.z_min = p.zMin;
                    zP.z_max = p.zMax;
                    zP.z_mid = (p.zMin + p.zMax) / 2;

                    Vector3 corner = new Vector3(zP.x, 0, zP.y); //Apply Y positioning as well as mirroring when appropriate.


                    if (mirrorData) {
                        corner = Vector3.Reflect(corner, Vector3.right);
                    }

                    zP.partitionCenter = new GameObject("Partition");
                    zP.partitionCenter.transform.position = corner;
                }
            }

            returnVal.abstractNodeType = ZNode.NodeType.World;
            returnVal.obj = ze;
        }
        else
        {
            Debug.LogError(string.Format("Got node {0}, which isn't supported yet", node.Variant));
        }

        return returnVal;
    }

    /// <summary>
    /// Creates a placeholder cube GameObject for a node that has none, tags it with a ZNodeInstance
    /// that points back to the node, and adds kind-specific parts. World nodes adopt their
    /// partition centres, lights become directional Unity lights, and displays set the camera
    /// background.
    /// </summary>
    public static void GenerateNodeGameObject(ZNode zn)
    {
        if (zn != null)
        {
            if (zn.unityOb == null)
            {
                GameObject nodeObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // The cube's BoxCollider is removed at once rather than at the end of the frame,
                // so it never takes part in physics. Colliders come only from Object3d_ApplyMesh.
                DestroyImmediate(nodeObject.GetComponent<BoxCollider>());
                nodeObject.GetComponent<MeshRenderer>().material = dummyMaterial;
                zn.unityOb = nodeObject;

                // The ZNodeInstance lets code that starts from a GameObject find its ZNode.
                var zi = nodeObject.AddComponent<ZNodeInstance>();
                zi.zNode = zn;

                nodeObject.name = zn.name;

                switch (zn.nodeType)
                {
                    case ZNode.NodeType.World:
                    {
                        foreach (Dictionary<int, ZPartition> partitionRow in zn.zWorld.partitions.Values)
                        {
                            foreach (ZPartition partition in partitionRow.Values)
                            {
                                partition.partitionCenter.transform.SetParent(zn.unityOb.transform);
                            }
                        }

                        break;
                    }
                    case ZNode.NodeType.Light:
                    {
                        if (zn.light != null)
                        {
                            var light = zn.unityOb.AddComponent<UnityEngine.Light>();
                            light.type = LightType.Directional;

                            light.range = zn.light.range.y;
                            // The colour is scaled by diffuse, so (1, 0.8, 0.6) with diffuse 0.5
                            // gives (0.5, 0.4, 0.3).
                            light.color = new Color(zn.light.color.x, zn.light.color.y, zn.light.color.z) * zn.light.diffuse;
                            light.shadows = LightShadows.Soft;
                            light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
                            light.shadowStrength = 1;
                            light.flare = reader.prefabs[0] as Flare;

                            // Scene ambient is the light colour times (1 - ambient). Each light
                            // node overwrites it, so the last light processed sets it.
                            RenderSettings.ambientLight = new Color(zn.light.color.x, zn.light.color.y, zn.light.color.z) * (1 - zn.light.ambient);

                            Quaternion rotation = Quaternion.Euler(-zn.light.direction * Mathf.Rad2Deg);

                            Vector3 angles = rotation.eulerAngles;
                            // The light faces the negated direction, turned another 180° about Y.
                            angles.y += 180;
                            
                                zn.unityOb.transform.rotation = Quaternion.Euler(angles);
                        }

                        break;
                    }

                    // Only Camera.main is affected, and nothing happens when there is none.
                    case ZNode.NodeType.Display:
                    {
                        if (zn.display != null)
                        {
                            UnityEngine.Camera cam = UnityEngine.Camera.main;

                            if (cam != null)
                            {
                                cam.backgroundColor = new Color(zn.display.clear_color.x, zn.display.clear_color.y,
                                    zn.display.clear_color.z);
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    //Certain things like meshrenderers are concrete and thus applied by setting a node to its "real" parent
    public static void GeneratedNodeGameObject_Setparent(ZNode node, ZNode newParent, bool useIndex = true)
    {
        if (newParent != node)
        {
            // With useIndex, the call only acts when newParent really is the node's recorded
            // parent. Without it, any parent is accepted.
            if ((newParent.realIndex == node.parent && useIndex) || !useIndex)
            {
                // SetParent keeps the world position. The local values set below then replace it
                // for Object3d, Lod and Empty nodes.
                node.unityOb.transform.SetParent(newParent.unityOb.transform);

                switch (node.nodeType)
                {
                    case ZNode.NodeType.Object3d:
                    {
                        if (node.object3D != null)
                        {
                            if (node.object3D.transformation == null)
                            {
                                //Root object in transform, no transformation provided, use Identitiy.

                                node.unityOb.transform.localPosition = Vector3.zero;
                                node.unityOb.transform.localRotation = Quaternion.identity;
                            }
                            else
                            {
                                // The rotation is stored in radians and converted to local Euler
                                // degrees. Position and scale are copied as they are.
                                node.unityOb.transform.localEulerAngles = node.object3D.transformation.rotation * Mathf.Rad2Deg;
                                node.unityOb.transform.localPosition = node.object3D.transformation.translation;
                                node.unityOb.transform.localScale = node.object3D.transformation.scale;
                            }
                        }

                        break;
                    }
                    //These are node types ZRoot applies special logic to that supersedes local transform configuration
                    case ZNode.NodeType.Lod:
                    case ZNode.NodeType.Empty:
                    {
                        // LOD and empty nodes are placed exactly on their parent.
                        node.unityOb.transform.localPosition = Vector3.zero;
                        node.unityOb.transform.localRotation = Quaternion.identity;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts and cleans up the world's meshes once per world object, since world.meshes is kept.
    /// BakeMeshes still runs on every call, and it applies materials to world nodes even for meshes
    /// that were already baked.
    /// </summary>
    void GenerateWorldMeshes()
    {
        if (world != null)
        {
            switch (world.worldType)
            {
                case GameType.Mw:
                    if (world.meshesDotNet_mw != null)
                    {
                        // A world whose meshes were already built skips straight to BakeMeshes.
                        if (world.meshes == null)
                        {
                            unchecked
                            {
                                world.meshes = RawMeshesDotNet(world.meshesDotNet_mw);
                                CleanupRawMeshes(world.meshes);
                            }
                        }
                    }

                    break;
                case GameType.Rc:
                    if (world.meshesDotNet_rc != null)
                    {
                        if (world.meshes == null)
                        {
                            unchecked
                            {
                                world.meshes = RawMeshesDotNet(world.meshesDotNet_rc);
                                CleanupRawMeshes(world.meshes);
                            }
                        }
                    }

                    break;
                case GameType.Pm:
                    if (world.meshesDotNet_ng != null)
                    {
                        if (world.meshes == null)
                        {
                            unchecked
                            {
                                world.meshes = RawMeshesDotNet(world.meshesDotNet_ng);
                                CleanupRawMeshes(world.meshes);
                            }
                        }
                    }

                    break;
            }

            // this is passed so that BakeMeshes also builds materials and attaches each mesh to
            // the world nodes.
            BakeMeshes(world.meshes, this);
        }
    }

    /// <summary>
    /// Adds copies of partition centre objects beyond the map edges so the map has a border. Copies
    /// of the first and last column of every row are stepped in ±X. Copies of the first and last
    /// rows are stepped in ±Z, with corner strips growing sideways from the end columns of each
    /// copied row. It needs at least two rows.
    /// </summary>
    void QuickWorldSeams()
    {
        const string baseF = "partition";

        const string nameP = "Border " + baseF;
        string cornerName = "Corner " + baseF;

        // Steps run from 1 to 15, so every edge grows by 15 partitions.
        const int howFarW = 16;

        // One step equals one partition's width in world units.
        const float PARTITION_SIZE = 256f;

        if (world != null)
        {
            ZNode worldNode = null;
            foreach (ZNode zn in world.nodes.Values)
            {
                if (zn.nodeType == ZNode.NodeType.World)
                {
                    worldNode = zn;
                    break;
                }
            }

            if (worldNode != null)
            {
                ZWorld zWorld = worldNode.zWorld;

                if (zWorld != null)
                {
                    if (zWorld.partitions.Count >= 2)
                    {
                        // The X step sign depends on mirroring, because mirroring flips which end
                        // of a row lies on the positive side.
                        float transM = 1;

                        if (!mirrorData) {
                            transM = -1;
                        }

                        //Towards positive X
                        //Eastern border
                        foreach (var partitionRow in zWorld.partitions.Values)
                        {
                            unchecked
                            {
                                //Generate Along Eastern Border until out of X bounds.
                                for (int indx = 1; indx < howFarW; indx++)
                                {
                                    // The first and last columns are looked up by key. A missing
                                    // key leaves the variable null, and that side is skipped.
                                    partitionRow.TryGetValue(0, out var firstPartition);

                                    //Sometimes the first one is empty?
                                    if (firstPartition != null)
                                    {
                                        GameObject new_partG = GameObject.Instantiate(firstPartition.partitionCenter);
                                        new_partG.name = nameP;
                                        new_partG.transform.position = firstPartition.partitionCenter.transform.position;

                                        // Eastern copies are stepped out by 256 * transM per
                                        // step. For example, step 3 with transM 1 moves 768 units
                                        // along local X.
                                        new_partG.transform.Translate(PARTITION_SIZE * transM * (indx), 0, 0, Space.Self);

                                        new_partG.transform.SetParent(worldNode.unityOb.transform);
                                    }

                                    partitionRow.TryGetValue(partitionRow.Count - 1, out var lastPartition);
                                    //Sometimes the last one is empty?
                                    if (lastPartition != null)
                                    {
                                        GameObject new_partG = GameObject.Instantiate(lastPartition.partitionCenter);
                                        new_partG.name = nameP;
                                        new_partG.transform.position = lastPartition.partitionCenter.transform.position;

                                        new_partG.transform.Translate(-PARTITION_SIZE * transM * (indx), 0, 0, Space.Self);

                                        new_partG.transform.SetParent(worldNode.unityOb.transform);
                                    }
                                }
                            }
                        }

                        // Each Z step copies the whole first row outward in +Z and the whole last
                        // row outward in -Z.
                        for (int indxZ = 1; indxZ < howFarW; indxZ++)
                        {
                            int indxWest = 0;
                            foreach (ZPartition zp in zWorld.partitions[0].Values)
                            {
                                unchecked
                                {
                                    GameObject new_partG = GameObject.Instantiate(zp.partitionCenter);
                                    //Set the name so this is not confused later on
                                    new_partG.name = nameP;
                                    new_partG.transform.position = zp.partitionCenter.transform.position;

                                    new_partG.transform.Translate(0, 0, PARTITION_SIZE * (indxZ), Space.Self);

                                    new_partG.transform.SetParent(worldNode.unityOb.transform);

                                    // Only the first and last copied partitions of a row start
                                    // corner strips.
                                    if (indxWest == 0)
                                    {
                                        GameObject new_cornerB = null;
                                        //Create The Corners and move over to X bounds for Z generated parts
                                        for (int indxCBase = 1; indxCBase < howFarW; indxCBase++)
                                        {
                                            Vector3 oldPos;

                                            // Each corner copy is cloned from the one before it
                                            // and moved one more step, so the strip's offsets are
                                            // 256, 512, and so on up to 3840 units.
                                            if (new_cornerB == null)
                                            {
                                                oldPos = new_partG.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_partG);
                                            }
                                            else
                                            {
                                                oldPos = new_cornerB.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_cornerB);
                                            }

                                            new_cornerB.name = cornerName;

                                            new_cornerB.transform.position = oldPos;
                                            new_cornerB.transform.Translate(PARTITION_SIZE * transM, 0, 0, Space.Self);

                                            new_cornerB.transform.SetParent(worldNode.unityOb.transform);
                                        }
                                    }

                                    if (indxWest == zWorld.partitions[0].Values.Count - 1)
                                    {
                                        GameObject new_cornerB = null;
                                        //Create The Corners and move over to X bounds for Z generated parts
                                        for (int indxCBase = 1; indxCBase < howFarW; indxCBase++)
                                        {
                                            Vector3 oldPos;

                                            if (new_cornerB == null)
                                            {
                                                oldPos = new_partG.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_partG);
                                            }
                                            else
                                            {
                                                oldPos = new_cornerB.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_cornerB);
                                            }

                                            new_cornerB.name = cornerName;

                                            new_cornerB.transform.position = oldPos;
                                            new_cornerB.transform.Translate(-PARTITION_SIZE * transM, 0, 0, Space.Self);

                                            new_cornerB.transform.SetParent(worldNode.unityOb.transform);
                                        }
                                    }

                                    indxWest++;
                                }
                            }

                            int indxEast = 0;
                            foreach (ZPartition zp in zWorld.partitions[zWorld.partitions.Count - 1].Values)
                            {
                                unchecked
                                {
                                    GameObject new_partG = GameObject.Instantiate(zp.partitionCenter);
                                    //Set the name so this is not confused later on
                                    new_partG.name = nameP;
                                    new_partG.transform.position = zp.partitionCenter.transform.position;

                                    new_partG.transform.Translate(0, 0, -PARTITION_SIZE * (indxZ), Space.Self);

                                    new_partG.transform.SetParent(worldNode.unityOb.transform);

                                    if (indxEast == 0)
                                    {
                                        GameObject new_cornerB = null;
                                        //Create The Corners and move over to X bounds for Z generated parts
                                        for (int indxCBase = 1; indxCBase < howFarW; indxCBase++)
                                        {
                                            Vector3 oldPos;

                                            if (new_cornerB == null)
                                            {
                                                oldPos = new_partG.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_partG);
                                            }
                                            else
                                            {
                                                oldPos = new_cornerB.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_cornerB);
                                            }

                                            new_cornerB.name = cornerName;

                                            new_cornerB.transform.position = oldPos;
                                            new_cornerB.transform.Translate(PARTITION_SIZE * transM, 0, 0, Space.Self);

                                            new_cornerB.transform.SetParent(worldNode.unityOb.transform);
                                        }
                                    }

                                    if (indxEast == zWorld.partitions[0].Values.Count - 1)
                                    {
                                        GameObject new_cornerB = null;
                                        //Create The Corners and move over to X bounds for Z generated parts
                                        for (int indxCBase = 1; indxCBase < howFarW; indxCBase++)
                                        {
                                            Vector3 oldPos;

                                            if (new_cornerB == null)
                                            {
                                                oldPos = new_partG.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_partG);
                                            }
                                            else
                                            {
                                                oldPos = new_cornerB.transform.position;
                                                new_cornerB = GameObject.Instantiate(new_cornerB);
                                            }

                                            new_cornerB.name = cornerName;

                                            new_cornerB.transform.position = oldPos;
                                            new_cornerB.transform.Translate(-PARTITION_SIZE * transM, 0, 0, Space.Self);

                                            new_cornerB.transform.SetParent(worldNode.unityOb.transform);
                                        }
                                    }

                                    indxEast++;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>Assign a mesh to an outer object for display or apply it to the node instance.</summary>
    /// <remarks>
    /// Due to Mech3's polygons containing a material index, /// we have to generate separate submeshes
    /// for each UV mapping coord array and their associated polygon vertex indices. Because of this there
    /// will be multiple 3d meshes generated for mechs since their texturing is painted. All 3d object
    /// position values will share the same position as the one attached to their respective parent, so
    /// they should always move in tandom.
    /// </remarks>
    static ZMesh RawMeshDotNet(object meshIn)
    {
        // Converts one library mesh into a ZMesh of vertices, normals and polygons. Polygons keep
        // vertex indices, parallel UVs and resolved normal objects.
        ZMesh meshGet = new ZMesh();

        List<Vec3> vertices = null;
        List<Vec3> normals = null;
        List<PolygonMw> polys_mw = null;
        List<PolygonNg> polys_ng = null;
        List<PolygonRc> polys_rc = null;

        // Only these three mesh types are handled. For anything else, vertices stays null.
        if (meshIn is MeshMw decMw)
        {
            vertices = decMw.vertices;
            normals = decMw.normals;
            polys_mw = decMw.polygons;
        }
        else if (meshIn is MeshNg decNg)
        {
            vertices = decNg.vertices;
            normals = decNg.normals;
            polys_ng = decNg.polygons;
        }
        else if (meshIn is MeshRc decRc)
        {
            vertices = decRc.vertices;
            normals = decRc.normals;
            polys_rc = decRc.polygons;
        }

        meshGet.vertices = new ZVertex[vertices.Count];
        for (int indx = 0; indx < vertices.Count; indx++)
        {
            Vec3 vert = vertices[indx];

            // myIndex and zipperOriginalIndex both start at the source index. CleanupRawMeshes
            // later gives myIndex a new value.
            var vec = new ZVertex
            {
                x = vert.x,
                y = vert.y,
                z = vert.z,
                myIndex = indx,
                zipperOriginalIndex = indx
            };

            if (mirrorData) {
                vec.vertex = Vector3.Reflect(vec.vertex, Vector3.right);
            }

            meshGet.vertices[indx] = vec;
        }

        meshGet.normals = new ZNormal[normals.Count];
        for (int indx = 0; indx < normals.Count; indx++)
        {
            Vec3 norm = normals[indx];
            var nrm = new ZNormal {x = norm.x, y = norm.y, z = norm.z};

            if (mirrorData) {
                // Mirrored normals are normalised again.
                nrm.normal = Vector3.Reflect(nrm.normal, Vector3.right).normalized;
            }

            meshGet.normals[indx] = nrm;
        }

        //Mech3 poly rendering blocks
        if (polys_mw != null)
        {
            meshGet.meshMW = meshIn as MeshMw;
            meshGet.polygons = new ZPolygon[polys_mw.Count];
            for (int indx = 0; indx < polys_mw.Count; indx++)
            {
                PolygonMw poly = polys_mw[indx];

                ZPolygon makePoly = new ZPolygon();

                meshGet.polygons[indx] = makePoly;

                // If any polygon has this bit, the whole mesh is marked semiCol.
                // Object3d_ApplyMesh then keeps a collider on a transparent mesh and moves it to
                // the transparent-collidable layer.
                makePoly.unk_bit = poly.unkBit;
                makePoly.vtx_bit = poly.vtxBit;
                if (makePoly.unk_bit)
                {
                    meshGet.semiCol = true;
                }

                if (makePoly.vtx_bit)
                {
                    meshGet.vtx_bit = true;
                }

                // This index selects the material and decides which submesh BakeMeshes groups the
                // polygon into.
                makePoly.texture_index = (int) poly.materialIndex; //0 based
                makePoly.texture_info = (int) poly.textureInfo;

                makePoly.vertex_indices = new int[poly.vertexIndices.Count];
                for (int indx2 = 0; indx2 < poly.vertexIndices.Count; indx2++)
                {
                    makePoly.vertex_indices[indx2] = (int) poly.vertexIndices[indx2];
                }

                //In MW uvCoords array can be null
                if (poly.uvCoords != null)
                {
                    makePoly.uv_coords = new Zuv[poly.uvCoords.Count];
                    for (int indx2 = 0; indx2 < poly.uvCoords.Count; indx2++)
                    {
                        // UV i pairs with vertex index i. V is flipped to Unity's bottom-left
                        // origin, so 0.25 becomes 0.75.
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = poly.uvCoords[indx2].u, v = 1f - poly.uvCoords[indx2].v,
                            vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }
                else
                {
                    // Without UVs, every corner gets (0, 0). The arrays stay parallel, which
                    // CleanupRawMeshes relies on when it indexes UVs by corner.
                    makePoly.uv_coords = new Zuv[makePoly.vertex_indices.Length];
                    for (int indx2 = 0; indx2 < makePoly.vertex_indices.Length; indx2++)
                    {
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = 0, v = 0, vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }
            }

            //Apply vertex shading if normal indices are supplied
            unchecked
            {
                int polyIndex = 0;
                foreach (PolygonMw poly in polys_mw)
                {
                    ZPolygon makePoly = meshGet.polygons[polyIndex];

                    if (poly.normalIndices != null)
                    {
                        makePoly.normal_indices = new ZNormal[poly.normalIndices.Count];
                        for (int indx2 = 0; indx2 < poly.normalIndices.Count; indx2++)
                        {
                            // Normal indices become references to the already-mirrored ZNormal
                            // objects, so the mirroring is not applied twice.
                            makePoly.normal_indices[indx2] = meshGet.normals[(int) poly.normalIndices[indx2]];
                        }
                    }

                    polyIndex++;
                }
            }
        }
        else if (polys_ng != null)
        {
            meshGet.meshPM = meshIn as MeshNg;
            meshGet.polygons = new ZPolygon[polys_ng.Count];
            for (int indx = 0; indx < polys_ng.Count; indx++)
            {
                PolygonNg poly = polys_ng[indx];

                ZPolygon makePoly = new ZPolygon();

                meshGet.polygons[indx] = makePoly;

                // usesTriangleStrips is overwritten for each polygon, so it ends up holding the
                // last polygon's flag.
                makePoly.triangleStrip = poly.flags.triangleStrip;
                meshGet.usesTriangleStrips = makePoly.triangleStrip;

                // Only the first material entry of a polygon supplies its material index and UVs.
                makePoly.texture_index = (int) poly.materials[0].materialIndex; //0 based

                makePoly.vertex_indices = new int[poly.vertexIndices.Count];
                for (int indx2 = 0; indx2 < poly.vertexIndices.Count; indx2++)
                {
                    makePoly.vertex_indices[indx2] = (int) poly.vertexIndices[indx2];
                }

                if (poly.materials[0].uvCoords != null)
                {
                    makePoly.uv_coords = new Zuv[poly.materials[0].uvCoords.Count];
                    for (int indx2 = 0; indx2 < poly.materials[0].uvCoords.Count; indx2++)
                    {
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = poly.materials[0].uvCoords[indx2].u, v = 1f - poly.materials[0].uvCoords[indx2].v,
                            vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }
                else
                {
                    makePoly.uv_coords = new Zuv[makePoly.vertex_indices.Length];
                    for (int indx2 = 0; indx2 < makePoly.vertex_indices.Length; indx2++)
                    {
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = 0, v = 0, vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }
            }

            unchecked
            {
                int polyIndex = 0;
                foreach (PolygonNg poly in polys_ng)
                {
                    ZPolygon makePoly = meshGet.polygons[polyIndex];


                    if (poly.normalIndices != null)
                    {
                        makePoly.normal_indices = new ZNormal[poly.normalIndices.Count];
                        for (int indx2 = 0; indx2 < poly.normalIndices.Count; indx2++)
                        {
                            makePoly.normal_indices[indx2] = meshGet.normals[(int) poly.normalIndices[indx2]];
                        }
                    }

                    polyIndex++;
                }
            }
        }
        else if (polys_rc != null)
        {
            meshGet.meshRC = meshIn as MeshRc;
            meshGet.polygons = new ZPolygon[polys_rc.Count];
            for (int indx = 0; indx < polys_rc.Count; indx++)
            {
                PolygonRc poly = polys_rc[indx];

                ZPolygon makePoly = new ZPolygon();

                meshGet.polygons[indx] = makePoly;

                makePoly.texture_index = (int) poly.materialIndex; //0 based

                makePoly.vertex_indices = new int[poly.vertexIndices.Count];
                for (int indx2 = 0; indx2 < poly.vertexIndices.Count; indx2++)
                {
                    makePoly.vertex_indices[indx2] = (int) poly.vertexIndices[indx2];
                }

                if (poly.uvCoords != null)
                {
                    makePoly.uv_coords = new Zuv[poly.uvCoords.Count];
                    for (int indx2 = 0; indx2 < poly.uvCoords.Count; indx2++)
                    {
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = poly.uvCoords[indx2].u, v = 1f - poly.uvCoords[indx2].v,
                            vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }
                else
                {
                    makePoly.uv_coords = new Zuv[makePoly.vertex_indices.Length];
                    for (int indx2 = 0; indx2 < makePoly.vertex_indices.Length; indx2++)
                    {
                        makePoly.uv_coords[indx2] = new Zuv()
                        {
                            u = 0, v = 0, vIndex = makePoly.vertex_indices[indx2]
                        };
                    }
                }

                //Apply vertex shading if normal indices are supplied
                if (poly.normalIndices != null)
                {
                    makePoly.normal_indices = new ZNormal[poly.normalIndices.Count];
                    for (int indx2 = 0; indx2 < poly.normalIndices.Count; indx2++)
                    {
                        makePoly.normal_indices[indx2] = meshGet.normals[(int) poly.normalIndices[indx2]];
                    }
                }
            }
        }

        return meshGet;
    }

    /// <summary>
    /// realIndex is the position in the list, which is the number an Object3d's mesh_index refers
    /// to.
    /// </summary>
    public static ZMesh[] RawMeshesDotNet(List<MeshMw> meshesIn)
    {
        ZMesh[] meshesDone = new ZMesh[meshesIn.Count];

        int indx = 0;

        foreach (MeshMw mesh in meshesIn)
        {
            ZMesh zMesh = RawMeshDotNet(mesh);

            zMesh.realIndex = indx;

            meshesDone[indx] = zMesh;

            indx++;
        }

        return meshesDone;
    }

    public static ZMesh[] RawMeshesDotNet(List<MeshNg> meshesIn)
    {
        ZMesh[] meshesDone = new ZMesh[meshesIn.Count];

        int indx = 0;

        foreach (MeshNg mesh in meshesIn)
        {
            ZMesh zMesh = RawMeshDotNet(mesh);

            zMesh.realIndex = indx;

            meshesDone[indx] = zMesh;

            indx++;
        }

        return meshesDone;
    }

    public static ZMesh[] RawMeshesDotNet(List<MeshRc> meshesIn)
    {
        ZMesh[] meshesDone = new ZMesh[meshesIn.Count];

        int indx = 0;

        foreach (MeshRc mesh in meshesIn)
        {
            ZMesh zMesh = RawMeshDotNet(mesh);

            zMesh.realIndex = indx;

            meshesDone[indx] = zMesh;

            indx++;
        }

        return meshesDone;
    }

    /// <summary>
    /// Gives every polygon corner its own vertex, so a shared source vertex can carry a different
    /// UV in each polygon. Two triangles sharing an edge turn 4 source vertices into 6, with
    /// polygon 0 getting 0 to 2 and polygon 1 getting 3 to 5. Meshes that are already baked, and
    /// calls with triangleStrips set, are skipped.
    /// </summary>
    public static void CleanupRawMeshes(ZMesh[] meshes, bool triangleStrips = false)
    {
        if (!triangleStrips)
        {
            foreach (ZMesh mesh in meshes)
            {
                if (mesh.finalMesh == null)
                {
                    List<List<VertexShift>> subMeshVertexShifted = new List<List<VertexShift>>();

                    unchecked
                    {
                        foreach (ZPolygon poly in mesh.polygons)
                        {
                            List<VertexShift> vertices = new List<VertexShift>();

                            for (int ind = 0; ind < poly.vertex_indices.Length; ind++)
                            {
                                VertexShift s = new VertexShift();
                                s.vec = mesh.vertices[poly.vertex_indices[ind]];
                                s.oldIndx = poly.vertex_indices[ind];
                                // UVs are taken per corner by position, which works because
                                // RawMeshDotNet keeps uv_coords parallel to vertex_indices.
                                s.isolatedUV = poly.uv_coords[ind].uv;
                                s.zPol = poly;

                                vertices.Add(s);
                            }

                            subMeshVertexShifted.Add(vertices);
                        }
                    }

                    // New indices are handed out in visiting order, so the vertices of polygon k
                    // follow straight on from those of polygon k-1. The running counter newIndex is what
                    // links each polygon to its copied vertices.
                    unchecked
                    {
                        List<ZVertex> newVertices = new List<ZVertex>();
                        List<ZNormal> newNormals = new List<ZNormal>();
                        List<ZPolygon> cleanedUpPolygonSubmeshes = new List<ZPolygon>();

                        int newIndex = 0;
                        foreach (List<VertexShift> vecSList in subMeshVertexShifted)
                        {
                            Dictionary<int, Vector2> uvByNewIndex = new Dictionary<int, Vector2>();

                            ZPolygon poly = new ZPolygon();

                            int i = 0;
                            foreach (VertexShift s in vecSList)
                            {
                                ZVertex z = new ZVertex();
                                z.myIndex = newIndex;
                                z.vertex = s.vec.vertex;
                                newVertices.Add(z);

                                // A normal is copied only for corners that have one. If only some
                                // corners do, the normal count no longer equals the vertex count,
                                // and BakeMeshes then keeps Unity's computed normals.
                                if (s.zPol.normal_indices != null)
                                {
                                    if (s.zPol.normal_indices.Length - 1 >= i)
                                    {
                                        if (s.zPol.normal_indices[i] != null)
                                        {
                                            newNormals.Add(s.zPol.normal_indices[i]);
                                        }
                                    }
                                }

                                s.newIndx = newIndex;

                                uvByNewIndex.Add(s.newIndx, s.isolatedUV);

                                // Every corner copies these from the same source polygon, so the
                                // last write equals the first.
                                poly.texture_info = s.zPol.texture_info;
                                poly.texture_index = s.zPol.texture_index;

                                poly.triangleStrip = s.zPol.triangleStrip;

                                newIndex++;
                                i++;
                            }

                            // The keys are this polygon's new indices, which run consecutively
                            // from where the previous polygon stopped.
                            poly.vertex_indices = uvByNewIndex.Keys.ToArray();
                            poly.uv_coords = new Zuv[uvByNewIndex.Count];

                            int j = 0;
                            foreach (Vector2 uv in uvByNewIndex.Values)
                            {
                                poly.uv_coords[j] = new Zuv();
                                poly.uv_coords[j].vIndex = poly.vertex_indices[j];
                                poly.uv_coords[j].uv = uv;
                                j++;
                            }

                            cleanedUpPolygonSubmeshes.Add(poly);
                        }

                        mesh.vertices = new ZVertex[newVertices.Count];
                        newVertices.CopyTo(mesh.vertices, 0);
                        mesh.polygons = new ZPolygon[cleanedUpPolygonSubmeshes.Count];
                        cleanedUpPolygonSubmeshes.CopyTo(mesh.polygons, 0);
                        mesh.normals = new ZNormal[newNormals.Count];
                        newNormals.CopyTo(mesh.normals, 0);
                    }
                }
            } //End of triangle strip avoidance block
        }
    }

    private class MatCompare
    {
        public int indx;
        public int info;
    }

    /// <summary>
    /// Per-corner record linking the source vertex, its polygon, its UV and its new index during
    /// cleanup.
    /// </summary>
    private class VertexShift
    {
        public ZVertex vec;
        public int oldIndx;
        public int newIndx;
        public ZPolygon zPol;
        public Vector2 isolatedUV;
    }

    /// <summary>
    /// Builds one Unity mesh per ZMesh. Polygons are grouped into submeshes by material index and
    /// triangulated. UVs and, when counts match, the source normals are applied, and the mesh is
    /// parked on a hidden, inactive GameObject. When reader is a Main, materials are built and the
    /// mesh is put on every world node that uses it.
    /// </summary>
    public static void BakeMeshes(ZMesh[] meshes, object reader = null)
    {
        int i = 0;
        foreach (ZMesh mesh in meshes)
        {
            if (mesh.finalMesh == null)
            {
                Dictionary<int, List<ZPolygon>> subMeshPolyS
                    = new Dictionary<int, List<ZPolygon>>();

                // Groups follow the dictionary's enumeration order, and submesh k is made from the
                // k-th group.
                foreach (ZPolygon poly in mesh.polygons)
                {
                    if (!subMeshPolyS.ContainsKey(poly.texture_index))
                    {
                        List<ZPolygon> lis = new List<ZPolygon>();
                        lis.Add(poly);
                        subMeshPolyS.Add(poly.texture_index, lis);
                    }
                    else
                    {
                        subMeshPolyS[poly.texture_index].Add(poly);
                    }
                }

                string prefix = "";
                Mesh unityMesh = new Mesh();
                unityMesh.name = mesh.realIndex.ToString();
                unityMesh.subMeshCount = subMeshPolyS.Count;
                unityMesh.vertices = new Vector3[mesh.vertices.Length];

                Vector3[] verts = new Vector3[mesh.vertices.Length];
                // UVs are stored per vertex. After cleanup no vertex is shared between polygons,
                // so no polygon overwrites another's UV.
                Vector2[] uvs = new Vector2[mesh.vertices.Length];

                for (int ind = 0; ind < mesh.vertices.Length; ind++)
                {
                    verts[ind] = mesh.vertices[ind].vertex;
                }

                unityMesh.vertices = verts;

                List<int> subMaterialIndices = new List<int>();

                int subMeshIndex = 0;

                foreach (KeyValuePair<int, List<ZPolygon>> pair in subMeshPolyS)
                {
                    List<ZVertex> subMeshVertices = new List<ZVertex>();

                    int matInd = -1;

                    foreach (ZPolygon poly in pair.Value)
                    {
                        matInd = poly.texture_index;
                        if (!poly.triangleStrip)
                        {
                            //Manually load in triangle information
                            #region logicalTriangulationToUnity3D

                            if (poly.vertex_indices.Length <= 8)
                            {
                                // Polygons of up to 8 corners are fanned from corner 0. A 5-corner
                                // polygon a, b, c, d, e adds a b c, a c d, a d e.
                                int iF = 0;
                                for (int ind = 0; ind < poly.vertex_indices.Length; ind++)
                                {
                                    subMeshVertices.Add(mesh.vertices[poly.vertex_indices[ind]]);

                                    iF++;
                                    if (iF >= 3 && iF < poly.vertex_indices.Length)
                                    {
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[0]]);
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[ind]]);
                                    }
                                }
                            }
                            else
                            {
                                ZVertex[] polyVertices = new ZVertex[poly.vertex_indices.Length];

                                for (int j = 0; j < poly.vertex_indices.Length; j++)
                                {
                                    polyVertices[j] = mesh.vertices[poly.vertex_indices[j]];
                                }

                                // Larger polygons go through Triangulator. Its index list is
                                // reversed before use.
                                Triangulator tr = new Triangulator(polyVertices);

                                System
                                    .Collections
                                    .Generic
                                    .List<int> indicesOfTris = tr.Triangulate().Reverse().ToList();

                                foreach (int indx in indicesOfTris)
                                {
                                    subMeshVertices.Add(polyVertices[indx]);
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            //Skip <UnityEngine> triangulation for triangle strip polygons which are already arranged by Mechwarrior 3
                            #region triStripLogic

                            int vert_count = 0;
                            int v2 = -1;
                            int v1 = -1;
                            int v0 = -1;
                            bool flip = false;

                            for (int ind = 0; ind < poly.vertex_indices.Length; ind++)
                            {
                                v1 = v2;
                                v2 = v0;
                                v0 = ind;
                                vert_count += 1;
                                if (vert_count >= 3)
                                {
                                    //only get the first 3 vertices to create the initial triangle
                                    if (!flip)
                                    {
                                        // From the third vertex on, each vertex closes a triangle
                                        // with the two before it, and the winding alternates.
                                        // Strip 0, 1, 2, 3 gives (0, 1, 2) and then (3, 2, 1).
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v1]]);
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v2]]);
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v0]]);
                                    }
                                    else
                                    {
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v0]]);
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v2]]);
                                        subMeshVertices.Add(mesh.vertices[poly.vertex_indices[v1]]);
                                    }

                                    flip = !flip;
                                }
                            }

                            #endregion
                        }

                        #region UVCoordinates

                        {
                            for (int j = 0; j < poly.vertex_indices.Length; j++)
                            {
                                if (poly.uv_coords != null)
                                {
                                    // The UV lands in the slot of the polygon's vertex index.
                                    uvs[poly.vertex_indices[j]].x = poly.uv_coords[j].u;
                                    uvs[poly.vertex_indices[j]].y = poly.uv_coords[j].v;
                                }
                            }
                        }


                        #endregion
                    }

                    // A material index is recorded only for groups that produced vertices, and
                    // empty groups reduce subMeshCount. This keeps submesh k paired with
                    // subMaterialIndices[k].
                    if (matInd != -1 && subMeshVertices.Count != 0)
                    {
                        subMaterialIndices.Add(matInd);
                    }

                    int[] vertInd = new int[subMeshVertices.Count];
                    int ind2 = 0;
                    foreach (ZVertex z in subMeshVertices)
                    {
                        // myIndex is the index assigned during cleanup, which is the slot in the
                        // vertex array, so the triangle list points straight into unityMesh.vertices.
                        vertInd[ind2] = z.myIndex;
                        ind2++;
                    }

                    // Mirroring flips face orientation, so the triangle list is reversed to
                    // restore the winding.
                    if (mirrorData) {
                        vertInd = vertInd.Reverse().ToArray();
                    }
                    if (vertInd.Length != 0)
                    {
                        unityMesh.SetTriangles(vertInd, subMeshIndex);
                        subMeshIndex++;
                    }
                    else
                    {
                        // When a group has no triangles, no submesh is made for it, and its
                        // material index was not added to subMaterialIndices.
                        unityMesh.subMeshCount--;
                    }
                }

                mesh.subMeshMaterialIndices = subMaterialIndices;

                unityMesh.uv = uvs;
                // Unity's normals are computed first. They are replaced by the source normals only
                // when the normal count equals the vertex count.
                unityMesh.RecalculateNormals();

                if (mesh.normals != null)
                {
                    if (mesh.normals.Length > 0)
                    {
                        if (mesh.normals.Length == mesh.vertices.Length)
                        {
                            Vector3[] meshNormals = unityMesh.normals;

                            unchecked
                            {
                                int ind = 0;
                                while (ind < meshNormals.Length)
                                {
                                    if (ind == 0)
                                    {
                                        meshNormals[ind] = mesh.normals[ind].normal;
                                    }
                                    else
                                    {
                                        if(ind >= mesh.normals.Length) break;
                                        meshNormals[ind] = mesh.normals[ind].normal;
                                    }

                                    ind++;
                                }
                            }

                            unityMesh.normals = meshNormals;
                        }
                    }
                }

                unityMesh.RecalculateTangents();
                unityMesh.RecalculateBounds();

                // The holder object is named by a running counter of baked meshes. It stays
                // inactive and hidden from the hierarchy view.
                mesh.meshGameObject = new GameObject(prefix + i);
                MeshFilter mf = mesh.meshGameObject.AddComponent<MeshFilter>();
                mf.mesh = unityMesh;
                MeshRenderer mr = mesh.meshGameObject.AddComponent<MeshRenderer>();
                mr.material = defaultMaterial;

                mesh.finalMesh = unityMesh;

                mesh.meshGameObject.SetActive(false);

                mesh.meshGameObject.hideFlags = HideFlags.HideInHierarchy;

                unchecked
                {
                    i++;
                }
            }

            // Materials are built here for baked and already-baked meshes alike, and are applied
            // to every world node whose mesh_index matches this mesh.
            if (reader is Main rdr)
            {
                var materialBuff = new Material[mesh.subMeshMaterialIndices.Count];

                for (int indx = 0; indx < mesh.subMeshMaterialIndices.Count; indx++)
                {
                    materialBuff[indx] = rdr.GetMaterial(mesh.subMeshMaterialIndices.ElementAt(indx), rdr.world.materials, rdr.world.sceneMaterials);
                }

                foreach (ZNode zn in rdr.world.nodes.Values)
                {
                    Object3d_ApplyMesh(zn, mesh, mesh.meshGameObject.GetComponent<MeshRenderer>(), materialBuff);
                }
            }
        }
    }

    /// <summary>
    /// When the node uses this mesh, sets it and the given materials on the node's GameObject. A
    /// mesh whose only material uses the transparent shader gets no collider unless it is semiCol.
    /// Colliders are added only when the node's intersect_surface flag is set.
    /// </summary>
    public static void Object3d_ApplyMesh(ZNode zn, ZMesh zMesh, MeshRenderer mr, Material[] matArray)
    {
        if (zn.object3D != null)
        {
            if (zn.object3D.mesh_index == zMesh.realIndex)
            {
                MeshFilter mf = zn.unityOb.GetComponent<MeshFilter>();
                if (mf == null)
                {
                    mf = zn.unityOb.AddComponent<MeshFilter>();
                }

                mf.sharedMesh = zMesh.finalMesh;

                MeshRenderer mrN = zn.unityOb.GetComponent<MeshRenderer>();
                if (mrN == null)
                {
                    mrN = zn.unityOb.AddComponent<MeshRenderer>();
                }

                mrN.materials = matArray;

                bool justTrans = false;
                if (matArray != null)
                {
                    
                    if (matArray.Length == 1
                        && matArray[0] != null
                        && matArray[0].shader != null)
                    {
                        if (matArray[0].shader.name == defaultMaterialAlpha.shader.name)
                        {
                            justTrans = true;
                        }
                    }
                }
                
                // The condition equals "not transparent-only, or semiCol".
                if (!justTrans || (justTrans && zMesh.semiCol))
                {
                    bool intersectSurface = true;
                    if (zn.object3D != null)
                    {
                        intersectSurface = zn.object3D.flags.intersect_surface;
                    }

                    if (intersectSurface)
                    {
                        if (zn.unityOb.GetComponent<MeshCollider>() == null)
                        {
                            zn.unityOb.AddComponent<MeshCollider>();
                        }
                    }

                    if (justTrans && zMesh.semiCol)
                    {
                        // The layer index is the base-2 log of the mask, so mask 1 gives layer 0
                        // and mask 256 gives layer 8.
                        zn.unityOb.layer = (int)Math.Log(layer_transparentCollideable, 2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables, rather than removes, every MeshCollider on t and its descendants, so they can be
    /// enabled again later.
    /// </summary>
    public static void DisableAllMeshColliders(Transform t)
    {
        if (t != null)
        {
            MeshCollider meshCollider = t.gameObject.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                meshCollider.enabled = false;
            }

            foreach (Transform child in t)
            {
                DisableAllMeshColliders(child);
            }
        }
    }

    /// <summary>
    /// Returns the Unity material for index ind and creates it on first request. A textured
    /// material gets an opaque or transparent copy of the defaults, and a colored one gets a tinted
    /// copy. Any exception, such as an index past zWorldMats or a textured material with no texture
    /// found, gives null.
    /// </summary>
    public Material GetMaterial(int ind, ZMaterial[] zWorldMats, Material[] unMats)
    {
        if (unMats == null)
        {
            unMats = new Material[ind + 1];
        }

        // A short array is grown to ind + 1 slots, keeping its existing entries.
        if (unMats.Length - 1 < ind)
        {
            Material[] newMats = new Material[ind + 1];
            unMats.CopyTo(newMats, 0);
            unMats = newMats;
        }

        try
        {
            if (unMats.Length - 1 >= ind)
            {
                ZMaterial zWorldMat = zWorldMats[ind];
                Material m = unMats[ind];

                if (m == null)
                {
                    if (zWorldMat != null)
                    {
                        if (zWorldMat.textured != null)
                        {
                            switch (zWorldMat.textured.zTex.alpha)
                            {
                                case ZTexture.AlphaMode.None:
                                    m = Instantiate(defaultMaterial);
                                    break;
                                case ZTexture.AlphaMode.Full:
                                    m = Instantiate(defaultMaterialAlpha);
                                    // These names are compared with the Texture2D name, which
                                    // keeps the archive's original casing, so the match is
                                    // case-sensitive.
                                    switch (zWorldMat.textured.zTex.texture.name)
                                    {
                                        case "BEAMBLUE":
                                        case "BEAMRED":
                                        case "BEAMGRN":
                                        case "GAUSMUZ":
                                        case "ppctrail":
                                        case "red_starburst":
                                        case "ric_yellow":
                                            m.shader = Shader.Find("Particles/Additive");
                                            break;
                                        case "spark_part":
                                        case "point_flare":
                                            m.shader = Shader.Find("UnMech3/FullBillboard/Additive");
                                            // 3000 is Unity's Transparent render queue.
                                            m.renderQueue = 3000;
                                            break;
                                    }

                                    break;
                            }

                            // The texture also goes into the occlusion slot.
                            m.SetTexture("_MainTex", zWorldMat.textured.zTex.texture);
                            m.SetTexture("_OcclusionMap", zWorldMat.textured.zTex.texture);
                        }
                        else
                        {
                            if (zWorldMat.colored != null)
                            {
                                // A material that is neither textured nor colored leaves m null,
                                // and null is stored in its slot.
                                m = Instantiate(defaultColored);
                                m.color = zWorldMat.colored.color;
                            }
                        }
                    }
                }

                unMats[ind] = m;
            }

            return unMats[ind];
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds a standalone GameObject tree for one MW model. Parents come from each Object3d's
    /// children list, and the meshes are baked and given the passed materials and skin. It returns
    /// node 0's GameObject, or null for a null or empty model.
    /// </summary>
    public static GameObject LoadIndObject3D(ModelMw model, ZMaterial[] useTheseMaterials = null, int skin = 0)
    {
        if (model != null)
        {
            Dictionary<int, ZNode> nodes = IndexedNodeList(model.nodes);
            // Parent links are rebuilt from the children lists, replacing any parent read from the
            // data. A node listed under several parents ends up with the last one.
            foreach (KeyValuePair<int, ZNode> p in nodes)
            {
                ZNode nodeO = p.Value;

                if (nodeO.object3D != null)
                {
                    if (nodeO.object3D.children != null)
                    {
                        foreach (int childIndex in nodeO.object3D.children)
                        {
                            if (nodes.TryGetValue(childIndex, out ZNode child))
                            {
                                child.parent = p.Key;
                            }
                        }
                    }
                }
            }

            unchecked
            {
                foreach (KeyValuePair<int, ZNode> p in nodes)
                {
                    ZNode thisNode = p.Value;
                    if (nodes.TryGetValue(thisNode.parent, out ZNode parent))
                    {
                        if (parent != null)
                        {
                            if (parent != thisNode)
                            {
                                GeneratedNodeGameObject_Setparent(thisNode, parent, true);
                            }
                        }
                    }
                }
            }

            if (model.meshes != null)
            {
                ZMesh[] meshes = RawMeshesDotNet(model.meshes);
                CleanupRawMeshes(meshes);

                // No reader is passed, so materials are not applied here. ApplyObject3DMeshes
                // applies them below.
                BakeMeshes(meshes);

                foreach (KeyValuePair<int, ZNode> p in nodes)
                {
                    ApplyObject3DMeshes(p.Value, meshes, useTheseMaterials, skin);
                }
            }

            if (nodes == null)
            {
                return null;
            }

            if (nodes.Count < 1)
            {

                return null;
            }

            // Node 0 is the model's root.
            return nodes[0].unityOb;
        }

        return null;
    }

    /// <summary>
    /// PM version of LoadIndObject3D, with the same steps and the same return rules.
    /// </summary>
    public static GameObject LoadIndObject3D(ModelPm model, ZMaterial[] useTheseMaterials = null, int skin = 0)
    {
        if (model != null)
        {
            Dictionary<int, ZNode> nodes = IndexedNodeList(model.nodes);
            foreach (KeyValuePair<int, ZNode> p in nodes)
            {
                ZNode nodeO = p.Value;

                if (nodeO.object3D != null)
                {
                    if (nodeO.object3D.children != null)
                    {
                        foreach (int childIndex in nodeO.object3D.children)
                        {
                            if (nodes.TryGetValue(childIndex, out ZNode child))
                            {
                                child.parent = p.Key;
                            }
                        }
                    }
                }
            }

            unchecked
            {
                foreach (KeyValuePair<int, ZNode> p in nodes)
                {
                    ZNode thisNode = p.Value;
                    if (nodes.TryGetValue(thisNode.parent, out ZNode parent))
                    {
                        if (parent != null)
                        {
                            if (parent != thisNode)
                            {
                                GeneratedNodeGameObject_Setparent(thisNode, parent, true);
                            }
                        }
                    }
                }
            }

            if (model.meshes != null)
            {
                ZMesh[] meshes = RawMeshesDotNet(model.meshes);
                CleanupRawMeshes(meshes);

                BakeMeshes(meshes);

                foreach (KeyValuePair<int, ZNode> p in nodes)
                {
                    ApplyObject3DMeshes(p.Value, meshes, useTheseMaterials, skin);
                }
            }

            if (nodes == null)
            {
                return null;
            }

            if (nodes.Count < 1)
            {

                return null;
            }

            return nodes[0].unityOb;
        }

        return null;
    }

    /// <summary>
    /// Keys are list positions 0 to n-1, matching the parent and mesh indices used in the data.
    /// Each node's GameObject is created during conversion, before any parenting.
    /// </summary>
    static Dictionary<int, ZNode> IndexedNodeList(List<NodeMw> nodeData)
    {
        Dictionary<int, ZNode> nodes = new Dictionary<int, ZNode>();

        int indx = 0;

        foreach (NodeMw nodeDat in nodeData)
        {
            nodes.Add(indx, GenerateSpecificNode(nodeData, indx));
            indx++;
        }

        return nodes;
    }

    /// <summary>
    /// realIndex is set before the GameObject is made, and the parenting code compares it against
    /// parent values.
    /// </summary>
    static ZNode GenerateSpecificNode(List<NodeMw> nodeData, int index)
    {
        ZNode returnVal = GenerateNodeDotNet(nodeData[index]);
        returnVal.realIndex = index;
        GenerateNodeGameObject(returnVal);

        return returnVal;
    }

    static Dictionary<int, ZNode> IndexedNodeList(List<NodePm> nodeData)
    {
        Dictionary<int, ZNode> nodes = new Dictionary<int, ZNode>();

        int indx = 0;

        foreach (NodePm nodeDat in nodeData)
        {
            nodes.Add(indx, GenerateSpecificNode(nodeData, indx));
            indx++;
        }

        return nodes;
    }

    static ZNode GenerateSpecificNode(List<NodePm> nodeData, int index)
    {
        ZNode returnVal = GenerateNodeDotNet(nodeData[index]);
        returnVal.realIndex = index;
        GenerateNodeGameObject(returnVal);

        return returnVal;
    }

    static Dictionary<int, ZNode> IndexedNodeList(List<NodeRc> nodeData)
    {
        Dictionary<int, ZNode> nodes = new Dictionary<int, ZNode>();

        int indx = 0;

        foreach (NodeRc nodeDat in nodeData)
        {
            nodes.Add(indx, GenerateSpecificNode(nodeData, indx));
            indx++;
        }

        return nodes;
    }

    static ZNode GenerateSpecificNode(List<NodeRc> nodeData, int index)
    {
        ZNode returnVal = GenerateNodeDotNet(nodeData[index]);
        returnVal.realIndex = index;
        GenerateNodeGameObject(returnVal);

        return returnVal;
    }

    /// <summary>
    /// Lists t and its descendants one per line, each level indented one more space. A root "a"
    /// with child "b" gives "a\n b\n".
    /// </summary>
    string HierarchyTextCreate(Transform t, string indentation = "")
    {
        string returnVal = "";
        if (t != null)
        {
            returnVal = indentation + t.gameObject.name + "\n";

            foreach (Transform child in t)
            {
                returnVal = returnVal + HierarchyTextCreate(child, " " + indentation);
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Maps value linearly from [from1, to1] onto [from2, to2] without clamping. Remap(5, 0, 10,
    /// 100, 200) is 150, and 15 gives 250. Equal from1 and to1 divide by zero.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// True while the key is held, not only on the frame it was pressed.
    /// </summary>
    public bool GetKey(UnityEngine.InputSystem.Key key)
    {
        return Keyboard.current[key].isPressed;
    }

    public bool GetKey(string key) {
        return false;
    }

    /// <summary>
    /// Filled by Start from the settings file. Many properties in this class read it without
    /// checking.
    /// </summary>
    public QuickSettings quickSettings { get; set; }

    /// <summary>
    /// The effective sound volume is the product of the two settings, so 0.5 and 0.8 give 0.4.
    /// </summary>
    public float soundVolume
    {
        get { return quickSettings.soundVolume * quickSettings.masterVolume; }
    }

    /// <summary>
    /// Keeps only the first four entries. The assignment goes through the setter, so a trim also
    /// saves both settings files.
    /// </summary>
    internal static void VariantSelectionClamp() {
        if (variantSelection.Count > 4)
        {
            List<Variant> comp = new List<Variant>();
            comp.Add(variantSelection[0]);
            comp.Add(variantSelection[1]);
            comp.Add(variantSelection[2]);
            comp.Add(variantSelection[3]);
            variantSelection = comp;
        }
    }
}
