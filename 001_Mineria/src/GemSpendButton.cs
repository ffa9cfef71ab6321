using Mineria.Data;
using Mineria.Utils;
using Mineria.Network;
using Mineria.GUI;

using UnityEngine;

/// <summary>
/// A button that spends gems on the current model
/// </summary>
public sealed class GemSpendButton : ActionButton
{
    /// <summary>
    /// The cost is read once, at construction, so the label does not follow later clock changes.
    /// </summary>
    public GemSpendButton(GameObject obj, BuildingDialog dialog)
        : base(StringTable.Get2(1990710042), obj, dialog)
    {
        UILabel costLabel = UIObject.FindChildComponentByName<UILabel>(StringTable.Get2(1990702995));
        // Without a model the cost is 0 and always shows white.
        long cost = GetModel() == null ? 0L : GetModel().GetUpgradeGemCost(ServerClock.GetTime());
        costLabel.text = cost.ToString("N0");
        costLabel.color = Player.Current.Gem >= cost ? Color.white : Color.red;
    }

    protected override bool CheckAvailability()
    {
        // Requires a model in State 0 or 2 and a target in Normal mode.
        return GetModel() != null && ResolveTarget().mode == PlayerCity.CityMode.Normal && (GetModel().State == 0 || GetModel().State == 2);
    }

    protected override void OnAction()
    {
        ResolveTarget().TryCollectBuilding(Player.Current, GetModel());
    }
}
