using GameHost.GUI.Dialog;
using UnityEngine;

/// <summary>
/// A member row of the guild dialog opens the member's action popup beside the row.
/// </summary>
public static class PlayerInfoOpener
{
    public static MemberPopup Show(Rect frame, Player member, GuildDialog dialog)
    {
        return member == null ? null : MemberPopup.Show(frame, member, dialog);
    }
}
