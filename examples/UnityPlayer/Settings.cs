using System.Globalization;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The player commands of the option and help jobs: the settings the game keeps (which the
    /// screen has no label for), and the help desk's calls into the game.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// "options": the music and sound switches, the language, the battery option and the frame
        /// rate the game asks for, then the screen.
        /// </summary>
        [Command("options")]
        static string Options(string[] words)
        {
            return string.Format(CultureInfo.InvariantCulture, "options: music {0}, sound {1}, language {2}, battery {3}, frame rate {4}\n",
                Mineria.Audio.AudioManager.EnableMusic ? "on" : "off", Mineria.Audio.AudioManager.EnableSound ? "on" : "off",
                Mineria.GUI.LocalizationLanguage.CurrentLanguage, GameSettings.BatteryOption, Application.targetFrameRate) + new Commands().Screen();
        }

        /// <summary>
        /// "helpdesk call [argument]": the help desk's native side calls the game's listener (the
        /// main scene's HelpshiftListener), as when a reply or a conversation comes in.
        /// </summary>
        [Command("helpdesk")]
        static string HelpDesk(string[] words)
        {
            SH.Controller.HelpshiftListener listener = Object.FindObjectOfType<SH.Controller.HelpshiftListener>();
            if (words.Length < 1 || listener == null)
                return "helpdesk: give the call, with the main scene loaded";
            listener.SendMessage(words[0], words.Length > 1 ? words[1] : "", SendMessageOptions.RequireReceiver);
            UnityHost.Frame();
            return new Commands().Screen();
        }
    }
}
