/*
 * Builds Unity materials from a material record on demand and caches them: the base material in
 * finalMaterial and the per-skin ones in skinMaterials. SpecificMaterial chooses the texture for a
 * skin, and NewMaterial clones one of Main's default materials for it. A record with no texture
 * clones the coloured default instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZMaterial
{
    public int realIndex;

    public ZTextured textured;

    public ZColored colored;

    public float specular;

    // The Unity material of the base skin.
    public Material finalMaterial;

    public Dictionary<int, Material> skinMaterials;

    // The Unity material for a skin: 0 is the base, 1-7 use the texture's variant for that skin
    // when there is one. Each is made once.
    public Material SpecificMaterial(int skin)
    {
        ZTexture tex = textured != null ? textured.zTex : null;

        // A skin with no variant texture falls back to the base material: skin 3 on a texture with
        // variants only for 1 and 2 returns finalMaterial.
        if (skin > 0 && tex != null && tex.variantTextures != null
            && tex.variantTextures.TryGetValue(skin, out ZTexture variant))
        {
            if (skinMaterials == null)
            {
                skinMaterials = new Dictionary<int, Material>();
            }

            // A cached material that Unity has destroyed compares equal to null, so it is rebuilt.
            if (!skinMaterials.TryGetValue(skin, out Material m) || m == null)
            {
                m = NewMaterial(variant);
                skinMaterials[skin] = m;
            }

            return m;
        }

        if (finalMaterial == null)
        {
            finalMaterial = NewMaterial(tex);
        }

        return finalMaterial;
    }

    private Material NewMaterial(ZTexture tex)
    {
        if (textured == null)
        {
            Material c = Object.Instantiate(Main.defaultColored);
            if (colored != null)
            {
                c.color = colored.color;
            }

            return c;
        }

        // Full alpha selects the alpha default; the texture fills both the main and the occlusion
        // slots.
        Material m = Object.Instantiate(tex != null && tex.alpha == ZTexture.AlphaMode.Full
            ? Main.defaultMaterialAlpha
            : Main.defaultMaterial);
        if (tex != null)
        {
            m.SetTexture("_MainTex", tex.texture);
            m.SetTexture("_OcclusionMap", tex.texture);
        }

        return m;
    }
}
