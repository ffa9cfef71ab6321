/*
 * Builds a tap-to-dismiss dialog that lists one row per rank level, each row showing that rank's
 * name and icon. CreateChoice passes the levels and a starting index to UIDialog.CreateDialog.
 * _InitializeDialog sizes the background from the row count, stacks the rows top-down inside a
 * scroll view, and scrolls so the preselected row is visible. Each row gets its own
 * ChoiceItemContext that holds the dialog and the row index, and its OnItemClick is bound to that
 * row's click. The starting index is kept in selectedIndex and read back through GetSelectedIndex.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed partial class ChoiceDialog : UIDialog
{
	public int GetSelectedIndex()
	{
		return this.selectedIndex;
	}

	protected void _InitializeDialog(int[] levels, int level)
	{
		int itemWidth = 560;
		int itemHeight = 128;
		this._backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		this._position = UIDialog.DefaultPosition.Upper;
		// level is used as an index into levels, not as a rank value; the loop below compares it
		// with i.
		this.selectedIndex = level;
		UISprite background = MineriaExtensions.GetChild<UISprite>(base.DialogObject, StringTable.Get2(1990709959));
		background.width = itemWidth + 10;
		// The height is rows × 128 plus 128 for the header, capped at the UI height minus 160. For
		// example, 5 levels give 768, and a UI height of 700 caps this at 540.
		background.height = (int)Math.Min(StorageHelper.GetUiSize().y - 160f, (float)(itemHeight * levels.Length + 128));
		MineriaExtensions.GetChild<UILabel>(background, new object[]{StringTable.Get2(1990699542)}).text = Localization.Get(StringTable.Get2(1990669732));
		// The space left for rows once the 128-pixel header is taken away.
		int height = background.height - 128;
		UIScrollView scrollView = MineriaExtensions.GetChild<UIScrollView>(base.DialogObject, StringTable.Get2(1990712750));
		for (int i = 0; i < levels.Length; i++)
		{
			ChoiceDialog.ChoiceItemContext context = new ChoiceDialog.ChoiceItemContext();
			context.owner = this;
			GameObject item = ReferenceUtil.AddChildComponent(StringTable.Get2(1990669749), scrollView.gameObject);
			// Rows are centered from the top down. The first row sits at height/2 − 64 and each
			// later row is 128 lower. With height 640 the rows land at 256, 128, 0 and so on.
			item.transform.localPosition = new UnityEngine.Vector3(-2f, (float)(height / 2 - itemHeight / 2 - itemHeight * i), 0f);
			MineriaExtensions.GetChild<UILabel>(item, StringTable.Get2(1990699542)).text = Guild.GetRankName(levels[i]);
			MineriaExtensions.GetChild<UISprite>(item, StringTable.Get2(1990712304)).spriteName = Guild.GetRankKey(levels[i]);
			// The already-chosen row's button is disabled, so that row cannot be tapped.
			if (i == this.selectedIndex)
			{
				item.GetComponent<UIButton>().isEnabled = false;
			}
			UIWidget component = item.GetComponent<UIWidget>();
			if (component != null)
			{
				component.width = itemWidth;
				component.height = itemHeight;
			}
			context.index = i;
			MineriaExtensions.GetEventListener(item).onClick = new UIEventListener.VoidDelegate(context.OnItemClick);
		}
		// The view scrolls when the selected row starts below the visible height, moving just
		// enough to bring that row's bottom edge into view. For example, index 6 with height 540
		// gives 768 > 540, so the move is 128 × 7 − 540 = 356.
		if (itemHeight * this.selectedIndex > height)
		{
			scrollView.MoveRelative(new UnityEngine.Vector3(0f, (float)(itemHeight * (this.selectedIndex + 1) - height), 0f));
		}
	}

	public static ChoiceDialog CreateChoice(int[] levels, int level)
	{
		return UIDialog.CreateDialog<ChoiceDialog>(DialogRoot.kiu(), StringTable.Get2(1990669672), levels, level);
	}

	private int selectedIndex;

	private sealed partial class ChoiceItemContext
	{
		internal int index;

		internal ChoiceDialog owner;
	}
}
