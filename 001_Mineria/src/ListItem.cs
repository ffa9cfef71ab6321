using UnityEngine;

/// <summary>
/// One entry of an ItemGrid: its key, caption, icon sprite and size, badge count, and whether it
/// opens a further list. Users set them under the names they know them by.
/// </summary>
public class ListItem
{
	public string Key;
	public string Text;
	public string SpriteName;
	public Vector2 Size;
	public int Count;
	public bool flag;

	public string pageName { get { return Key; } set { Key = value; } }
	public string Id { get { return Key; } set { Key = value; } }
	public string title { get { return Text; } set { Text = value; } }
	public string Name { get { return Text; } set { Text = value; } }
	public string iconName { get { return SpriteName; } set { SpriteName = value; } }
	public string Icon { get { return SpriteName; } set { SpriteName = value; } }
	public Vector2 iconSize { get { return Size; } set { Size = value; } }
	public Vector2 IconSize { get { return Size; } set { Size = value; } }
	public int pageData { get { return Count; } set { Count = value; } }
}
