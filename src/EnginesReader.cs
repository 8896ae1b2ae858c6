using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Engine table: weight of the engine and of its gyro by engine rating.
/// </summary>
public class EnginesReader
{
    private Dictionary<int, float> _engineWeights;
    private Dictionary<int, float> _gyroWeights;

    // A JSON array of {"rating", "engine", "gyro"} rows.
    public void Load(TextAsset asset)
    {
        _engineWeights = new Dictionary<int, float>();
        _gyroWeights = new Dictionary<int, float>();
        foreach (JSONNode row in JSON.Parse(asset.text).Children)
        {
            _engineWeights[row["rating"].AsInt] = row["engine"].AsFloat;
            _gyroWeights[row["rating"].AsInt] = row["gyro"].AsFloat;
        }
    }

    public float EngineWeight(int rating)
    {
        float w = 0f;
        _engineWeights.TryGetValue(rating, out w);
        return w;
    }

    public float GyroWeight(int rating)
    {
        float w = 0f;
        _gyroWeights.TryGetValue(rating, out w);
        return w;
    }
}
