// Stand-in for Mech3DotNet.Types.Gamez.Materials (materials of mechlib and gamez archives).

namespace Mech3DotNet.Types.Gamez.Materials
{
    // One of the two kinds is set.
    public class Material
    {
        public TexturedMaterial textured;
        public ColoredMaterial colored;

        public bool IsTextured() { return textured != null; }
        public TexturedMaterial AsTextured() { return textured; }
        public bool IsColored() { return colored != null; }
        public ColoredMaterial AsColored() { return colored; }
    }

    public class TexturedMaterial
    {
        public string texture;
        public float specular;
        public CycleData cycle;
        public uint flag;
        public uint pointer;
    }

    // Texture animation (the game keeps it but reads nothing of it).
    public class CycleData
    {
    }

    public class ColoredMaterial
    {
        public Color color;
        public byte alpha;
        public float specular;
    }
}
