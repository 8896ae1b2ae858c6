// Stand-in for Mech3DotNet.Zbd, the archive readers. The real ones parse binary .zbd archives; these
// read a JSON document at the same path, shaped like the classes here, and throw when it is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mechlib;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Image;
using Mech3DotNet.Types.Motion;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;

namespace Mech3DotNet.Zbd
{
    internal static class ZbdJson
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        internal static T Read<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), options);
        }

        // A gamez archive names the game it is from ("game": "Mw", "Pm" or "Rc"); another game's reader throws.
        internal static T ReadGamez<T>(string path, GameType game)
        {
            System.Text.Json.Nodes.JsonNode data = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path));
            if (data?["game"]?.GetValue<string>() != game.ToString())
            {
                throw new InvalidDataException(path + " is not a " + game + " gamez archive");
            }

            return data.Deserialize<T>(options);
        }
    }

    public class MechlibArchiveMw
    {
        // Keys such as "mech_madcat.flt".
        public Dictionary<string, ModelMw> items;
        public List<Material> materials;

        public static MechlibArchiveMw Read(string path) { return ZbdJson.Read<MechlibArchiveMw>(path); }
    }

    public class MechlibArchivePm
    {
        public Dictionary<string, ModelPm> items;
        public List<Material> materials;

        public static MechlibArchivePm Read(string path) { return ZbdJson.Read<MechlibArchivePm>(path); }
    }

    public class GameZDataMw
    {
        public List<Material> materials;
        public List<MeshMw> meshes;
        public List<NodeMw> nodes;

        public static GameZDataMw Read(string path) { return ZbdJson.ReadGamez<GameZDataMw>(path, GameType.Mw); }
    }

    public class GameZDataPm
    {
        public List<Material> materials;
        public List<MeshNg> meshes;
        public List<NodePm> nodes;

        public static GameZDataPm Read(string path) { return ZbdJson.ReadGamez<GameZDataPm>(path, GameType.Pm); }
    }

    public class GameZDataRc
    {
        public List<Material> materials;
        public List<MeshRc> meshes;
        public List<NodeRc> nodes;

        public static GameZDataRc Read(string path) { return ZbdJson.ReadGamez<GameZDataRc>(path, GameType.Rc); }
    }

    public static class Textures
    {
        public static Dictionary<string, FusedTexture> ReadAsDict(string path)
        {
            return ZbdJson.Read<Dictionary<string, FusedTexture>>(path);
        }
    }

    // Script file name (e.g. "c1.gs") to its lines.
    public static class Interp
    {
        public static Dictionary<string, List<string>> ReadAsDict(string path)
        {
            return ZbdJson.Read<Dictionary<string, List<string>>>(path);
        }
    }

    internal class MotionJson
    {
        public List<MotionPartJson> parts;
    }

    internal class MotionPartJson
    {
        public string name;
        public List<MotionFrameJson> frames;
    }

    // rotation is [w, x, y, z], translation [x, y, z].
    internal class MotionFrameJson
    {
        public float[] rotation;
        public float[] translation;
    }

    public static class Motions<TQuat, TVec>
    {
        public static Dictionary<string, Motion<TQuat, TVec>> ReadAsDict(string path, GameType game)
        {
            var read = ZbdJson.Read<Dictionary<string, MotionJson>>(path);
            var motions = new Dictionary<string, Motion<TQuat, TVec>>(read.Count);
            foreach (var (name, m) in read)
            {
                var motion = new Motion<TQuat, TVec> { parts = new List<MotionPart<TQuat, TVec>>(m.parts.Count) };
                foreach (MotionPartJson p in m.parts)
                {
                    var part = new MotionPart<TQuat, TVec> { name = p.name, frames = new List<MotionFrame<TQuat, TVec>>(p.frames.Count) };
                    foreach (MotionFrameJson f in p.frames)
                    {
                        part.frames.Add(new MotionFrame<TQuat, TVec> { rotation = Build<TQuat>(f.rotation), translation = Build<TVec>(f.translation) });
                    }
                    motion.parts.Add(part);
                }
                motions.Add(name, motion);
            }
            return motions;
        }

        // Fills the fields x, y, z (and w) in that order.
        static T Build<T>(float[] values)
        {
            string[] slots = { "x", "y", "z", "w" };
            object boxed = Activator.CreateInstance(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                typeof(T).GetField(slots[i]).SetValue(boxed, values[i]);
            }
            return (T) boxed;
        }
    }
}
