/// <summary>
/// Per-frame banner that follows the current player's continent maintenance. It is registered every
/// frame on construction and unregistered on dispose. When a continent is under maintenance, it
/// stops polling and shows an error popup. When one is only near maintenance and has a known
/// window, it shows the time left until that window starts; otherwise it hides itself. Clicking
/// focuses the view on that continent.
/// </summary>
public sealed class MaintenanceNotice : Mineria.Data.DisposableObject, IUpdatable {
    private UnityEngine.GameObject noticeObject;
    public MaintenanceNotice(UnityEngine.GameObject noticeObject) {
        this.noticeObject = noticeObject;
        UIEventListener listener = MineriaExtensions.GetEventListener(noticeObject);
        listener.onClick = new UIEventListener.VoidDelegate(OnClick);
        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.EveryFrame);
    }
    protected override void _DisposeInternal() {
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.EveryFrame);
    }
    public void OnUpdate() {
        if (Player.Current.ContinentUnderMaintenance != null) {
            // Unregistering first means the popup is raised once, not every frame.
            Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.EveryFrame);
            ErrorPopup.Show(Localization.Get(StringTable.Get2(1990718978)), Localization.Get(StringTable.Get2(1990719009)));
        } else if (Player.Current.ContinentNearMaintenance != null) {
            MaintenanceWindow window = MaintenanceLookup.Find(Player.Current.ContinentNearMaintenance.ContinentId);
            if (window != null) {
                noticeObject.SetActive(true);
                // The label shows StartTime minus the current server time, formatted as a
                // duration.
                MineriaExtensions.GetChild<UILabel>(noticeObject, StringTable.Get2(1990702965)).text = TimeFormatter.FormatDuration(window.StartTime - ServerClock.GetNow());
            } else {
                noticeObject.SetActive(false);
            }
        } else {
            noticeObject.SetActive(false);
        }
    }
    private static void OnClick(UnityEngine.GameObject sender) {
        if (Player.Current.ContinentNearMaintenance != null) {
            // The vertical offset is half the UI height minus 200, so a UI 1080 high gives 340.
            CityNavigator.FocusContinent(Player.Current.ContinentNearMaintenance, new UnityEngine.Vector3(0f, StorageHelper.GetUiSize().y / 2f - 200f, 0f), true);
        }
    }
}
