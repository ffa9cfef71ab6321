using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

/// <summary>
/// A light-dismiss panel with a title over a board of troop tiles, five to a row. Hidden troops
/// (details withheld) show masked.
/// </summary>
public sealed class TroopDetailPanel : UIDialog
{
	public const int COL_COUNT = 5;

	private List<TroopSlot> _views;

	public TroopDetailPanel()
	{
	}

	protected void _InitializeDialog(string title, Troop[] troops, ICellProvider cells, int lightDismissLayer, int options, Troop[] extra, bool hidden)
	{
		_animation = AnimationType.None;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_lightDismissLayer = lightDismissLayer;
		UISprite frame = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
		frame.GetChild<UILabel>(StringTable.Get2(1990719329)).text = title;
		GameObject board = ReferenceUtil.AddChildComponent(StringTable.Get2(1990660147), frame.gameObject);
		board.transform.localPosition = new Vector3(0, -100, 0);
		_views = new List<TroopSlot>();
		frame.height = 170 + 180 * GetFilledViews(board, _views, troops, cells);
		for (int i = 0; i < _views.Count; i++)
		{
			_views[i].SetMaskActive(hidden);
		}
	}

	/// <summary>
	/// One tile per troop with a positive amount, in rows of five 180 apart; returns the number of
	/// rows, at least one. Example: 7 troops give 2.
	/// </summary>
	public static int GetFilledViews(GameObject board, List<TroopSlot> views, Troop[] troops, ICellProvider cells)
	{
		int count = 0;
		if (troops != null)
		{
			for (int i = 0; i < troops.Length; i++)
			{
				if (troops[i] != null && troops[i].Amount > 0)
				{
					TroopSlot slot = new TroopSlot(board, cells);
					slot.gam(false);
					slot.kfq().width = 160;
					slot.kfq().height = 160;
					slot.gal(troops[i]);
					slot.UIObject.transform.localPosition = new Vector3(100 + 180 * (count % COL_COUNT), -80 - 180 * (count / COL_COUNT), 0);
					views.Add(slot);
					count++;
				}
			}
		}
		return System.Math.Max(1, (count + COL_COUNT - 1) / COL_COUNT);
	}

	protected override void _DestroyDialog()
	{
		if (_views != null)
		{
			for (int i = 0; i < _views.Count; i++)
			{
				_views[i].Dispose();
			}
			_views.Clear();
		}
		base._DestroyDialog();
	}

	public static TroopDetailPanel Create(string title, Troop[] troops, ICellProvider cells, int lightDismissLayer, int options, Troop[] extra, bool hidden)
	{
		return UIDialog.CreateDialog<TroopDetailPanel>(DialogRoot.GetUIRoot(), StringTable.Get2(1990660994), title, troops, cells, lightDismissLayer, options, extra, hidden);
	}
}
