// Stands in for the MasterAudio audio plug-in: the game only names its types, and nothing is played.
public class MasterAudio
{
    // Where a song's audio comes from: a clip given directly or a resource file loaded by name.
    public enum AudioLocation
    {
        Clip,
        ResourceFile
    }

    // This host has no audio output: the calls are accepted and nothing is heard.
    public static bool PlaylistsMuted { get; set; }

    public static void PlaySound(string soundGroupName)
    {
    }

    public static void TriggerPlaylistClip(string clipName)
    {
    }
}

// Stands in for MasterAudio's sound group variation (the source a sound plays on); plays nothing.
public class SoundGroupVariation
{
}
