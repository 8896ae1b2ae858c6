using System.Collections.Generic;
using UnityEngine;

public class ZTexture
{
    public enum AlphaMode
    {
        None,
        Full
    }

    // Lower case.
    public string name;

    public AlphaMode alpha;

    public Texture2D texture;

    // Skin number (1-7) to the texture of that skin.
    public Dictionary<int, ZTexture> variantTextures;
}
