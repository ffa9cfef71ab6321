using System.ComponentModel;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The scene header about a city's owner: their name, level and power, named as on the lord card
/// and the map's lord panel, and the alert shown while armies march on the player. The labels
/// follow the owner's changes until the panel is disposed.
/// </summary>
public sealed class OwnerPanel : UIControl
{
    private readonly GameObject _invasionAlert;
    private Player _owner;

    public OwnerPanel(Player owner, GameObject root) : base(root)
    {
        _owner = owner;
        _owner.PropertyChanged += OnOwnerPropertyChanged;
        Refresh();
        _invasionAlert = UIObject.GetChild("InvasionAlert");
        if (_invasionAlert == null)
        {
            _invasionAlert = new GameObject("InvasionAlert");
            _invasionAlert.transform.parent = UIObject.transform;
        }
    }

    public GameObject GetInvasionAlert()
    {
        return _invasionAlert;
    }

    private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        Refresh();
    }

    /// <summary>
    /// A scene whose header lacks one of the labels leaves that one out.
    /// </summary>
    private void Refresh()
    {
        SetText(_owner.Name, StringTable.Get2(1990711913));
        SetText(_owner.Level.ToString(), StringTable.Get2(1990711907), StringTable.Get2(1990700645));
        SetText(Player.kks(_owner.Power), "_PowerRanking", StringTable.Get2(1990711622));
    }

    private void SetText(string text, params object[] path)
    {
        UILabel label = UIObject.GetChild<UILabel>(path);
        if (label != null)
        {
            label.text = text;
        }
    }

    protected override void _DisposeInternal()
    {
        _owner.PropertyChanged -= OnOwnerPropertyChanged;
        base._DisposeInternal();
    }
}
