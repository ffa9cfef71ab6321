using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A badge on a menu button: hidden at zero, else its label shows the count. Also shows an
/// effect's icon.
/// </summary>
public sealed class EffectIconView : UIControl
{
    public EffectIconView(GameObject attach) : base(attach)
    {
    }

    public void SetCount(int count)
    {
        UIObject.SetActive(count > 0);
        UILabel label = UIObject.GetComponentInChildren<UILabel>();
        if (label != null)
            label.text = count.ToString();
    }

    public void btr(int count)
    {
        SetCount(count);
    }

    public void SetIcon(string spriteName)
    {
        UISprite sprite = UIObject.GetComponent<UISprite>();
        if (sprite != null)
            sprite.spriteName = spriteName;
    }
}
