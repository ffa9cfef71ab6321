using System;
using System.Globalization;
using Mineria.GUI;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The troops' part of the player: the field Unity's editor sets on the troop tile (its press
    /// and hold), and the commands that hold a button down and that move a slider.
    /// </summary>
    public static class Troops
    {
        public static void Register()
        {
            UnityHost.RegisterPrefab("1990705899", tile =>
            {
                PressAndHold hold = tile.GetComponent<PressAndHold>();
                hold.Target = tile;
                hold.Threshold = 0.5f;
                hold.Interval = 1f;
            });
        }

        /// <summary>
        /// hold PATH SECONDS: presses the object, keeps it pressed for that long (the frames run at
        /// the clock's pace), then lets it go with the click NGUI delivers on release.
        /// </summary>
        [Command("hold")]
        static string Hold(string[] words)
        {
            float seconds;
            if (words.Length < 2 || !float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                return "hold: give a path and the seconds";
            string path = string.Join(" ", words, 0, words.Length - 1);
            GameObject target = Commands.Find(path);
            if (target == null)
                return "hold: no single object at " + path;
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            Commands.Wait(seconds);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            UnityHost.Frame();
            return new Commands().Screen();
        }

        /// <summary>slide PATH VALUE: moves the UISlider at that path to the value (0 to 1).</summary>
        [Command("slide")]
        static string Slide(string[] words)
        {
            float value;
            if (words.Length < 2 || !float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return "slide: give a path and the value";
            string path = string.Join(" ", words, 0, words.Length - 1);
            GameObject target = Commands.Find(path);
            UISlider slider = target == null ? null : target.GetComponent<UISlider>();
            if (slider == null)
                return "slide: no single slider at " + path;
            slider.value = value;
            UnityHost.Frame();
            return new Commands().Screen();
        }
    }
}
