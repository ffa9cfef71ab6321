/*
 * Serializable settings for one song: its name, resource file, volume and pitch (both starting at
 * 1), audio location, clip, looping and start time.
 */
using UnityEngine;
using System;

[Serializable]
public class MusicSetting
{
    public string songName = string.Empty;
    public string resourceFileName = string.Empty;
    public float volume = 1f;
    public float pitch = 1f;
    public bool isExpanded = true;

    public MasterAudio.AudioLocation audLocation;
    public AudioClip clip;
    public bool isLoop;
    public float customStartTime;
    public int lastKnownTimePoint;
    public int songIndex;
}
