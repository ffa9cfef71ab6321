/// <summary>
/// Shop tile that shows one item through an item icon and an effect overlay. It redraws on SetItem
/// and on every PropertyChanged from Player.Current.icn. The selected, compact and display-mode
/// setters only store flags, which take effect at the next redraw. _UpdateShopItem fills name,
/// quantity, price, effect text, event time and overlay from the item's attributes and the player's
/// owned count.
/// </summary>
public class ShopItemPanel : LabeledControl {
    private ItemIconView itemIcon;
    private EffectIconView effectIcon;
    private bool selected;
    private bool compact;

    private LabeledControl.ItemPanelMode displayMode;

    public ShopItemPanel(UnityEngine.GameObject gameObject) : base("Standard Shop Item Piece_2021Xmas", gameObject) {
        itemIcon = new ItemIconView(UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("item"), UIObject.GetChild<UILabel>(new object[] { "item", "Label" }), null);
        effectIcon = new EffectIconView(UIObject.GetChild("Commission Free"));
        // Paired with the unsubscribe in _DisposeInternal, so the player object stops calling into
        // a disposed tile.
        Player.Current.icn.PropertyChanged += _OnShopPropertyChanged;
    }

    public bool GetSelected() {
        return selected;
    }

    public void SetSelected(bool flag) {
        selected = flag;
    }

    public bool GetCompact() {
        return compact;
    }

    public void SetCompact(bool flag) {
        compact = flag;
    }

    protected override void _DisposeInternal() {
        Player.Current.icn.PropertyChanged -= _OnShopPropertyChanged;
        ReferenceUtil.DestroyAndClear(ref effectIcon);
        base._DisposeInternal();
    }

    private void _OnShopPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        _UpdateShopItem();
    }

    public GameItem GetItem() {
        return itemIcon.dti();
    }

    public void SetItem(GameItem value) {
        itemIcon.dti(value);
        _UpdateShopItem();
    }

    public LabeledControl.ItemPanelMode GetDisplayMode() {
        return displayMode;
    }

    public void SetDisplayMode(LabeledControl.ItemPanelMode value) {
        displayMode = value;
    }

    /// <summary>
    /// Does nothing when no item is set, so earlier labels stay as they were.
    /// </summary>
    private void _UpdateShopItem() {
        if (GetItem() != null) {
            //name
            ItemAttribute tdata = GetItem().kgo(9);
            if (tdata != null) {
                // Attribute 9's bmr is formatted as an integer-style duration. When the attribute
                // is missing, the label is blanked.
                UIObject.GetChild<UILabel>("ShopItem_Name").text = TimeFormatter.FormatSecondsStyled((float)tdata.bmr, TimeFormatter.TimeFormatStyle.Integer);
            }
            else {
                UIObject.GetChild<UILabel>("ShopItem_Name").text = string.Empty;
            }

            //quantity
            int num = Player.Current.kkj(GetItem().gmd);
            if (num == 0 || GetCompact()) {
                UIObject.GetChild("ShopItem_QuantityLabel").SetActive(false);
            }
            else {
                UILabel label = UIObject.GetChild<UILabel>("ShopItem_QuantityLabel");
                label.gameObject.SetActive(true);
                label.text = TimeFormatter.FormatLocalized("UI_424", new object[] { num });
            }

            //price
            UILabel uILabel = UIObject.GetChild<UILabel>(new object[] { "Price_purchase_lbl", "Price_Label" });
            // Shows the owned text instead of the price only when selected, not compact and owned.
            // An unusable item gets grey 0x63 text.
            if (GetSelected() && !GetCompact() && num > 0) {
                uILabel.text = Localization.Get("UI_SHOP_BTN_OWNED");
                uILabel.color = !GetItem().IsUsable ? (UnityEngine.Color)(new UnityEngine.Color32(0x63, 0x63, 0x63, 0xff)) : UnityEngine.Color.white;
                uILabel.transform.localPosition = UnityEngine.Vector3.zero;
                UIObject.GetChild(new object[] { "Price_purchase_lbl", "btn_purchase_bg" }).SetActive(false);
            }
            else {
                // N0 adds group separators and drops decimals, so 12345 shows as 12,345 under an
                // English culture.
                uILabel.text = GetItem().Price.ToString("N0");
                uILabel.color = UnityEngine.Color.white;
                // The price moves right by 30 because the purchase background is shown again in
                // this branch.
                uILabel.transform.localPosition = new UnityEngine.Vector3(30f, 0f, 0f);
                UIObject.GetChild(new object[] { "Price_purchase_lbl", "btn_purchase_bg" }).SetActive(true);
            }

            //effect
            tdata = GetItem().kgo(12);
            UIObject.GetChild("ShopItem_EffectLabel").SetActive(true);
            if (tdata != null) {
                string effectText = Localization.Get(tdata.bms);
                if (GetItem().IsBuff && GetItem().kgp(8)) {
                    // For a buff where kgp(8) holds, kgq(15) is divided by 1000 into the format.
                    // For example, 1500 fills the placeholder with 1.5.
                    effectText = string.Format(effectText, new object[] { (float)GetItem().kgq(15) / 1000f });
                }
                // Long effect strings are cut by LimitLengthTo at 64.
                UIObject.GetChild<UILabel>("ShopItem_EffectLabel").text = MineriaExtensions.LimitLengthTo(effectText, 64);
            }
            else
                if ((tdata = GetItem().kgo(14)) != null) {
                UIObject.GetChild<UILabel>("ShopItem_EffectLabel").text = MineriaExtensions.LimitLengthTo(tdata.bmt(GetItem()), 64);
            }
            else {
                UIObject.GetChild("ShopItem_EffectLabel").SetActive(false);
            }

            //event label
            tdata = GetItem().kgo(10);
            UIObject.GetChild("Event_Label").SetActive(true);
            // A missing attribute 10 or a bmr of zero or less hides the event label.
            if (tdata != null && tdata.bmr > 0) {
                UIObject.GetChild<UILabel>(new object[] { "Event_Label", "Label" }).text = TimeFormatter.FormatSecondsStyled((float)tdata.bmr, TimeFormatter.TimeFormatStyle.Time);
            }
            else {
                UIObject.GetChild("Event_Label").SetActive(false);
            }

            //overlay widget
            switch (GetDisplayMode()) {
                case LabeledControl.ItemPanelMode.Shop:
                    effectIcon.btr(IconCatalog.Current.dvp(GetItem().gmd, num));
                    break;
                case LabeledControl.ItemPanelMode.Buy:
                    // Commission Free shows only for shop items whose dvp value by gmd is
                    // positive.
                    UIObject.GetChild("Commission Free").SetActive(GetItem().IsShopItem && IconCatalog.Current.dvp(GetItem().gmd) > 0);
                    break;
            }
        }
    }
}
