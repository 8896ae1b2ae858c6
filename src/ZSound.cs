/*
 * A named sound; clip stays null when the sound table lacked the name.
 */
using UnityEngine;

public class ZSound
{
    public string name;
    public AudioClip clip;
    public bool looped;
}
