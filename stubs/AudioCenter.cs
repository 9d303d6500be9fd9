/*
 * Stand-in for the audio plug-in (no sound is played): loadSound gives an id for a sound's name,
 * and playSound prints what plays where.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AudioCenter
{
    static readonly List<string> sounds = new List<string>();

    public static int loadSound(string name)
    {
        if (!sounds.Contains(name)) sounds.Add(name);
        return sounds.IndexOf(name);
    }

    public static void playSound(int id, Vector3 position)
    {
        Debug.Log("Sound " + (id >= 0 && id < sounds.Count ? sounds[id] : "#" + id) + " at " + position);
    }

    internal static void Clear() { sounds.Clear(); }
}
