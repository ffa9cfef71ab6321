using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;

/// <summary>
/// A row of tab buttons under a root object. A list set with a parent key opens below the list
/// that holds that key, and Back returns to it. Selecting an entry, by tap or by key, tells the
/// selection handlers; SetSelection only shows an entry as selected.
/// </summary>
public class ItemGrid : DisposableObject
{
	public delegate void ItemGridCallback(ItemGrid sender, ListItem item, bool selected);

	private sealed class Page
	{
		internal string parent;
		internal ListItem[] items;
	}

	private GameObject _root;
	private List<Page> _history = new List<Page>();
	private List<GameObject> _buttons = new List<GameObject>();
	private ListItem _selected;
	private ItemGridCallback _onSelected;
	private EventHandler _onViewportMoved;

	public ItemGrid(GameObject root)
	{
		_root = root;
	}

	public GameObject GetRoot() { return _root; }

	public GameObject GetBackground()
	{
		GameObject background = _root.FindChildByName(BackgroundName);
		return (background != null) ? background : _root;
	}

	public void SetItemSelectedHandler(ItemGridCallback handler) { _onSelected = handler; }
	public void SetSelectionCallback(ItemGridCallback handler) { _onSelected = handler; }
	public void AddSelectionHandler(ItemGridCallback handler) { _onSelected += handler; }
	public void AddViewportMovedHandler(EventHandler handler) { _onViewportMoved += handler; }

	/// <summary>
	/// With a parent key the list opens over the current one; without, it replaces the history.
	/// </summary>
	public void SetPages(string parent, ListItem[] items)
	{
		if (parent == null)
		{
			_history.Clear();
		}
		_history.Add(new Page { parent = parent, items = items });
		_Show();
	}

	public void Create(string parent, ListItem[] items) { SetPages(parent, items); }
	public void SetList(string parent, ListItem[] items) { SetPages(parent, items); }

	public int GetCount()
	{
		return (_history.Count > 0) ? _Current.items.Length : 0;
	}

	public int GetHistoryCount()
	{
		return _history.Count;
	}

	/// <summary>
	/// Returns to the list before and selects the entry that opened the one left.
	/// </summary>
	public void Back()
	{
		if (_history.Count > 1)
		{
			string parent = _Current.parent;
			_history.RemoveAt(_history.Count - 1);
			_Show();
			SelectPage(parent);
		}
	}

	public ListItem Find(string key)
	{
		return (_history.Count > 0) ? Array.Find(_Current.items, i => i.Key == key) : null;
	}

	public ListItem GetList(string key) { return Find(key); }

	/// <summary>
	/// Shows the entry's changed caption, icon and badge.
	/// </summary>
	public void SetPage(ListItem item)
	{
		int index = Array.IndexOf(_Current.items, item);
		if (index >= 0)
		{
			_Fill(_buttons[index], item);
		}
	}

	public void SetList(ListItem item) { SetPage(item); }

	public void SelectPage(string key)
	{
		ListItem item = Find(key);
		if (item != null)
		{
			_Select(item);
		}
	}

	/// <summary>
	/// Shows the entry as selected without telling the selection handlers, which call it.
	/// </summary>
	public void SetSelection(string key)
	{
		ListItem item = Find(key);
		if (item != null)
		{
			_Mark(item);
		}
	}

	public void SetSelected(string key) { SelectPage(key); }
	public void ChangeSelection(string key) { SelectPage(key); }

	/// <summary>
	/// Selects the entry after the selected one, the first after the last.
	/// </summary>
	public void ChangeSelection()
	{
		if (GetCount() > 0)
		{
			int index = Array.IndexOf(_Current.items, _selected);
			_Select(_Current.items[(index + 1) % _Current.items.Length]);
		}
	}

	private Page _Current
	{
		get { return _history[_history.Count - 1]; }
	}

	private void _Select(ListItem item)
	{
		_Mark(item);
		if (_onSelected != null)
		{
			_onSelected(this, item, true);
		}
	}

	private void _Mark(ListItem item)
	{
		_selected = item;
		for (int i = 0; i < _buttons.Count; i++)
		{
			GameObject mark = _buttons[i].FindChildByName(SelectedName);
			if (mark != null)
			{
				mark.SetActive(_Current.items[i] == item);
			}
		}
	}

	private void _Show()
	{
		_Clear();
		ListItem[] items = _Current.items;
		float x = 0f;
		for (int i = 0; i < items.Length; i++)
		{
			GameObject button = ReferenceUtil.AddChildComponent(ButtonPrefab, _root);
			ListItem item = items[i];
			_Fill(button, item);
			button.GetEventListener().onClick = delegate(GameObject go) { _Select(item); };
			UIWidget widget = button.GetComponent<UIWidget>();
			float width = (widget != null) ? widget.width : item.Size.x;
			button.transform.localPosition = new Vector3(x + width / 2f, 0f, 0f);
			x += width;
			_buttons.Add(button);
		}
		// The row is centred on the root.
		for (int i = 0; i < _buttons.Count; i++)
		{
			_buttons[i].transform.localPosition -= new Vector3(x / 2f, 0f, 0f);
		}
		_selected = null;
		if (_onViewportMoved != null)
		{
			_onViewportMoved(this, EventArgs.Empty);
		}
	}

	private static void _Fill(GameObject button, ListItem item)
	{
		UILabel label = button.FindChildComponentByName<UILabel>(LabelName);
		if (label != null)
		{
			label.text = item.Text;
		}
		UISprite icon = button.FindChildComponentByName<UISprite>(IconName);
		if (icon != null)
		{
			icon.spriteName = item.SpriteName;
			icon.width = (int)item.Size.x;
			icon.height = (int)item.Size.y;
		}
		UILabel badge = button.FindChildComponentByName<UILabel>(BadgeName);
		if (badge != null)
		{
			badge.text = item.Count.ToString();
			badge.gameObject.SetActive(item.Count > 0);
		}
		GameObject arrow = button.FindChildByName(ArrowName);
		if (arrow != null)
		{
			arrow.SetActive(item.flag);
		}
	}

	private void _Clear()
	{
		for (int i = 0; i < _buttons.Count; i++)
		{
			UnityEngine.Object.Destroy(_buttons[i]);
		}
		_buttons.Clear();
	}

	protected override void _DisposeInternal()
	{
		_Clear();
		_onSelected = null;
		_onViewportMoved = null;
	}

	private const string ButtonPrefab = "ItemGridButton";
	private const string BackgroundName = "Background";
	private const string SelectedName = "Selected";
	private const string LabelName = "Label";
	private const string IconName = "Icon";
	private const string BadgeName = "Badge";
	private const string ArrowName = "Arrow";
}
