using UnityEngine;
using Mineria.GUI;

/// <summary>
/// A menu tile: a caption, a prefab picture loaded by the tile's UIPrefabLoader, a count badge and
/// a small icon.
/// </summary>
public class ListItemControl : UIControl
{
	/// <summary>
	/// A child shown only while it has something to show.
	/// </summary>
	public sealed class Decoration
	{
		private GameObject _object;

		internal Decoration(GameObject obj)
		{
			_object = obj;
		}

		public void SetCount(int count)
		{
			if (_object != null)
			{
				_object.GetComponentInChildren<UILabel>().text = count.ToString();
				_object.SetActive(count > 0);
			}
		}

		public void btr(int count)
		{
			SetCount(count);
		}

		public void SetSprite(string spriteName)
		{
			if (_object != null)
			{
				_object.GetComponentInChildren<UISprite>().spriteName = spriteName;
				_object.SetActive(!string.IsNullOrEmpty(spriteName));
			}
		}
	}

	public ListItemControl(GameObject parent) : base(PrefabName, parent)
	{
		Badge = new Decoration(UIObject.FindChildByName("Badge"));
		Icon = new Decoration(UIObject.FindChildByName("Icon"));
	}

	public Decoration Badge { get; private set; }
	public Decoration Icon { get; private set; }

	public Decoration fha
	{
		get { return Badge; }
	}

	public void SetText(string text)
	{
		UIObject.FindChildComponentByName<UILabel>("Label").text = text;
	}

	/// <summary>
	/// The picture is a prefab path handed to the tile's loader.
	/// </summary>
	public void SetIcon(string prefab)
	{
		UIObject.GetComponent<UIPrefabLoader>().Prefab = prefab;
	}

	public void gce(string text) { SetText(text); }
	public void SetLabel(string text) { SetText(text); }
	public void gcf(string prefab) { SetIcon(prefab); }
	public void SetSpriteName(string prefab) { SetIcon(prefab); }

	private const string PrefabName = "ListItemControl";
}
