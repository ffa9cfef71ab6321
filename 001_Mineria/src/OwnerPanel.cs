using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The scene header about a city's owner: their name and the alert shown while armies march
/// on the player.
/// </summary>
public sealed class OwnerPanel : UIControl
{
    private readonly GameObject _invasionAlert;

    public OwnerPanel(Player owner, GameObject root) : base(root)
    {
        UILabel name = UIObject.GetComponentInChildren<UILabel>();
        if (name != null)
            name.text = owner.Name;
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
}
