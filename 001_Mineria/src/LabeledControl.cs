/*
 * UIControl with a named child label whose text can be read or set, plus a prefab setter for a
 * UIPrefabLoader.
 */
using Mineria.GUI;
using UnityEngine;

public class LabeledControl : UIControl
{
    public enum ItemPanelMode
    {
        Shop,
        Buy
    }

    public LabeledControl(string prefab, GameObject parent) : base(prefab, parent)
    {
    }

    public string GetText()
    {
        return MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990699542)).text;
    }

    public void SetText(string text)
    {
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990699542)).text = text;
    }

    public void SetPrefab(string prefab)
    {
        // The loader is taken from the root object first and from a named child otherwise; if
        // neither has one, the call changes nothing.
        UIPrefabLoader loader = UIObject.GetComponent<UIPrefabLoader>();
        if (loader == null)
        {
            loader = MineriaExtensions.GetChild<UIPrefabLoader>(UIObject, StringTable.Get2(1990712304));
        }
        if (loader != null)
        {
            loader.Prefab = prefab;
        }
    }
}
