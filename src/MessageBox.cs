/*
 * Reports a message after a delay given in whole seconds. Run as a coroutine, it records the
 * message in shown and logs it as an error. shown keeps every message for the whole session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MessageBox
{
    private static List<string> _shown;

    // Every message shown so far.
    public static List<string> shown
    {
        get
        {
            if (_shown == null)
            {
                _shown = new List<string>();
            }

            return _shown;
        }
    }

    public static IEnumerator MessageBoxDelayed(int delay, string msg)
    {
        yield return new WaitForSeconds(delay);
        shown.Add(msg);
        Debug.LogError(msg);
    }
}
