/*
 * Runs the start-up session as a chain of requests, where each response handler starts the next
 * step. BeginSession orders the connection addresses and sends the connection request. Its
 * response stores server data and the continent registry, then registers address lists and message
 * handlers and requests client config. The config response replaces the cached data tables and
 * then logs in, creates an account or loads a guest, and a successful result fires the completion
 * event. Every step returns early once the flow is disposed, so disposal halts the chain.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH.Scene;
using UnityEngine;
using WebSocketSharp;

public sealed class LoginFlow : DisposableObject
{
    /// <summary>
    /// Set by BeginSession and read only in OnClientConfigResponse when there is no non-tutorial
    /// player, where it chooses CreateAccount over LoadGuest.
    /// </summary>
    private bool createAccount;

    /// <summary>
    /// Invoked with a pair of fractions at each step. It gets (0.2, 0.4) before the connection
    /// request, (0.5, 0.7) before the config request and (1, 1) when an account response arrives.
    /// </summary>
    private DisposableEvent progressChanged = new DisposableEvent();

    /// <summary>
    /// Fired with false after a guest load or account creation, and with true after logging in a
    /// player who is not a tombstone. Error paths show a popup and do not fire it.
    /// </summary>
    private DisposableEvent completed = new DisposableEvent();

    public void RegisterProgress(ProgressCallback callback)
    {
        this.progressChanged.Register(callback);
    }

    public void UnregisterProgress(ProgressCallback callback)
    {
        this.progressChanged.Unregister(callback);
    }

    public void RegisterCompletion(Callback<bool> callback)
    {
        this.completed.Register(callback);
    }

    public void UnregisterCompletion(Callback<bool> callback)
    {
        this.completed.Unregister(callback);
    }

    protected override void _DisposeInternal()
    {
        // After disposal, handlers of requests still in flight see IsDisposed and return before
        // invoking these events.
        this.completed.Dispose();
        this.progressChanged.Dispose();
    }

    public void BeginSession(bool createAccount)
    {
        if (base.IsDisposed)
            return;
        this.createAccount = createAccount;
        // The two addresses from jw are reordered so that any address saved by
        // SavePreferredAddress under the same key comes first. The list is then passed to
        // Message.cvv under that key.
        Message.cvv("W2XGJ", this.OrderAddresses("W2XGJ", new string[] { jw.cnr(), jw.cns() }));
        Message.jwk("W2XGJ");
        this.RequestConnection();
    }

    private void SavePreferredAddress(string key,string value)
    {
        // The key is stored under a fixed prefix that OrderAddresses reads back with the same
        // prefix. It is overwritten after every successful connection or config response.
        PlayerPrefs.SetString("ST7429-73JD9" + key, value);
    }

    /// <summary>
    /// Puts primary before the fallbacks, then applies the preferred-first ordering. As a result,
    /// primary leads only when no saved preference appears in the list.
    /// </summary>
    private string[] OrderAddresses(string key,string primary,string[] fallbacks)
    {
        List<string> addresses = new List<string>();
        addresses.Add(primary);
        addresses.AddRange(fallbacks);
        return this.OrderAddresses(key, addresses.ToArray());
    }

    private string[] OrderAddresses(string key,string[] addresses)
    {
        // With no saved preference, the input array itself is returned. A saved value that is not
        // in the list yields a copy in the original order. For example, [a, b, c] with saved b
        // gives [b, a, c].
        string[] result = addresses;
        string preferred = PlayerPrefs.GetString("ST7429-73JD9" + key);
        if (!string.IsNullOrEmpty(preferred))
        {
            List<string> list = new List<string>();
            list.AddRange(addresses);
            if (list.IndexOf(preferred) >= 0)
            {
                list.Remove(preferred);
                list.Insert(0, preferred);
            }
            result = list.ToArray();
        }
        return result;
    }

    private void RequestConnection()
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.2f, 0.4f);
        di input = new di();
        input.bnf = GameSettings.Platform;
        input.boc = SystemInfo.operatingSystem;
        // A fresh DeviceInfo snapshot is serialized to Base64 by PayloadCodec.
        input.bod = PayloadCodec.SerializeToBase64<DeviceInfo>(DeviceInfo.Capture(), "B7HH9");
        input.bng = GameSettings.BuildVersion;
        input.bnh = LocalizationLanguage.CurrentLanguage;
        // The player identifier stays null when there is no player or the player's continent is
        // the tutorial one.
        input.bni = Player.Current == null || Player.Current.Continent.IsTutorial ? null : Player.Current.icd;
        // Values held from earlier data are sent only when GameSettings.IsVersionValid is true and
        // the holder exists; otherwise the field is null.
        input.bnk = !GameSettings.IsVersionValid || ContinentRegistry.Current == null ? null : ContinentRegistry.Current.ifz;
        input.bnt = !GameSettings.IsVersionValid || agu.Current == null ? null : agu.Current.goa;
        // The response is handled by OnConnectionResponse, which continues the chain.
        new ee().Send(input).SetMainThreadHandler(this.OnConnectionResponse);
    }

    private void ApplyServerAddresses()
    {
        if (base.IsDisposed)
            return;
        // Each non-null, non-system continent gets its own address list under its key, with
        // primary ffw ahead of fallbacks ffv and any saved preference first.
        if (ContinentRegistry.Current != null && ContinentRegistry.Current.iga != null)
        {
            foreach (Continent continent in ContinentRegistry.Current.iga)
            {
                if (continent != null && !continent.IsSystemContinent)
                    Message.cvv(continent.ffu, this.OrderAddresses(continent.ffu, continent.ffw, continent.ffv));
            }
        }
        // The player's own continent is used unless there is no player or continent, or it is the
        // tutorial. Otherwise the registry default is used, which SelectDefaultContinent sets
        // first when there is no player.
        if (Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial)
            Message.jwk(Player.Current.Continent.ffu);
        else Message.jwk(ContinentRegistry.Current.Default.ffu);
    }

    private void SelectDefaultContinent()
    {
        if (base.IsDisposed)
            return;
        if (Player.Current == null)
            ContinentRegistry.Current.Default = ContinentRegistry.Current.igr(GameSettings.cachedSetting);
        this.RegisterHandlers();
    }

    public static void ShowMaintenanceNotice(Continent continent)
    {
        // The notice defaults to (0, 200, 0). When DialogRoot has a Report widget, it goes below
        // that widget instead, lower by the widget's height plus 20. For example, Report at y 100
        // with height 60 gives y 20.
        Vector3 position = new Vector3(0f, 200f, 0f);
        UIWidget report = DialogRoot.kiu().GetChild<UIWidget>("Report");
        if (report != null)
            position = report.transform.localPosition + new Vector3(0f, -20 - report.height, 0f);
        CityNavigator.crk(continent, position,false);
    }

    private void RegisterHandlers()
    {
        if (base.IsDisposed)
            return;
        // Address lists and the active continent are applied before the numbered handler factories
        // are registered, and both happen before config loading starts.
        Message.cvw(true);
        this.ApplyServerAddresses();
        Message.jwd().cvv(-4, () => new SceneReadyHandler());
        Message.jwd().cvv(-3, () => new OverlayController());
        Message.jwd().cvv(-1, () => new xz());
        Message.jwd().cvv(700, () => new yn());
        Message.jwd().cvv(701, () => new CityUpdateRequest());
        Message.jwd().cvv(702, () => new GameStateResponseHandler());
        Message.jwd().cvv(703, () => new GuildUpdateRequest());
        Message.jwd().cvv(704, () => new ChatHistoryHandler());
        Message.jwd().cvv(705, () => new aqp());
        this.progressChanged.Invoke(0.4f, 0.5f);
        // Config loading goes through two callback stages, pj.dno and then abd.fpk, and ends in
        // RequestClientConfig.
        pj.dno(this.BeginConfigLoad);
    }

    private void BeginConfigLoad()
    {
        abd.fpk(this.RequestClientConfig);
    }

    private void LoadGuest()
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.7f, 1f);
        // The guest request carries a PlayerRequest with no fields set, and its result goes to
        // OnGuestLoaded.
        new CodeCheckRequest().Send(new PlayerRequest()).SetMainThreadHandler(this.OnGuestLoaded);
    }

    private void CreateAccount()
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.7f, 1f);
        amr createRequest = new amr();
        PlayerRequest request = new PlayerRequest();
        // Platform and Tier come from cachedSetting and cachedFlag, which OnConnectionResponse
        // fills on first run. The request also carries the device id and a fresh DeviceInfo.
        request.Platform = GameSettings.cachedSetting;
        request.Signature2 = StorageHelper.GetDeviceId();
        request.Tier = GameSettings.cachedFlag;
        request.Payload = DeviceInfo.Capture();
        createRequest.Send(request).SetMainThreadHandler(this.OnAccountCreated);
    }

    private void Login()
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.7f, 1f);
        abk loginRequest = new abk();
        PlayerRequest request = new PlayerRequest();
        request.Identifier = Player.Current.icd;
        request.Signature2 = StorageHelper.GetDeviceId();
        // Device info is attached only while the player is not yet marked as having it collected;
        // otherwise it is null.
        request.Payload = Player.Current.IsDeivceInfoCollected ? null : DeviceInfo.Capture();
        loginRequest.Send(request).SetMainThreadHandler(this.OnLoggedIn);
    }

    private void OnConnectionResponse(kg response,Message connection)
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.4f, 0.4f);
        // Success needs a response with no error and a non-null cpq. The address that answered is
        // then saved as preferred under its key. On failure, a socket that is no longer Open goes
        // to xz.fbw. Otherwise a popup shows the response error, or an unknown error when there is
        // no response or no error.
        if (response != null && response.Error == null && response.cpq != null)
        {
            this.SavePreferredAddress(connection.cvy(), connection.cvv());
            ju.Current = response.cpq;
            agu.Current = response.cqb;
            // The cached values are filled only while cachedSetting is empty, so later responses
            // leave them unchanged.
            if (string.IsNullOrEmpty(GameSettings.cachedSetting))
            {
                GameSettings.cachedSetting = response.cqj;
                GameSettings.cachedFlag = response.cqk;
            }
            // When cpr is null the chain stops here and no handlers are registered.
            if (response.cpr != null)
            {
                ContinentRegistry.Current = response.cpt;
                this.SelectDefaultContinent();
            }
            else
            {
                // The dialog shows the invalid-version error, and its button opens ju.Current.cnn
                // as a URL when ju.Current is set.
                ConfirmDialog dialog = ConfirmDialog.fzp(Localization.Get("WZA37"), ErrorLocalizer.Describe(ServerErrorCode.ERROR_LOGIN_INVALID_VERSION), Localization.Get("JX62M"));
                dialog.fzp(delegate (int button)
                {
                    if (ju.Current != null)
                        Application.OpenURL(ju.Current.cnn);
                });
            }
        }
        else if (connection.jvx() != WebSocketState.Open)
            xz.fbw();
        else ErrorPopup.fdd(Localization.Get("Q6TPY"), response == null || response.Error == null ? ErrorLocalizer.Describe(ServerErrorCode.ERROR_UNKNOWN) : ErrorLocalizer.Describe(response.Error));
    }

    private void RequestClientConfig()
    {
        this.progressChanged.Invoke(0.5f, 0.7f);
        kq configRequest = new kq();
        di input = new di();
        input.bnf = GameSettings.Platform;
        // Unlike RequestConnection, this request carries the key of Continent.Current and a value
        // from each cached data table. Each value is null when the version is invalid or the table
        // is absent.
        input.bni = Player.Current == null || Player.Current.Continent.IsTutorial ? null : Player.Current.icd;
        input.bnh = LocalizationLanguage.CurrentLanguage;
        input.bnj = Continent.Current.ffu;
        input.bns = !GameSettings.IsVersionValid || MaintenanceLookup.Current == null ? null : MaintenanceLookup.Current.dng;
        input.bnl = !GameSettings.IsVersionValid || BuildingDatabase.Current == null ? null : BuildingDatabase.Current.dvg;
        input.bnm = !GameSettings.IsVersionValid || TileTable.Current == null ? null : TileTable.Current.hqi;
        input.bnn = !GameSettings.IsVersionValid || GameCatalog.Current == null ? null : GameCatalog.Current.dtr;
        input.bno = !GameSettings.IsVersionValid || aay.Current == null ? null : aay.Current.foi;
        input.bnp = !GameSettings.IsVersionValid || xf.Current == null ? null : xf.Current.eyk;
        input.bnq = !GameSettings.IsVersionValid || ItemDatabase.Current == null ? null : ItemDatabase.Current.ejs;
        input.bnr = !GameSettings.IsVersionValid || ResourceCatalog.Current == null ? null : ResourceCatalog.Current.bmu;
        input.bnu = !GameSettings.IsVersionValid || tp.Current == null ? null : tp.Current.egx;
        input.bnv = !GameSettings.IsVersionValid || RequirementRegistry.Current == null ? null : RequirementRegistry.Current.ewv;
        input.bnw = !GameSettings.IsVersionValid || ra.Current == null ? null : ra.Current.dtn;
        input.bnx = !GameSettings.IsVersionValid || dr.Current == null ? null : dr.Current.bpm;
        input.bny = !GameSettings.IsVersionValid || GameConfig.Current == null ? null : GameConfig.Current.ConfigName;
        input.bnz = !GameSettings.IsVersionValid || dq.Current == null ? null : dq.Current.bpi;
        input.boa = !GameSettings.IsVersionValid || GameData.Current == null ? null : GameData.Current.das;
        input.bob = !GameSettings.IsVersionValid || ReferralState.Current == null ? null : ReferralState.Current.dqt;
        configRequest.Send(input).SetMainThreadHandler(this.OnClientConfigResponse);
    }

    private void OnClientConfigResponse(kg response,Message connection)
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(0.7f, 0.7f);
        // On success, every data table is replaced from the response and LocalVersion is set to
        // BuildVersion before the next step is chosen.
        if (response.Error == null)
        {
            this.SavePreferredAddress(connection.cvy(), connection.cvv());
            MaintenanceLookup.Current = response.cpu;
            BuildingDatabase.Current = response.cps;
            TileTable.Current = response.cpv;
            GameCatalog.Current = response.cpw;
            aay.Current = response.cpx;
            xf.Current = response.cpy;
            ItemDatabase.Current = response.cpz;
            ResourceCatalog.Current = response.cqa;
            tp.Current = response.cqc;
            RequirementRegistry.Current = response.cqd;
            ra.Current = response.cqe;
            dr.Current = response.cqg;
            GameConfig.Current = response.cqh;
            dq.Current = response.cqi;
            GameData.Current = response.cql;
            ReferralState.Current = response.cqm;
            GameSettings.LocalVersion = GameSettings.BuildVersion;
            // A non-tutorial player logs in unless their continent is under maintenance. In that
            // case only the notice is shown and the chain ends without completion. A
            // near-maintenance notice is shown and login still proceeds.
            if (Player.Current != null && !Player.Current.Continent.IsTutorial)
            {
                if (Player.Current.ContinentUnderMaintenance != null)
                    ShowMaintenanceNotice(Player.Current.ContinentUnderMaintenance);
                else
                {
                    if (Player.Current.ContinentNearMaintenance != null)
                        ShowMaintenanceNotice(Player.Current.ContinentNearMaintenance);
                    this.Login();
                }
            }
            else
            {
                // The same maintenance rules apply to Continent.Current before an account is
                // created or a guest is loaded.
                if (Continent.Current.IsUnderMaintenance)
                    ShowMaintenanceNotice(Continent.Current);
                else
                {
                    if (Continent.Current.IsNearMaintenance)
                        ShowMaintenanceNotice(Continent.Current);
                    if (this.createAccount)
                        this.CreateAccount();
                    else this.LoadGuest();
                }
            }
        }
        else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(response.Error));
    }

    private void OnGuestLoaded(AccountResponse response,Message connection)
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(1f, 1f);
        if (BaseResponse.SUCCESS(response))
        {
            // The guest gets its faction from cachedFlag and a localized placeholder name. Every
            // building in the main city has LastHarvest set to ServerClock.jxi().
            Player.Current = response.gqw;
            Player.Current.Faction = GameSettings.cachedFlag;
            Player.Current.Name = Localization.Get("8WB82");
            CityIntroDialog.ResetMainCityPosition();
            foreach (Building building in Player.Current.MainCity.buf)
            {
                building.LastHarvest = ServerClock.jxi();
            }
            this.completed.Invoke(false);
        }
        else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(response.Error));
    }

    private void OnAccountCreated(AccountResponse response,Message connection)
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(1f, 1f);
        if (BaseResponse.SUCCESS(response))
        {
            // A success response without a player is still reported as cannot-create. When a
            // player already exists, the alchemy, mailbox and map caches are cleared before it is
            // replaced.
            if (response.gqw != null)
            {
                if (Player.Current != null)
                {
                    AlchemyView.WipeCache();
                    MailboxState.ResetInstance();
                    MapView.WipeCache();
                }
                Player.Current = response.gqw;
                EncryptionService.Current = response.grg;
                CityIntroDialog.ghw(0);
                // The device key from the response is stored in GameSettings and passed to
                // Message.jwd().cvw. OnLoggedIn later passes that stored key the same way.
                GameSettings.DeviceKey = response.grc;
                Message.jwd().cvw(response.grc);
                Player.Current.kkm(0);
                ResourceCatalog.Current.bne();
                AnalyticsService.GetInstance().TrackSessionDuration();
                this.completed.Invoke(false);
            }
            else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(ServerErrorCode.ERROR_USER_CANNOT_CREATE));
        }
        else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(response.Error));
    }

    private void OnLoggedIn(AccountResponse response,Message connection)
    {
        if (base.IsDisposed)
            return;
        this.progressChanged.Invoke(1f, 1f);
        if (BaseResponse.SUCCESS(response))
        {
            if (response.gqw != null)
            {
                Player.Current = response.gqw;
                EncryptionService.Current = response.grg;
                if (!Player.Current.IsTombstone)
                {
                    Player.Current.Report.OwnedArmiesArray = response.grd;
                    Player.Current.Report.hwk();
                    Message.jwd().cvw(GameSettings.DeviceKey);
                    Telemetry.SendIfDue();
                    this.completed.Invoke(true);
                }
                else
                {
                    // For a tombstone player, icd is replaced with icq and the splash scene opens;
                    // completion is not fired.
                    Player.Current.icd = Player.Current.icq;
                    Player.Current = Player.Current;
                    SplashScene.NavigateToSplash();
                }
            }
            else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(ServerErrorCode.ERROR_USER_CANNOT_LOGIN));
        }
        else ErrorPopup.fdd(Localization.Get("Q6TPY"), ErrorLocalizer.Describe(response.Error));
    }

    /// <summary>
    /// Signature of the progress listeners, which receive the two fractions passed at each step.
    /// </summary>
    public delegate void ProgressCallback(float p0, float p1);
}
