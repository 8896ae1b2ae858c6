using Mech3DotNet.Types.Gamez.Materials;

public class ZTextured
{
    // null when the texture was not found.
    public ZTexture zTex;

    public CycleData cycle;

    public uint flag;

    public uint pointer;

    // The bits of the specular value.
    public uint terrainType;
}
