/*
 * Lays out one achievement list item for each entry of ReferralState.Current.AvailableRewards down
 * a widget and grows the widget to fit; Build disposes the previous items first.
 */
using Mineria.Data;
using UnityEngine;
using SH.Model;

internal sealed class RewardListView : DisposableObject
{
    private UIWidget _widget;
    private achievement_achievementListItem[] _icons;

    public RewardListView(UIWidget widget)
    {
        _widget = widget;
    }

    public UIWidget GetHost()
    {
        return _widget;
    }

    public void Build()
    {
        Clear();

        var achievements = ReferralState.Current.AvailableRewards;

        _icons = new achievement_achievementListItem[achievements.Length];

        // Items stack downward from -100, each centred on its own height: heights 80 then 60 give
        // centres at -140 and -210, y ends at -240 and the widget height becomes 270.
        int y = -100;


        for (int i = 0; i < achievements.Length; i++)
        {
            _icons[i] = new achievement_achievementListItem(_widget.gameObject);
            _icons[i].ContentControl.width = _widget.width;
            _icons[i].SetData(achievements[i]);
            _icons[i].UIObject.transform.localPosition = new Vector3(0, y - _icons[i].ContentControl.height / 2, 0);
            y -= _icons[i].ContentControl.height;
        }

        // With no rewards y stays at -100, so the height becomes 130.
        _widget.height = -y + 30;
        UiRefresh.ResetAnchorsRecursive(_widget.gameObject);
    }

    private void Clear()
    {
        if(_icons != null)
        {
            for (int i = 0; i < _icons.Length; i++)
                _icons[i].Dispose();
            _icons = null;
        }
    }

    protected override void _DisposeInternal()
    {
        Clear();
     }
}
