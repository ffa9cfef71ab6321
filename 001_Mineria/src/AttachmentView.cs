/*
 * Fills in the UIPrefabLoader and UILabel that GetComponentInChildren finds under the attached
 * object; SetPlayer, SetLord, Init and ijf all pass straight to Set.
 */
using Mineria.GUI;
using SH.Model;
using UnityEngine;

/// <summary>
/// A lord's portrait with their name, as chat lines, mails and map cells show them.
/// </summary>
public sealed class AttachmentView : UIControl
{
    public AttachmentView(GameObject attach) : base(attach)
    {
    }

    /// <summary>
    /// A null lord clears the portrait and empties the name, so a reused view keeps nothing stale;
    /// a missing loader or label is skipped.
    /// </summary>
    public void Set(LordInfo lord)
    {
        UIPrefabLoader portrait = UIObject.GetComponentInChildren<UIPrefabLoader>();
        if (portrait != null)
            portrait.Prefab = lord == null ? null : lord.PortraitPrefab;
        UILabel name = UIObject.GetComponentInChildren<UILabel>();
        if (name != null)
            name.text = lord == null ? string.Empty : lord.Name;
    }

    public void SetPlayer(LordInfo lord)
    {
        Set(lord);
    }

    public void SetLord(LordInfo lord)
    {
        Set(lord);
    }

    public void Init(LordInfo lord)
    {
        Set(lord);
    }

    public void ijf(LordInfo lord)
    {
        Set(lord);
    }
}
