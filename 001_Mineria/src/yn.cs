using Mineria.Network;
using SH.Model;

/// <summary>
/// Code 700: an army whose march changed (MarchResult A: the army as it now is), pushed to the
/// player whose army it is and to the player it marches on. The map puts it where its state says;
/// an own army is kept in the report, another's marching on the player joins the invading armies.
/// </summary>
public sealed class yn : RequestBase<BaseRequest, MarchResult>
{
    public yn() : base(700, "push700")
    {
        SetShowErrors(false);
        SetMainThreadHandler(OnArmyChanged);
    }

    private static void OnArmyChanged(MarchResult response, Message message)
    {
        Army army = response.fdl;
        if (!BaseResponse.SUCCESS(response) || army == null || Player.Current == null)
            return;
        MapViewCache.Instance.RefreshArmyContinent(army);
        if (army.IsOwnedBy(Player.Current))
        {
            Player.Current.Report.hwj(army);
            return;
        }
        for (int i = Player.Current.Report.InvadingArmies.Count - 1; i >= 0; i--)
        {
            if (Player.Current.Report.InvadingArmies[i].ArmyID == army.ArmyID)
                Player.Current.Report.InvadingArmies.RemoveAt(i);
        }
        if (army.IsTargeting(Player.Current) && army.IsMarching)
            Player.Current.Report.InvadingArmies.Add(army);
    }
}
