using System;
using Mineria.GUI;

public sealed partial class TroopSelectionDialog2
{
    /// <summary>
    /// A confirmed or closed slider is let go, so the next tap on a slot opens a fresh one.
    /// </summary>
    private void OnAttackCountEvent(object sender, EventArgs e)
    {
        OnAttackCountEvent(sender as UIDialog);
    }

    private void OnAttackCountEvent(UIDialog dialog)
    {
        if (_countDialog == dialog)
        {
            _countDialog = null;
        }
    }

    private void OnDefendCountEvent(object sender, EventArgs e)
    {
        OnAttackCountEvent(sender as UIDialog);
    }

    private void OnDefendCountEvent(UIDialog dialog)
    {
        OnAttackCountEvent(dialog);
    }
}
