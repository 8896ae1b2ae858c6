using System.Collections.Generic;
using UnityEngine;

// The HUD message log. MainUI shows each entry for showTime seconds.
public static class HDock
{
    public const float showTime = 5f;

    private static List<KeyValuePair<float, string>> _entries;

    // Time the entry shows up, and its text.
    public static List<KeyValuePair<float, string>> entries
    {
        get
        {
            if (_entries == null)
            {
                _entries = new List<KeyValuePair<float, string>>();
            }

            return _entries;
        }
    }

    // delay: seconds before the entry shows up.
    public static void AddEntry(string msg, float delay = 0f)
    {
        entries.Add(new KeyValuePair<float, string>(Time.time + delay, msg));
    }
}
