public sealed partial class ArmyReportDialog : Mineria.GUI.UIDialog {
    /// <summary>
    /// Y of the first list entry: a viewport height of 750 gives (750-350)/2-80 = 120.
    /// </summary>
    private int firstItemY;
    private Player player;
    /// <summary>
    /// Kept across refreshes and matched by ArmyID, so a reordered list keeps its selection.
    /// </summary>
    private SH.Model.Army selectedArmy;
    private UILabel countLabel;
    private UIScrollView scrollView;
    /// <summary>
    /// One control per army, in the same order as player.Report.Armies, reused across refreshes.
    /// </summary>
    private System.Collections.Generic.List<ArmyItemControl> items;
    public ArmyReportDialog() {
    }
    protected void _InitializeDialog(Player owner) {
        // Holds the values that the close-click and deferred-layout callbacks use.
        ArmyReportDialog.ReportDialogContext context = new ArmyReportDialog.ReportDialogContext();
        context.owner = this;
        player = owner;
        // The same handler is removed in _DestroyDialog, so the subscription ends with the dialog.
        player.Report.Armies.CollectionChanged += new System.EventHandler<Mineria.Data.CollectionChangedEventArgs>(this.OnArmiesChanged);
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        context.viewportSize = StorageHelper.GetUiSize();
        context.backgroundSprite = MineriaExtensions.GetChild<UISprite>(DialogObject, StringTable.Get2(1990660918));
        ((UIWidget)context.backgroundSprite).height = (int)context.viewportSize.y;
        // For a viewport 1280 wide and a background 400 wide, x = -640 - 200 = -840.
        DialogObject.transform.localPosition = new UnityEngine.Vector3(context.viewportSize.x / -2f - ((UIWidget)context.backgroundSprite).width / 2, 0f, DialogObject.transform.localPosition.z);
        countLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990660802));
        scrollView = MineriaExtensions.GetChild<UIScrollView>(DialogObject, StringTable.Get2(1990712750));
        // The (int) cast applies before the division by 2, so the result is integer arithmetic.
        firstItemY = (int)(context.viewportSize.y - 350f) / 2 - 80;
        items = new System.Collections.Generic.List<ArmyItemControl>();
        // It runs only after countLabel, scrollView, items and firstItemY are set, because
        // RefreshList reads all four.
        this.RefreshList();
        MineriaExtensions.GetEventListener(DialogObject, StringTable.Get2(1990660817)).onClick = new UIEventListener.VoidDelegate(context.OnCloseClicked);
        // AfterLayout is deferred to a later update instead of running now.
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(context.AfterLayout));
    }
    protected override void _DestroyDialog() {
        player.Report.Armies.CollectionChanged -= new System.EventHandler<Mineria.Data.CollectionChangedEventArgs>(this.OnArmiesChanged);
        // Each list control is disposed along with the dialog.
        for (int i = 0; i < items.Count; i++) {
            items[i].Dispose();
        }
        base._DestroyDialog();
    }
    private void OnArmiesChanged(object sender, Mineria.Data.CollectionChangedEventArgs e) {
        this.RefreshList();
    }
    /// <summary>
    /// Resizes the control pool to the army count, removing from the front and adding at the end,
    /// then rebinds each control by index.
    /// </summary>
    private void RefreshList() {
        countLabel.text = string.Format(StringTable.Get2(1990713004), (object)player.Report.Armies.Count, (object)player.MainCity.MaxMarchQueue);
        ArmyItemControl removed;
        while (items.Count > player.Report.Armies.Count) {
            removed = items[0];
            items.RemoveAt(0);
            removed.Dispose();
        }
        ArmyItemControl added;
        while (items.Count < player.Report.Armies.Count) {
            added = new ArmyItemControl(((UnityEngine.Component)scrollView).gameObject);
            added.AddClickListener(new Callback<ArmyItemControl>(this.SelectItem));
            items.Add(added);
        }
        bool selectionFound = false;
        for (int i = 0; i < player.Report.Armies.Count; i++) {
            items[i].SetArmy(player.Report.Armies[i]);
            // Entries are spaced 240 units apart, so index 2 sits at firstItemY - 480.
            items[i].UIObject.transform.localPosition = new UnityEngine.Vector3(0f, (float)(firstItemY - 240 * i), 0f);
            // The selection is restored on the first control whose army has the saved ArmyID.
            if (!selectionFound && selectedArmy != null && selectedArmy.ArmyID == items[i].GetArmy().ArmyID) {
                this.SelectItem(items[i]);
                selectionFound = true;
            }
        }
        // If the selected army is gone, the selection is cleared and the marker child is hidden.
        if (!selectionFound) {
            selectedArmy = null;
            MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)scrollView, new object[]{StringTable.Get2(1990705922)}).SetActive(false);
        }
    }
    /// <summary>
    /// Stores the army, shows the marker, and tweens it to the item over 0.2 seconds.
    /// </summary>
    private void SelectItem(ArmyItemControl item) {
        selectedArmy = item.GetArmy();
        MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)scrollView, new object[]{StringTable.Get2(1990705922)}).SetActive(true);
        TweenPosition.Begin(MineriaExtensions.GetChild((UnityEngine.MonoBehaviour)scrollView, new object[]{StringTable.Get2(1990705922)}), 0.2f, item.UIObject.transform.localPosition);
    }
    public static ArmyReportDialog ShowArmyReport(Player player) {
        // The player is passed to CreateDialog as the dialog argument.
        return Mineria.GUI.UIDialog.CreateDialog<ArmyReportDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990660846), (object)player);
    }
    private sealed partial class ReportDialogContext {
        internal UnityEngine.Vector2 viewportSize;
        internal UISprite backgroundSprite;
        internal ArmyReportDialog owner;
        public ReportDialogContext() {
        }
    }
}
