/*
 * Wraps one card object. Two slot views and a guild badge view are built from its children in the
 * constructor, while the name, level, badge, status and footer getters look up their child again
 * on each call. The selection range is only stored and returned here. Disposal destroys the badge
 * view before the base disposal runs.
 */
using UnityEngine;

public sealed class LordCardView : LabeledControl
{
	public EffectIconView				GuildBadge;
	private SlotView[]					_slots;
	private RecordRange					_selection;

	public LordCardView(GameObject o_object) : base(StringTable.Get2(1990711978), o_object)
	{
		_slots			= new SlotView[2];
		_slots[0]		= new SlotView(UIObject.GetChild(StringTable.Get2(1990711881)));
		_slots[1]		= new SlotView(UIObject.GetChild(StringTable.Get2(1990711897)));
		GuildBadge		= new EffectIconView(UIObject.GetChild(StringTable.Get2(1990712244)));
	}

	public RecordRange GetSelection()
	{
		return (_selection);
	}

	public void SetSelection(RecordRange o_selection)
	{
		_selection		= o_selection;
	}

	public SlotView[] GetSlots()
	{
		return (_slots);
	}

	public UILabel GetNameLabel()
	{
		return (UIObject.GetChild<UILabel>(StringTable.Get2(1990711913)));
	}

	public UILabel GetLevelLabel()
	{
		return (UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990711907), StringTable.Get2(1990700645) }));
	}

	public UISprite GetBadgeSprite()
	{
		return (UIObject.GetChild<UISprite>(StringTable.Get2(1990711907)));
	}

	public UILabel GetStatusLabel()
	{
		return (UIObject.GetChild<UILabel>(new object[] { StringTable.Get2(1990702965), StringTable.Get2(1990700645) }));
	}

	public GameObject GetFooterObject()
	{
		return (UIObject.GetChild(StringTable.Get2(1990711622)));
	}

	protected override void _DisposeInternal()
	{
		ReferenceUtil.DestroyAndClear(ref GuildBadge);
		base._DisposeInternal();
	}
}
