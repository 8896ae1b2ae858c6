// Stand-in for the Unity engine: Application, Resources, TextAsset, Debug and JsonUtility.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this from the player's company and product names; here the names
                // are fixed and the folder is made on each read.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The program's folder.
        public static string dataPath
        {
            // A Unity player gives its _Data folder.
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // Ends EngineLoop.Run after the current frame.
        public static void Quit()
        {
            EngineLoop.quit = true;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        // Resources/<path>.<ext> in the program's folder: a .mat file gives a Material, any other a TextAsset.
        public static Object Load(string path)
        {
            // Unity loads any asset type built into the player; this reads loose text files, so
            // anything but .mat becomes a TextAsset.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir))
            {
                return null;
            }

            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(file) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) != Path.GetFileName(file))
                {
                    continue;
                }

                string text = File.ReadAllText(f);
                // A .mat file names its shader on a "shader:" line.
                Object asset = Path.GetExtension(f) == ".mat"
                    ? new Material(Shader.Find(text.Substring(text.IndexOf("shader:") + 7).Trim()))
                    : new TextAsset(text);
                asset.name = Path.GetFileName(file);
                return asset;
            }

            return null;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }

        // Pauses the editor; there is none, so it is only noted.
        public static void Break()
        {
            Console.WriteLine("Debug.Break");
        }
    }

    public static class JsonUtility
    {
        static JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        static JsonSerializerOptions pretty = new JsonSerializerOptions(options) { WriteIndented = true, IndentSize = 4 };

        // As Unity's serializer: public fields, no properties, nothing [NonSerialized].
        static void FieldsOnly(JsonTypeInfo info)
        {
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                // Unlike Unity, private fields marked [SerializeField] are dropped, as only public
                // fields are included.
                if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute)))
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
        }
    }
}
