/*
 * A radial menu button: its kind chooses the prefab its loader shows, its angle is a z rotation,
 * and highlighting scales it to 1.1 times the scale captured at construction.
 */
using Mineria.Data;
using UnityEngine;
using Mineria.GUI;

public sealed class MenuTabButton : UIControl
{
	private RadialMenu.MenuItem _type;
	private bool _combined;
    private Vector3 _defaultScale;

	public MenuTabButton(GameObject parent) :
		 base(StringTable.Get2(1990715154), parent)
	{
        _defaultScale = UIObject.transform.localScale;
	}

	public RadialMenu.MenuItem GetKind()
	{
		return _type;
	}

	public void SetKind(RadialMenu.MenuItem value)
	{
            _type = value;
            var loader = UIObject.GetComponent<UIPrefabLoader>();
			// Kinds with no case here leave the previous prefab in place.
			switch (_type)
			{
			case RadialMenu.MenuItem.REPORT:
				loader.Prefab = StringTable.Get2(1990715199);
				break;
			case RadialMenu.MenuItem.KINGDOM:
				loader.Prefab = StringTable.Get2(1990715096);
				break;
			case RadialMenu.MenuItem.ALLIANCE:
				loader.Prefab = StringTable.Get2(1990715106);
				break;
			case RadialMenu.MenuItem.SETTING:
				loader.Prefab = StringTable.Get2(1990715021);
				break;
			case RadialMenu.MenuItem.HELP:
				loader.Prefab = StringTable.Get2(1990715031);
				break;
			case RadialMenu.MenuItem.FRIENDS:
				loader.Prefab = StringTable.Get2(1990715070);
				break;
			case RadialMenu.MenuItem.RANK:
				loader.Prefab = StringTable.Get2(1990714968);
				break;
			case RadialMenu.MenuItem.ACHIEVEMENT:
				loader.Prefab = StringTable.Get2(1990714991);
				break;
			case RadialMenu.MenuItem.BAG:
				loader.Prefab = StringTable.Get2(1990714892);
				break;
			case RadialMenu.MenuItem.MARK:
				loader.Prefab = StringTable.Get2(1990714898);
				break;
			case RadialMenu.MenuItem.MAIL:
				loader.Prefab = StringTable.Get2(1990714938);
				break;
			case RadialMenu.MenuItem.CHAT:
				loader.Prefab = StringTable.Get2(1990715841);
				break;
			}
	}
    public float GetAngle()
    {
            // Unity reports eulerAngles.z in 0 to 360, so after SetAngle(30) the z reads 330 and
            // this returns -330; results lie in (-360, 0].
            return -UIObject.transform.localRotation.eulerAngles.z;
    }
    public void SetAngle(float value)
    {
            UIObject.transform.localRotation = Quaternion.Euler(0, 0, -value);
    }
	public bool IsHighlighted()
	{
		return _combined;
	}
	public void SetHighlighted(bool value)
	{
			// The scale changes only on a real switch, so repeated calls with the same value do
			// nothing, and scaling from the stored default keeps the factor from compounding.
			if (_combined != value)
			{
				_combined = value;
				UIObject.transform.localScale = !_combined ? _defaultScale : _defaultScale * 1.1f;
			}
	}
}
