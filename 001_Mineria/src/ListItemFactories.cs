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
