/*
 * A list row built from the achievement_achievementListItem object under its parent. SetData fills
 * the first sprite and the first label found on it or below it from a LocalizedItemInfo.
 */
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// One referral reward of the reward list: its icon and name.
/// </summary>
public sealed class achievement_achievementListItem : UIControl
{
    public achievement_achievementListItem(GameObject parent) : base("achievement_achievementListItem", parent)
    {
    }

    public UIWidget ContentControl
    {
        get { return UIObject.GetComponent<UIWidget>(); }
    }

    public void SetData(LocalizedItemInfo reward)
    {
        UISprite icon = UIObject.GetComponentInChildren<UISprite>();
        // A row without a sprite or a label keeps that part as it is instead of failing.
        if (icon != null)
            icon.spriteName = reward.iconName;
        UILabel name = UIObject.GetComponentInChildren<UILabel>();
        if (name != null)
            name.text = reward.Name;
    }
}
