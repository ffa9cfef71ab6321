using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The world map's command panel: shows where the camera looks, in the player's continent's
/// tiles, and opens or closes on a tap; listeners hear each toggle. A tap on the coordinates
/// opens the jump to coordinates.
/// </summary>
public sealed class CommandPanel : UIControl
{
    private readonly Player _player;
    private readonly DisposableEvent _toggled = new DisposableEvent();
    private bool _expanded;

    public CommandPanel(GameObject root, Player player) : base(root)
    {
        _player = player;
        UIObject.GetEventListener().onClick = OnClick;
        UILabel label = UIObject.GetComponentInChildren<UILabel>();
        if (label != null)
            label.gameObject.GetEventListener().onClick = OnCoordinatesClick;
    }

    public GameObject khl()
    {
        return UIObject;
    }

    public bool khk()
    {
        return _expanded;
    }

    public void had(bool expanded)
    {
        if (_expanded != expanded)
        {
            _expanded = expanded;
            _toggled.Invoke(this, EventArgs.Empty);
        }
    }

    public void had(EventHandler handler)
    {
        _toggled.Register(handler);
    }

    public void had(Vector2 gridPosition)
    {
        UILabel label = UIObject.GetComponentInChildren<UILabel>();
        if (label != null && _player.Continent != null)
        {
            Vector2 tile = _player.Continent.ToMapLocation(gridPosition);
            label.text = string.Format("{0}, {1}", (int)tile.x, (int)tile.y);
        }
    }

    /// <summary>
    /// Fits the panel to the width of the view.
    /// </summary>
    public void hae(Vector2 viewSize)
    {
        UIWidget widget = UIObject.GetComponent<UIWidget>();
        if (widget != null)
            widget.width = (int)viewSize.x;
    }

    private void OnClick(GameObject sender)
    {
        had(!_expanded);
    }

    private void OnCoordinatesClick(GameObject sender)
    {
        CoordinateJumpDialog.Show(_player.Continent);
    }
}
