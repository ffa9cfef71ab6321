/// <summary>
/// Light-dismiss popup that describes a map location taken from a message. Its title depends on the
/// message type. It shows the sender's continent name with Category and Rank, a 1-based section
/// number derived from them, and the description. The dialog is placed beside the given anchor
/// rect.
/// </summary>
public sealed class TileInfoDialog : Mineria.GUI.UIDialog {
    public TileInfoDialog() {
    }
    protected void _InitializeDialog(UnityEngine.Rect anchor, MailMessage message, int dismissLayer) {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        _lightDismissLayer = dismissLayer;
        _animation = Mineria.GUI.UIDialog.AnimationType.Expand;
        UILabel titleLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]{StringTable.Get2(1990660918), StringTable.Get2(1990669363), StringTable.Get2(1990719329)});
        UIWidget background;
        UnityEngine.Vector3 position;
        int type = message.Type;
        // Only types 0 to 2 set a title; any other type leaves the label text unchanged.
        switch (type) {
        case 0:
            titleLabel.text = Localization.Get(StringTable.Get2(1990665653));
            break;
        case 1:
            titleLabel.text = Localization.Get(StringTable.Get2(1990665562));
            break;
        case 2:
            titleLabel.text = Localization.Get(StringTable.Get2(1990665569));
            break;
        }
        MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]{StringTable.Get2(1990660918), StringTable.Get2(1990665481)}).text = string.Format(StringTable.Get2(1990665601), (object)ContinentRegistry.Current.GetContinent(message.Sender).Name, (object)message.Category, (object)message.Rank);
        // Section number = Category / SectionCellHeight * ContinentSectionWidth + Rank /
        // SectionCellWidth + 1; with height 10, width 5, cell width 10, Category 23 and Rank 37 it
        // is 2*5 + 3 + 1 = 14.
        MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]{StringTable.Get2(1990660918), StringTable.Get2(1990718805)}).text = string.Format(StringTable.Get2(1990718203), (object)Localization.Get(StringTable.Get2(1990665477)), (object)(message.Category / ContinentRegistry.Current.SectionCellHeight * ContinentRegistry.Current.ContinentSectionWidth + message.Rank / ContinentRegistry.Current.SectionCellWidth + 1));
        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990702797)).text = message.Description;
        UnityEngine.Vector2 uiSize = StorageHelper.GetUiSize();
        background = MineriaExtensions.GetChild<UIWidget>(DialogObject, StringTable.Get2(1990660918));
        position = DialogObject.transform.localPosition;
        // For anchor.xMin 600, a background 300 wide and a UI 1280 wide, x = 600 - 150 - 640 =
        // -190.
        position.x = anchor.xMin - background.width / 2 - uiSize.x / 2f;
        // The dialog sits 70 below the anchor's top edge, shifted by half the UI height.
        position.y = anchor.yMax - 70f - uiSize.y / 2f;
        DialogObject.transform.localPosition = position;
    }
    public static TileInfoDialog ShowTileInfo(UnityEngine.Rect anchor, MailMessage message, int dismissLayer) {
        return Mineria.GUI.UIDialog.CreateDialog<TileInfoDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990665518), (object)anchor, (object)message, (object)dismissLayer);
    }
}
