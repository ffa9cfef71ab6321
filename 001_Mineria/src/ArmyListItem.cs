/*
 * A row for a virtualized list that shows one army. The list assigns the army through Data, which
 * stores it and redraws the row's portrait, lord name, guild rank icon and unit count. Clicking
 * the row passes the row itself to the callback given at construction. That callback can read the
 * army back with GetArmy.
 */
using UnityEngine;

using Mineria.GUI;

using SH.Model;

public sealed class ArmyListItem : UIControl, IVirtualizedListItem
{
    /// <summary>
    /// The row is a new child of the list's container, from the row layout.
    /// </summary>
    public ArmyListItem(GameObject container, Callback<ArmyListItem> callback) : base("ArmyListItem", container)
    {
        // The lambda captures this row, so the callback receives the ArmyListItem rather than the
        // clicked GameObject. Assigning onClick replaces any click handler already set on the
        // object.
        UIEventListener.Get(UIObject).onClick = (GameObject go) => callback(this);
    }

    private UIWidget item = null;

    private Army army = null;

    private int index = 0;

    private int total = 0;

    public UIWidget Item
    {
        get
        {
            // The UIWidget is fetched on first access and cached. If GetComponent finds none, the
            // field stays null and the lookup runs again on the next access.
            if (this.item == null) this.item = this.UIObject.GetComponent<UIWidget>();
            return this.item;
        }
    }

    public object Data
    {
        get
        {
            return this.army;
        }
        set
        {
            // A value that is not an Army, including null, is stored as null. UpdateView then
            // draws an empty row with the Units child hidden.
            this.army = value as Army;
            this.UpdateView();
        }
    }

    public int Index
    {
        get
        {
            return this.index;
        }
        set
        {
            this.index = value;
        }
    }

    public int Total
    {
        get
        {
            return this.total;
        }
        set
        {
            this.total = value;
        }
    }

    public Army GetArmy()
    {
        return this.army;
    }

    private void UpdateView()
    {
        // Portrait, name and rank are cleared first, so a reused row never keeps the previous
        // army's details. This holds whether or not the new army has a lord.
        this.UIObject.GetComponent<UIPrefabLoader>().Prefab = null;
        this.UIObject.GetChild<UILabel>("Artwork/Name").text = string.Empty;
        (this.UIObject.GetChild<UISprite>("Artwork/Rank")).spriteName = null;
        if (this.army != null && this.army.Lord != null)
        {
            this.UIObject.GetChild("Units").SetActive(true);
            // Player.Current.ief on the lord chooses the unit-count format. When it holds, the raw
            // TotalUnitCount is wrapped in a colour tag; otherwise the text comes from
            // Player.Current.kkr.
            if (Player.Current.ief(this.army.Lord))
                this.UIObject.GetChild<UILabel>("Units").text = $"[FFFB0F]{this.army.TotalUnitCount}[-]";
            else this.UIObject.GetChild<UILabel>("Units").text = Player.Current.kkr(this.army.TotalUnitCount);
            this.UIObject.GetComponent<UIPrefabLoader>().Prefab = this.army.Lord.PortraitPrefab;
            this.UIObject.GetChild<UILabel>("Artwork/Name").text = this.army.Lord.Name.LimitLengthTo(10);
            if (this.army.Lord.GuildInfo != null)
                (this.UIObject.GetChild<UISprite>("Artwork/Rank")).spriteName = this.army.Lord.GuildInfo.GuildRankIcon;
            else (this.UIObject.GetChild<UISprite>("Artwork/Rank")).spriteName = null;
        }
        else this.UIObject.GetChild("Units").SetActive(false);
    }

    public delegate void ItemCallback(ArmyListItem p0);
}
