/*
 * Holds named child parts of a referral widget, looked up once in the constructor, and lays them
 * out in Refresh according to the player's level and referral state. Refresh hides the widget
 * first and shows it again only in one of four layouts: referred with a joining reward, referred
 * device, not referred, or above the referral level limit. The two notice layouts appear only
 * while their PlayerPrefs int is 0, and they store that key in _pendingPrefKey for
 * GetPendingPrefKey.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

internal sealed class ReferralWidgetParts : DisposableObject
{
    private UIWidget _widget;
    private GameObject _rewardRow;
    private GameObject _rewardIcon;
    private GameObject _deviceNotice;
    private UIInput _input;
    private string _pendingPrefKey;
    private UILabel _infoLabel;
    private UILocalize _titleLocalize;

    public ReferralWidgetParts(UIWidget widget)
    {
        _widget = widget;
        _titleLocalize = MineriaExtensions.GetChild<UILocalize>(widget, new object[] { StringTable.Get2(1990699686), StringTable.Get2(1990721180) });
        _infoLabel = MineriaExtensions.GetChild<UILabel>(widget, new object[] { StringTable.Get2(1990699686), StringTable.Get2(1990712101) });
        _input = MineriaExtensions.GetChild<UIInput>(widget, new object[] { StringTable.Get2(1990721185) });
        _rewardRow = MineriaExtensions.GetChild(widget, new object[] { StringTable.Get2(1990721212) });
        _rewardIcon = MineriaExtensions.GetChild(widget, new object[] { StringTable.Get2(1990712304) });
        _deviceNotice = MineriaExtensions.GetChild(widget, new object[] { StringTable.Get2(1990721096) });
    }

    public UIWidget GetWidget()
    {
        return _widget;
    }

    public GameObject GetRewardRow()
    {
        return _rewardRow;
    }

    public GameObject GetRewardIcon()
    {
        return _rewardIcon;
    }

    public GameObject GetDeviceNotice()
    {
        return _deviceNotice;
    }

    public string GetInputValue()
    {
        return _input.value;
    }

    public string GetPendingPrefKey()
    {
        return _pendingPrefKey;
    }

    protected override void _DisposeInternal()
    {
    }

    public void Refresh()
    {
        // Starting hidden means any case that matches no layout, such as a referred player without
        // a joining reward, leaves the widget off.
        _widget.gameObject.SetActive(false);
        // Players at or below ReferralMaxLevel see referral content; above it, only the one-time
        // notice can appear.
        if (Player.Current.Level <= GameConfig.Current.ReferralMaxLevel)
        {
            if (Player.Current.IsReferred)
            {
                GiftData reward = Player.Current.Gifts.JoiningReward;
                if (reward != null)
                {
                    _widget.gameObject.SetActive(true);
                    // Reward layout: the icon and reward row are shown, and the input and info
                    // label are hidden.
                    _rewardIcon.SetActive(true);
                    _input.gameObject.SetActive(false);
                    _rewardRow.SetActive(true);
                    _infoLabel.gameObject.SetActive(false);
                    _rewardIcon.GetComponent<UIPrefabLoader>().Prefab = reward.Prefab;
                    _titleLocalize.enabled = true;
                    _titleLocalize.key = StringTable.Get2(1990721089);
                    _titleLocalize.SendMessage(StringTable.Get2(1990712910));
                    // Height spans from the icon's y to 300, e.g. an icon at -150 gives 450.
                    _rewardRow.transform.localPosition = new Vector3(0f, -480f, 0f);
                    MineriaExtensions.GetChild<UILocalize>(_rewardRow, StringTable.Get2(1990699542)).key = StringTable.Get2(1990721131);
                    MineriaExtensions.GetChild<UILocalize>(_rewardRow, StringTable.Get2(1990699542)).SendMessage(StringTable.Get2(1990712910));
                    _widget.height = (int)Mathf.Abs(_rewardIcon.transform.localPosition.y - 300f);
                }
            }
            else if (Player.Current.IsReferredDevice)
            {
                // A nonzero value under this key keeps the device notice hidden.
                if (PlayerPrefs.GetInt(StringTable.Get2(1990721037), 0) == 0)
                {
                    // The device layout shows only the title, in the highlight colour, and the
                    // device notice, at a fixed height of 400.
                    _widget.gameObject.SetActive(true);
                    _rewardIcon.SetActive(false);
                    _input.gameObject.SetActive(false);
                    _rewardRow.SetActive(false);
                    _infoLabel.gameObject.SetActive(false);
                    _titleLocalize.enabled = true;
                    _titleLocalize.key = StringTable.Get2(1990721087);
                    _titleLocalize.SendMessage(StringTable.Get2(1990712910));
                    _titleLocalize.GetComponent<UILabel>().color = DialogRoot.GetHighlightColor();
                    _pendingPrefKey = StringTable.Get2(1990721037);
                    _deviceNotice.SetActive(true);
                    _widget.height = 400;
                }
            }
            else
            {
                _widget.gameObject.SetActive(true);
                _rewardIcon.SetActive(false);
                _input.gameObject.SetActive(true);
                _rewardRow.SetActive(true);
                _infoLabel.gameObject.SetActive(true);
                // The info text is 300 narrower than the widget and is filled in with the level
                // limit.
                _infoLabel.width = _widget.width - 300;
                _infoLabel.text = TimeFormatter.FormatLocalized(StringTable.Get2(1990713811), new object[] { GameConfig.Current.ReferralMaxLevel });
                _titleLocalize.enabled = true;
                _titleLocalize.key = StringTable.Get2(1990713843);
                _titleLocalize.SendMessage(StringTable.Get2(1990712910));
                _rewardRow.transform.localPosition = new Vector3(0f, -400f, 0f);
                MineriaExtensions.GetChild<UILocalize>(_rewardRow, StringTable.Get2(1990699542)).key = StringTable.Get2(1990713756);
                MineriaExtensions.GetChild<UILocalize>(_rewardRow, StringTable.Get2(1990699542)).SendMessage(StringTable.Get2(1990712910));
                // Height follows the label's bottom edge plus margins, e.g. label y -200 with
                // printed height 100 gives |-340| + 20 = 360.
                _widget.height = (int)Mathf.Abs(_infoLabel.transform.localPosition.y - _infoLabel.printedSize.y - 40f) + 20;
            }
        }
        else if (PlayerPrefs.GetInt(StringTable.Get2(1990713760), 0) == 0)
        {
            _widget.gameObject.SetActive(true);
            _rewardIcon.SetActive(false);
            _input.gameObject.SetActive(false);
            _rewardRow.SetActive(false);
            _infoLabel.gameObject.SetActive(false);
            // UILocalize is disabled so it does not replace the text written directly to its label
            // with a localized key.
            _titleLocalize.enabled = false;
            _titleLocalize.GetComponent<UILabel>().text = TimeFormatter.FormatLocalized(StringTable.Get2(1990713811), new object[] { GameConfig.Current.ReferralMaxLevel });
            _titleLocalize.GetComponent<UILabel>().color = DialogRoot.GetHighlightColor();
            _pendingPrefKey = StringTable.Get2(1990713760);
            _deviceNotice.SetActive(true);
            _widget.height = 400;
        }

        // Anchors are reset only when a layout was shown, so a hidden widget is left untouched.
        if (_widget.gameObject.activeSelf)
        {
            UiRefresh.ResetAnchorsRecursive(_widget.gameObject);
        }
    }
}
