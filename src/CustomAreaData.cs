using System;
using UnityEngine;

// Settings of a networked custom area, built on one of the stock worlds.
[Serializable]
public class CustomAreaData
{
    public int ID;
    public int basedOnWorldID;
    public float temperature;
    public Vector3[] spawnPoints;

    // 0 = the world's own sky; 1-6 = the sky of c1, c2, c3, c4, c4b, t1.
    public int customSky;

    public float fogStart;
    public float fogEnd;
    public float fogHeightStart;
    public float fogHeightEnd;

    public bool customFog;
    public bool customAmbient;
    public bool customSun;
    public bool customSunAng;

    // Colours as r, g, b in x, y, z; cSunAng is Euler degrees.
    public Vector3 cFog;
    public Vector3 cAmb;
    public Vector3 cSun;
    public Vector3 cSunAng;
}
