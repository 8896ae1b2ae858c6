/*
 * Drives the top-level flow as a small state machine in Update. From the menu it resumes a world
 * that is already loaded, starts loading the configured or linked world once per process, or quits
 * on Escape. WorldReady passes straight to InGame, and Escape in game deletes the world and
 * returns to the menu. Awake registers the static instance and builds the child UI objects. OnGUI
 * draws load progress, the helmet text, the target-claimed notice and timed dock entries as plain
 * labels. ConsoleExecute runs typed commands, and batch files feed their lines back through it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    public enum Stage
    {
        Menu,
        LoadWorld,
        WorldReady,
        InGame
    }

    /// <summary>
    /// Set in Awake, so the last MainUI to wake is the one used.
    /// </summary>
    public static MainUI mainUI;

    public GameObject[] prefabs;
    public Stage stage { get; set; }
    public Reticle reticle;
    public MechLab mechLab;
    // Boot text of the neurohelmet shown while a world loads; child 1 holds the text.
    public GameObject NIOS;
    public GameObject loadingLogos;

    private Text niosText;
    private float loadingProgress;

    public static float uiHeight
    {
        get { return Screen.height; }
    }

    void Awake()
    {
        mainUI = this;
        loadingLogos = NewChild("Loading logos", transform);
        NIOS = NewChild("NIOS", transform);
        NewChild("Logo", NIOS.transform);
        GameObject text = NewChild("Text", NIOS.transform);
        niosText = text.AddComponent<Text>();
        text.AddComponent<LayoutElement>();
        // Hidden until a world loads; OnGUI shows its text only while it is active.
        NIOS.SetActive(false);
        reticle = NewChild("Reticle", transform).AddComponent<Reticle>();
    }

    /// <summary>
    /// The RectTransform is added before parenting so the child is laid out as a UI element;
    /// passing false keeps its local values rather than its world position.
    /// </summary>
    private static GameObject NewChild(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go;
    }

    // The settings' world (or the link's area) is launched once per start.
    private static bool worldLaunched;

    void Update()
    {
        Main reader = Main.reader;
        bool escape = Keyboard.current[Key.Escape].wasPressedThisFrame;
        // Nothing new starts while Main.loadingWorld is set, so a load in progress is never
        // started twice.
        if (stage == Stage.Menu && !Main.loadingWorld)
        {
            if (reader != null && reader.world != null)
            {
                // Rebuilt by Main.ChangeRes while a world is up.
                stage = Stage.InGame;
            }
            else if (reader != null && !worldLaunched && (!string.IsNullOrEmpty(reader.cWorld) || NetWrapper.uriData != null))
            {
                // Set before any early return, so a link with no known area and an empty settings
                // world are not retried every frame.
                worldLaunched = true;
                NetWrapper.WeldatraURI link = NetWrapper.uriData;
                if (link != null && !reader.network.running)
                {
                    // Joins the link's server as the -server command does; a port that does not parse stays 0.
                    int port = 0;
                    int.TryParse(link.port, out port);
                    reader.network.QuickJoin(NetWrapper.GetIP(link.server), port);
                    int area = 0;
                    // An unparsable or unknown area gives 0 or an unknown id, so AreaIDtoCodename
                    // returns an empty string and the settings' world is kept; an areaID of "5"
                    // gives "c4b".
                    int.TryParse(link.areaID, out area);
                    if (AreaIDtoCodename(area) != "")
                    {
                        reader.cWorld = AreaIDtoCodename(area);
                    }
                }

                // The settings' map is needed only when the link has no known area.
                if (string.IsNullOrEmpty(reader.cWorld))
                {
                    // The stage stays Menu; a join started above keeps running without a world
                    // being loaded.
                    return;
                }

                // The world's first mission file in name order: zbd/c1/readerm3.zbd gives "readerm3".
                string worldFolder = Path.Combine(reader.mech3ZbdLocation, reader.cWorld);
                // Ordinal order puts "reader10" before "reader2". A missing folder, or one with
                // only reader.zbd, leaves cMap null.
                reader.cMap = !Directory.Exists(worldFolder) ? null : Directory.GetFiles(worldFolder, "reader*.zbd")
                    .Select(Path.GetFileNameWithoutExtension).Where(name => name != "reader")
                    .OrderBy(name => name, System.StringComparer.Ordinal).FirstOrDefault();
                // The stage changes before the coroutine starts, so later frames do not take this
                // branch again.
                stage = Stage.LoadWorld;
                reader.StartCoroutine(reader.LoadWorld());
            }
            else if (escape)
            {
                Application.Quit();
            }
        }
        else if (stage == Stage.WorldReady)
        {
            // WorldReady lasts a single frame.
            stage = Stage.InGame;
        }
        else if (stage == Stage.InGame && escape)
        {
            // worldLaunched stays true, so back on the menu the world is not relaunched, and the
            // next Escape quits.
            reader.DeleteWorld();
            stage = Stage.Menu;
        }
    }

    void OnGUI()
    {
        if (stage == Stage.LoadWorld)
        {
            // A progress of 0.456 shows "Loading 46%".
            GUILayout.Label("Loading " + Mathf.RoundToInt(loadingProgress * 100f) + "%");
        }

        if (NIOS.activeSelf && !string.IsNullOrEmpty(niosText.text))
        {
            GUILayout.Label(niosText.text);
        }

        if (Main.reader != null && Main.reader.playerMech != null && Main.reader.playerMech.targetClaimed)
        {
            GUILayout.Label("Target claimed");
        }

        foreach (KeyValuePair<float, string> entry in HDock.entries)
        {
            // Each entry shows for showTime seconds from its key time; entries stamped in the
            // future stay hidden until that time.
            if (entry.Key <= Time.time && Time.time - entry.Key < HDock.showTime)
            {
                GUILayout.Label(entry.Value);
            }
        }
    }

    public void ProgressLoadingBar(float progress)
    {
        // Values outside 0 to 1 are clamped, so 1.2 shows as 100%.
        loadingProgress = Mathf.Clamp01(progress);
    }

    public static void ConsoleExecute(string command)
    {
        // Splits at the first space only: "readbatch my file.txt" gives the command "readbatch"
        // and the argument "my file.txt". An empty line gives an empty command, which falls to
        // default.
        string[] parts = command.Trim().Split(new[] { ' ' }, 2);
        string argument = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "adminlogin":
                NetWrapper wrapper = Main.reader != null ? Main.reader.netBenchWrapper : null;
                if (wrapper != null)
                {
                    wrapper.SendAdminLogin(argument);
                }
                else
                {
                    Debug.Log("adminlogin: not connected to a server");
                }

                break;
            case "readbatch":
                if (File.Exists(argument))
                {
                    foreach (string line in File.ReadAllLines(argument))
                    {
                        // Blank lines are skipped. Every other line runs as a full command,
                        // including further readbatch lines.
                        if (line.Trim() != "")
                        {
                            ConsoleExecute(line);
                        }
                    }
                }
                else
                {
                    Debug.Log("readbatch: file not found: " + argument);
                }

                break;
            default:
                Debug.Log("Unknown command: " + command);
                break;
        }
    }

    // The inverse of Main.NametoWorldID.
    public static string AreaIDtoCodename(int id)
    {
        // Ids outside 1 to 6 give an empty string, which Update treats as "no area".
        switch (id)
        {
            case 1:
                return "c1";
            case 2:
                return "c2";
            case 3:
                return "c3";
            case 4:
                return "c4";
            case 5:
                return "c4b";
            case 6:
                return "t1";
            default:
                return "";
        }
    }
}
