using UnityEngine;

namespace Mineria.Audio
{
    /// <summary>
    /// Sound effects and music through MasterAudio. The two switches are kept in PlayerPrefs, so
    /// they last between sessions; both start on.
    /// </summary>
    public static class AudioManager
    {
        private const string MusicKey = "Music";
        private const string SoundKey = "Sound";

        public static bool EnableMusic
        {
            get { return PlayerPrefs.GetInt(MusicKey, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(MusicKey, value ? 1 : 0);
                MasterAudio.PlaylistsMuted = !value;
            }
        }

        public static bool EnableSound
        {
            get { return PlayerPrefs.GetInt(SoundKey, 1) != 0; }
            set { PlayerPrefs.SetInt(SoundKey, value ? 1 : 0); }
        }

        /// <summary>
        /// Nothing plays while sound is off.
        /// </summary>
        public static void PlaySound(string name)
        {
            if (EnableSound)
            {
                MasterAudio.PlaySound(name);
            }
        }

        /// <summary>
        /// The song is queued even while music is off, so switching music on plays it.
        /// </summary>
        public static void PlayMusic(string name)
        {
            MasterAudio.PlaylistsMuted = !EnableMusic;
            MasterAudio.TriggerPlaylistClip(name);
        }
    }
}
