using Mineria.GUI;
using UnityEngine;

/// <summary>
/// One line of a requirement list: an icon, the requirement's text, and its colour telling
/// whether the player meets it.
/// </summary>
public sealed class RequirementIcon : UIControl
{
    public RequirementIcon(GameObject parent) : base("RequirementIcon", parent)
    {
    }

    public UISprite kgu()
    {
        return UIObject.GetComponentInChildren<UISprite>();
    }

    public void goy(string text)
    {
        UIObject.GetComponentInChildren<UILabel>().text = text;
    }

    public void goz(bool met)
    {
        UIObject.GetComponentInChildren<UILabel>().color = met ? Color.white : Color.red;
    }
}
