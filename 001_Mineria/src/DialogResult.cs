using Mineria.GUI;

/// <summary>
/// Hosted page of the player's account: e-mail verification and registration.
/// </summary>
public sealed class DialogResult : UIDialog, IHostedDialog
{
    private VerificationCodePanel _panel;

    public UIDialog Dialog { get { return this; } }

    public IHostedDialogBackAction BackAction { get { return null; } }

    public bool OnBack(IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog next)
    {
        Dispose();
    }

    protected void _InitializeDialog(Player player)
    {
        _host.Title = player.Name;
        _panel = new VerificationCodePanel(DialogObject, this);
    }

    protected override void _DestroyDialog()
    {
        ReferenceUtil.DestroyAndClear(ref _panel);
        base._DestroyDialog();
    }

    public static DialogResult Show(IHostingDialog host, Player player)
    {
        return CreateDialog<DialogResult>(host, "Prefabs/UI_Account", player);
    }

    /// <summary>
    /// Opens the current player's page on the host a closed dialog leaves behind.
    /// </summary>
    public static DialogResult FromHost(IHostingDialog host)
    {
        return Show(host, Player.Current);
    }
}
