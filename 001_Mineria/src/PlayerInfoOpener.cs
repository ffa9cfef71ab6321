using GameHost.GUI.Dialog;
using UnityEngine;

/// <summary>
/// A lord row of the guild dialog's lord search opens the lord's menu beside the row
/// (PlayerActionDialog): invite to the guild, profile, mail, mark.
/// </summary>
public static class PlayerInfoOpener
{
    public static PlayerActionDialog Show(Rect frame, Player lord, GuildDialog dialog)
    {
        return lord == null ? null : PlayerActionDialog.Show(frame, lord, dialog);
    }
}
