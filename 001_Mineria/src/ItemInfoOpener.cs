using GameHost.GUI.Dialog;
using UnityEngine;

/// <summary>
/// A guild row of the guild dialog opens that guild's public profile.
/// </summary>
public static class ItemInfoOpener
{
    public static void Show(Rect frame, Guild guild, GuildDialog dialog)
    {
        if (guild != null)
            dialog.ShowGuildPublicProfile(guild);
    }
}
