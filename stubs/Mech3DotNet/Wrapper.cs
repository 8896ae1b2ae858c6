// Stand-in for Mech3AxInterop.Wrapper: reads reader.zbd archives. The stand-in reads a JSON object
// whose keys are block names ("sounds", "world", "dfn_madcat", ...) and whose values are the blocks.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Mech3DotNet;

namespace Mech3AxInterop
{
    public static class Wrapper
    {
        public class RawDataBlock
        {
            public string onlyFileName;
            public string dataAsText;
        }

        public static RawDataBlock[] ReaderMain(string path, GameType game)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return doc.RootElement.EnumerateObject()
                    .Select(p => new RawDataBlock { onlyFileName = p.Name, dataAsText = p.Value.GetRawText() })
                    .ToArray();
            }
        }

        public static RawDataBlock GetBlockEntry(RawDataBlock[] blocks, string name)
        {
            return Array.Find(blocks, b => string.Equals(b.onlyFileName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
