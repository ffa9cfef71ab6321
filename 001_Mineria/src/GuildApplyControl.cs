using System;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Shown to a player without a guild: one button looks for a guild to join, the other creates
/// one.
/// </summary>
public sealed class GuildApplyControl : UIControl
{
    public GuildApplyControl(GameObject parent, Action findGuild, Action createGuild) : base("GuildApplyControl", parent)
    {
        UIButton[] buttons = UIObject.GetComponentsInChildren<UIButton>();
        if (buttons.Length > 0)
            buttons[0].gameObject.GetEventListener().onClick = delegate { findGuild(); };
        if (buttons.Length > 1)
            buttons[1].gameObject.GetEventListener().onClick = delegate { createGuild(); };
    }
}
