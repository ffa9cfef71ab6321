/*
 * Builds a settings panel whose battery row cycles GameSettings.BatteryOption and whose knob rows
 * each flip one notification flag on Player.Current. Both paths change the stored value first and
 * then redraw from it, so labels and knobs show what was read back. Each knob tap also sends the
 * player's whole notification setting in a new request, while the first drawing in the constructor
 * sends nothing.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;

public sealed class BatteryOptionControl : UIControl {
    /// <summary>
    /// Tapping the battery row steps the option 0, 1, 2 and round again. Each row with a switch
    /// knob turns one kind of notification on or off, the kind being its place among those rows.
    /// </summary>
    public BatteryOptionControl(GameObject parent) : base("BatteryOptionControl", parent) {
        UIObject.GetEventListener(StringTable.Get2(1990717330)).onClick = delegate(GameObject go) {
            // Wraps 0, 1, 2 and back to 0; for example 2 gives (2+1)%3 = 0. The property setter
            // applies the matching frame-rate cap before the label is redrawn.
            GameSettings.BatteryOption = (GameSettings.BatteryOption + 1) % 3;
            _UpdateControl();
        };
        // Counts only rows that have the knob child, so other rows take no index: knob rows at
        // child positions 0, 2 and 3 get kinds 0, 1 and 2.
        int kinds = 0;
        for (int i = 0; i < UIObject.transform.childCount; i++) {
            GameObject row = UIObject.transform.GetChild(i).gameObject;
            if (row.GetChild(StringTable.Get2(1990720962)) != null) {
                // A fresh local per iteration gives each click delegate its own kind; capturing
                // kinds itself would make every row use the final count.
                int kind = kinds++;
                row.GetEventListener().onClick = delegate(GameObject go) { _SwitchButton(go, kind, false); };
                // The two-argument overload only draws the knob, so building the panel sends no
                // request.
                _SwitchButton(row, Player.Current.IsNotificationEnabled(kind));
            }
        }
        _UpdateControl();
    }

    #region methods: Utility

    void _UpdateControl() {
        // Only 0, 1 and 2 set the label; any other stored value leaves it unchanged.
        switch(GameSettings.BatteryOption)
        {
        case 0:
            UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990717330), StringTable.Get2(1990707545) }).text 
                = Localization.Get(StringTable.Get2(1990716428));
            break;
        case 1:
            UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990717330), StringTable.Get2(1990707545) }).text 
                = Localization.Get(StringTable.Get2(1990716439));
            break;
        case 2:
            UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990717330), StringTable.Get2(1990707545) }).text 
                = Localization.Get(StringTable.Get2(1990716466));
            break;
        }
    }
    
    /// <summary>
    /// Flips the stored flag, redraws the knob from the new value (inverted when oppsite is true),
    /// then sends the setting.
    /// </summary>
    void _SwitchButton(GameObject go, int notificationType, bool oppsite) {
        if (Player.Current.IsNotificationEnabled(notificationType)) {
            Player.Current.SetNotification(notificationType, false);
        } else {
            Player.Current.SetNotification(notificationType, true);
        }
        if (oppsite) {
            _SwitchButton(go, !Player.Current.IsNotificationEnabled(notificationType));
        } else {
            _SwitchButton(go, Player.Current.IsNotificationEnabled(notificationType));
        }
        Registry130 req = new Registry130();
        ClaimRewardPayload payload = new ClaimRewardPayload();
        // The payload carries the player's full NotificationSetting, not only the flipped kind.
        payload.SetSetting(Player.Current.NotificationSetting);
        req.Send(payload);
    }

    void _SwitchButton(GameObject go, bool isOn) {
        UISprite button = go.GetChild<UISprite>(StringTable.Get2(1990720962));
        // Off uses one sprite with the knob at x = -40, on uses another at x = +40; y and z are
        // kept.
        button.spriteName = !isOn 
            ? StringTable.Get2(1990721003) 
            : StringTable.Get2(1990720988);
        button.transform.localPosition = new Vector3(!isOn ? -40 : 40, 
            button.transform.localPosition.y, 
            button.transform.localPosition.z);
    }

    #endregion

    #region nested types
    private sealed class BatteryToggleScope {
        internal GameObject target;
        internal BatteryOptionControl owner;
    }
    #endregion
}
