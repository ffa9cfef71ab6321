using UnityEngine;

namespace UnityPlayer
{
    /// <summary>The guild jobs' command: an input loses the focus, as when the player taps elsewhere.</summary>
    static class GuildCommands
    {
        [Command("deselect")]
        static string Deselect(string[] words)
        {
            GameObject target = words.Length == 1 ? Commands.Find(words[0]) : null;
            UIInput input = target == null ? null : target.GetComponent<UIInput>();
            if (input == null)
                return "deselect: no single input at " + string.Join(" ", words);
            input.isSelected = false;
            UnityHost.Frame();
            return new Commands().Screen();
        }
    }
}
