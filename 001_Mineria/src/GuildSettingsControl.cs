/*
 * Builds the guild settings panel inside a GuildDialog. Each action row is shown only when the
 * current player holds the guild permission flag it needs, and the visible rows are stacked into a
 * column whose height follows their count. The join-type and power-level labels are redrawn from
 * the dialog's guild data whenever it raises PropertyChanged, and for players allowed to broadcast
 * the cooldown label is refreshed every frame through UpdateManager. Join-type and power-level
 * choices are written to the local data first and then sent, with the old value kept in a scope
 * object for the response handler. Disposal detaches both the listener and the update callback.
 */
using System.ComponentModel;
using System.Collections.Generic;

using UnityEngine;

using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;

using GameHost.GUI.Dialog;

public sealed partial class GuildSettingsControl : UIControl, IUpdatable {
    #region fields: state
    /// <summary>
    /// The owning dialog; its Data is the guild being edited and the source of every label and
    /// permission check.
    /// </summary>
    GuildDialog _guildDialog;
    #endregion

    #region fields: components
    UILabel _cooldown;       // Cooldown for broadcasting
    UILabel _joinType;
    UILabel _powerLvRequired;
    #endregion

    #region methods: constructors
    public GuildSettingsControl (GameObject go, UIDialog dialog)
        : base(StringTable.Get2(1990707882), go) 
    {
        // The as cast yields null for other dialog types, so the next line throws unless the
        // dialog passed in is a GuildDialog.
        _guildDialog = dialog as GuildDialog;
        // Removed again in _DisposeInternal; while subscribed, the data's event holds this control
        // and would keep calling RefreshView.
        _guildDialog.Data.PropertyChanged += new PropertyChangedEventHandler(OnDataPropertyChanged);

        UIWidget widget;

        Vector2 screenSize = StorageHelper.GetUiSize();
            
        // Adjust Button Container
        UIWidget container = UIObject.GetChild<UIWidget>(StringTable.Get2(1990699686));
        // Width leaves 650 units of screen width free, for example 1334 wide gives 684; the
        // container sits 120 below the top edge.
        container.width = (int)(screenSize.x - 650);
        container.gameObject.transform.localPosition = new Vector3(0, screenSize.y / 2 - 120, 0);
            
        var buttonList = new List<UIWidget>();
        
        // Custom Broadcast
        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990707895));
        _cooldown = widget.GetChild<UILabel>(new object[] { StringTable.Get2(1990711622), StringTable.Get2(1990712681) });
        _cooldown.text = Localization.Get(StringTable.Get2(1990707793));
        // Flag 128 gates broadcasting, and only then is the per-frame callback registered, so
        // OnUpdate runs only for players who may broadcast.
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 128)) {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
            widget.GetEventListener().onClick = OnBroadcastClicked;
            // Visible rows are added in top-to-bottom order, which the layout loop below turns
            // into positions.
            buttonList.Add(widget);
        } else {
            widget.gameObject.SetActive(false);
        }

        // Join Mode
        _joinType = UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990707828), StringTable.Get2(1990702886), StringTable.Get2(1990699542) });
        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990707828));
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 16)) {
            widget.GetEventListener().onClick = OnJoinTypeClicked;
            buttonList.Add(widget);
        } else {
            widget.gameObject.SetActive(false);
        }

        // Edit PowerRequirement
        _powerLvRequired = UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990707740), StringTable.Get2(1990697040) });

        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990707740));
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 16)) {
            widget.GetEventListener().onClick = OnPowerLevelClicked;
            buttonList.Add(widget);
        } else {
            widget.gameObject.SetActive(false);
        }

        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990707747));
        // This row is hidden for every player and never joins the list.
        widget.gameObject.SetActive(false);

        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990708686));
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 16)) {
            widget.GetEventListener().onClick = OnDescriptionClicked;
            buttonList.Add(widget);
        } else {
            widget.gameObject.SetActive(false);
        }

        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990708712));
        // Flag 256 gates the row that opens GuildModifyDialog.
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 256)) {
            widget.GetEventListener().onClick = OnDescriptionsClicked;
            buttonList.Add(widget);
        } else {
            widget.gameObject.SetActive(false);
        }

        // Disband Button
        widget = UIObject.GetChild<UIWidget>(StringTable.Get2(1990708721));
        // The disband row has no permission check and is always last in the list.
        widget.GetEventListener().onClick = OnDisbandClicked;
        buttonList.Add(widget);
        
        // Align widgets vertically
        for(int i = 0; i < buttonList.Count; i++) {
            widget = buttonList[i];
            widget.leftAnchor.Set(0f, 0);
            widget.rightAnchor.Set(1f, 0);
            // Row i spans from 100 + 128i to 100 + 128(i+1) below the top: row 0 runs -100 to -228
            // and row 1 runs -228 to -356, so rows touch with no gap.
            widget.topAnchor.Set(1f, -128 * i - 100);
            widget.bottomAnchor.Set(1f, -128 * (i + 1) - 100);
            widget.ResetAndUpdateAnchors();
            
            // Remove last line
            if(i + 1 == buttonList.Count) { 
                // Only the last visible row loses its separator child.
                widget.GetChild(new object[] { StringTable.Get2(1990712681) }).SetActive(false);
            }
        }

        // 128 per visible row plus one extra 128, for example three rows give 512.
        container.height = 128 * (buttonList.Count + 1);
        
        // init view
        RefreshView();
    }
    #endregion

    #region methods: public
    public void OnUpdate() {
        // While the next allowed broadcast is still ahead of server time the label shows the
        // remaining duration, otherwise the same ready text set in the constructor.
        if(_guildDialog.Data.NextBoradcast > ServerClock.Now()) {
            _cooldown.text = string.Format(Localization.Get(StringTable.Get2(1990708612)), TimeFormatter.FormatDuration(_guildDialog.Data.NextBoradcast - ServerClock.Now()));
        } else {
            _cooldown.text = Localization.Get(StringTable.Get2(1990707793));
        }
    }
    #endregion

    #region methods: protected
    protected override void _DisposeInternal() {
        // A new delegate for the same method and target compares equal, so this removes the one
        // added in the constructor.
        _guildDialog.Data.PropertyChanged -= new PropertyChangedEventHandler(OnDataPropertyChanged);

        // Unregister self to update manager
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
        
        base._DisposeInternal();
    }
    void RefreshView() {
        // Both labels are read from the data, so they follow changes made here or elsewhere.
        _joinType.text = _guildDialog.Data.JoinTypeString;
        _powerLvRequired.text = TimeFormatter.FormatLocalized(StringTable.Get2(1990708666), new object[] { _guildDialog.Data.PowerLvRequired });
    }
    #endregion

    #region methods: event handling
    void OnDataPropertyChanged(object sender, PropertyChangedEventArgs args) {
        RefreshView();
    }

    void OnBroadcastClicked(GameObject caller) {
        //  Broadcast 
        if(Player.Current.HasGuildPermission(_guildDialog.Data, 128)) {
            if(_guildDialog.Data.NextBoradcast < ServerClock.Now()) {
                GuildBroadcastDialog.Show(_guildDialog.Data);
            } else {
                MessageBox.Show(ServerErrorCode.ERROR_GUILD_BROADCAST_COOLDOWN);
            }
        } else {
            MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void OnDescriptionsClicked(GameObject caller)
    {
        if (Player.Current.HasGuildPermission(_guildDialog.Data, 256))
        {
            GuildModifyDialog.Show(_guildDialog.Data);
        }
        else
        {
            MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void OnDescriptionClicked(GameObject caller) {
        // With flag 32 the description opens in an editable TextInputDialog whose text goes to the
        // scope's OnTextEntered; without it the text is only shown. The scope holds both the
        // dialog and this control for that callback.
        if(Player.Current.HasGuildPermission(_guildDialog.Data, 32)) {
            // Modify
            DescriptionDialogScope scope = new DescriptionDialogScope();
            scope.owner = this;
            scope.dialog = UIDialog.CreateDialog<TextInputDialog>(DialogRoot.GetRoot(),
                                                          StringTable.Get2(1990708550),
                                                          Localization.Get(StringTable.Get2(1990708485)),
                                                          _guildDialog.Data.Description);
            scope.dialog.AddListener(new Callback<TextInputDialog>(scope.OnTextEntered));
        } else {
            UiLayout.ShowText(Localization.Get(StringTable.Get2(1990708485)), _guildDialog.Data.Description);
        }
    }

    void OnPowerLevelClicked(GameObject caller) {
        if(Player.Current.HasGuildPermission(_guildDialog.Data, 16)) {
            // One entry per power level plus level 0, so an item's index equals its level:
            // PowerLevels.Length 5 gives items for 0 to 5.
            string[] items = new string[GameConfig.Current.PowerLevels.Length + 1];
            for(int i = 0; i <= GameConfig.Current.PowerLevels.Length; i++) {
                items[i] = TimeFormatter.FormatLocalized(StringTable.Get2(1990708666), new object[] { i });
            }
            OptionSelectDialog dialog = OptionSelectDialog.ShowOptions(Localization.Get(StringTable.Get2(1990708525)), items, 600, 128, _guildDialog.Data.PowerLvRequired);
            dialog.OnDialogClosed += new UIDialog.OnDialogClosedHandler(OnPowerLevelSelected);
        } else {
            MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void OnJoinTypeClicked(GameObject caller) {
        if(Player.Current.HasGuildPermission(_guildDialog.Data, 16)) {
            // Item indexes 0, 1 and 2 are the join-type values themselves, so the picked index can
            // be stored directly.
            string[] items = new string[] { Guild.GetJoinTypeName(0), Guild.GetJoinTypeName(1), Guild.GetJoinTypeName(2) };
            OptionSelectDialog dialog = OptionSelectDialog.ShowOptions(Localization.Get(StringTable.Get2(1990708427)), items, 600, 128, _guildDialog.Data.JoinType);
            dialog.OnDialogClosed += new UIDialog.OnDialogClosedHandler(OnJoinTypeSelected);
        } else {
            MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void OnDisbandClicked(GameObject caller) {
        string message = Localization.Get(StringTable.Get2(1990708436));
        // Only rank 5 gets one of two messages chosen by member count (1 or fewer against more);
        // every other rank sees the default message.
        if(Player.Current.GuildInfo.GuildRank == 5) {
            message = Player.Current.CurrentGuild.MemberCount <= 1
                ? Localization.Get(StringTable.Get2(1990708374))
                : Localization.Get(StringTable.Get2(1990708477));
        }
        ConfirmDialog.Show(Localization.Get(StringTable.Get2(1990708302)), message)
                     .SetCallback(new ConfirmDialog.ConfirmCallback(OnDisbandConfirmed));
    }

    void OnPowerLevelSelected(UIDialog obj) {
        OptionSelectDialog picker = obj as OptionSelectDialog;
        // Negative or unchanged selections send nothing; SelectedIndex starts at the value passed
        // to ShowOptions.
        if(picker.SelectedIndex() >= 0 && picker.SelectedIndex() != _guildDialog.Data.PowerLvRequired) {
            PowerLevelScope scope = new PowerLevelScope();
            scope.owner = this;
            // The level before the change is kept in the scope so the response handler can see it.
            scope.selectedLevel = _guildDialog.Data.PowerLvRequired;
            // Local data changes before the server answers.
            _guildDialog.Data.PowerLvRequired = picker.SelectedIndex();

            ProductionRequest message = new ProductionRequest();
            GuildJoinRequest netRequest = new GuildJoinRequest();
            netRequest.GuildId = _guildDialog.Data.Id;
            // The new level is read back from the data and equals the picked index.
            netRequest.PowerLevel = _guildDialog.Data.PowerLvRequired;
            message.Send(netRequest)
                   .SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(scope.OnResponse));
        }
    }

    void OnJoinTypeSelected(UIDialog obj) {
        OptionSelectDialog picker = obj as OptionSelectDialog;
        if(picker.SelectedIndex() >= 0 && picker.SelectedIndex() != _guildDialog.Data.JoinType) {
            JoinTypeScope scope = new JoinTypeScope();
            scope.owner = this;
            scope.selectedJoinType = _guildDialog.Data.JoinType;
            // Change join mode
            _guildDialog.Data.JoinType = picker.SelectedIndex();

            JoinTypeRequest message = new JoinTypeRequest();
            GuildJoinRequest netRequest = new GuildJoinRequest();
            netRequest.GuildId = _guildDialog.Data.Id;
            netRequest.JoinType = picker.SelectedIndex();
            message.Send(netRequest)
                   .SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(scope.OnResponse));
        }
    }

    void OnDisbandConfirmed(int result) {
        if(result == 0) {
            /* User choose YES */
            PlayerDataRequest request = new PlayerDataRequest();
            GuildJoinRequest netRequest = new GuildJoinRequest();
            // The id comes from the player's GuildInfo rather than from the dialog's data.
            netRequest.GuildId = Player.Current.GuildInfo.GuildID;
            request.Send(netRequest)
                   .SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(OnDisbandResponse));
        }
    }
    void OnDisbandResponse(GuildResponse response, Message message) {
        // On failure nothing here changes; on success the message uses the dialog data's name and
        // short code, then the subscription is turned off before the guild references are cleared
        // and the dialog closes.
        if(BaseResponse.SUCCESS(response)) {
            MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990708309)), _guildDialog.Data.Name, _guildDialog.Data.ShortCode));
            // CurrentGuild may already be null, so the subscription is only touched when it is
            // set.
            if(Player.Current.CurrentGuild != null) {
                Player.Current.CurrentGuild.SetSubscription(false);
            }
            Player.Current.CurrentGuild = null;
            Player.Current.GuildInfo = null;
            
            _guildDialog.CloseDialog();
        }
    }
    #endregion

    #region nested types
    private sealed partial class DescriptionDialogScope {
        internal TextInputDialog dialog;
        internal GuildSettingsControl owner;

        internal sealed class DescriptionConfirmScope {
            internal DataCache confirmDialog;
            internal DescriptionDialogScope parentScope;
        }
    }

    private sealed partial class PowerLevelScope {
        /// <summary>
        /// Holds the power level from before the change.
        /// </summary>
        internal int selectedLevel;
        internal GuildSettingsControl owner;
    }

    private sealed partial class JoinTypeScope {
        /// <summary>
        /// Holds the join type from before the change.
        /// </summary>
        internal int selectedJoinType;
        internal GuildSettingsControl owner;
    }
    #endregion
}
