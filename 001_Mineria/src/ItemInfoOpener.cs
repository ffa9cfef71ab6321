using GameHost.GUI.Dialog;
using UnityEngine;

/// <summary>
/// A guild row of the guild dialog opens the guild's popup beside the row (GuildMemberDialog): ask
/// to join, or see the guild's public profile.
/// </summary>
public static class ItemInfoOpener
{
    public static GuildMemberDialog Show(Rect frame, Guild guild, GuildDialog dialog)
    {
        return guild == null ? null : GuildMemberDialog.Show(frame, guild, dialog);
    }
}
