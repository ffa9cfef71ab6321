/*
 * A virtualized list calls Create with a row object whenever it needs a new row. Each factory
 * keeps the callback or flag given to its constructor and hands it to every row it builds, so all
 * rows of one list share it. Taps reach that shared callback from the row types, which are not
 * shown here.
 */
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// Row factories of the guild, member, referral and gift lists: each row reports its taps to the
/// callback given here.
/// </summary>
public sealed class GuildListItemFactory : IVirtualizedItemFactory
{
	private Callback<GuildListItem> _callback;

	public GuildListItemFactory(Callback<GuildListItem> callback) { _callback = callback; }

	public IVirtualizedListItem Create(GameObject gameObject) { return new GuildListItem(gameObject, _callback); }
}

public sealed class ListItemFactory6 : IVirtualizedItemFactory
{
	private Callback<ListItemEventArgs> _callback;

	public ListItemFactory6(Callback<ListItemEventArgs> callback) { _callback = callback; }

	public IVirtualizedListItem Create(GameObject gameObject) { return new MemberListItem(gameObject, _callback); }
}

/// <summary>
/// Unlike the other factories, this one is internal and takes a LordListItem handler rather than a
/// Callback.
/// </summary>
internal sealed class DelegateFactory : IVirtualizedItemFactory
{
	private LordListItem.LordItemHandler _handler;

	public DelegateFactory(LordListItem.LordItemHandler handler) { _handler = handler; }

	public IVirtualizedListItem Create(GameObject gameObject) { return new LordListItem(gameObject, _handler); }
}

public sealed class ViewFactory : IVirtualizedItemFactory
{
	private Callback<GiftListItem> _callback;

	public ViewFactory(Callback<GiftListItem> callback) { _callback = callback; }

	public IVirtualizedListItem Create(GameObject gameObject) { return new GiftListItem(gameObject, _callback); }
}

/// <summary>
/// Rows of a ranking of guild members: name, rank and stat value, framed or not.
/// </summary>
public sealed class ListItemFactory2 : IVirtualizedItemFactory
{
	/// <summary>
	/// Sets whether each row's child Frame is active; every row of one factory gets the same
	/// setting.
	/// </summary>
	private bool _framePanel;

	public ListItemFactory2(bool framePanel) { _framePanel = framePanel; }

	/// <summary>
	/// The row wraps the object returned by ReferenceUtil.AddChildComponent, not the list's object
	/// itself.
	/// </summary>
	public IVirtualizedListItem Create(GameObject gameObject) { return new MemberRow(ReferenceUtil.AddChildComponent("MemberRow", gameObject), _framePanel); }

	private sealed class MemberRow : UIControl, IVirtualizedListItem
	{
		private GuildMember _member;

		public MemberRow(GameObject gameObject, bool framePanel) : base(gameObject)
		{
			// Item is looked up once here and is null when the object has no UIWidget.
			Item = gameObject.GetComponent<UIWidget>();
			gameObject.GetChild("Frame").SetActive(framePanel);
		}

		public UIWidget Item { get; private set; }

		public object Data
		{
			get { return _member; }
			set
			{
				// Data that is not a GuildMember becomes null, and the labels are left as they
				// were.
				_member = value as GuildMember;
				if (_member != null)
				{
					UIObject.GetChild<UILabel>("Name").text = _member.Name;
					UIObject.GetChild<UILabel>("Rank").text = Guild.GetRankName(_member.GuildRank);
					// N0 formats with group separators and no decimals, so 1234567 shows as
					// 1,234,567 in an English culture.
					UIObject.GetChild<UILabel>("Value").text = _member.StatsValue.ToString("N0");
				}
			}
		}

		/// <summary>
		/// Index and Total are only stored here; the row itself does not read them.
		/// </summary>
		public int Index { get; set; }

		public int Total { get; set; }
	}
}
