using Mineria.GUI;

/// <summary>
/// The main menu's report entry: the overview of the player's armies.
/// </summary>
public static class ReportDialog
{
    public static ArmyReportDialog ShowReportDialog(IHostingDialog host)
    {
        return ArmyReportDialog.ShowArmyReport(Player.Current);
    }
}
