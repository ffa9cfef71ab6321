/*
 * Dialog for editing a badge style through three horizontal scroll lists: shapes, colors and
 * symbols. _InitializeDialog fills each list from GameData.Current, one item every 200 units along
 * x. Each item gets a small context object holding the owner and an index for its click handler.
 * The int argument is unpacked into result and current: current holds the working choice the
 * cursors and preview follow, and OnCloseClicked copies current into result, which GetResult
 * returns.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;

public sealed partial class SymbolPickerDialog : UIDialog
{
	/// <summary>
	/// Each cursor's x is set to 200 times the chosen item's position in its list.
	/// </summary>
	GameObject shapeCursor;
	GameObject colorCursor;
	GameObject symbolCursor;
	/// <summary>
	/// Holds the unpacked starting style until the close button commits current into it.
	/// </summary>
	BadgeStyle result;
	BadgeStyle current;
	DualLayerPrefabView preview;

	public BadgeStyle GetResult()
	{
		return this.result;
	}

	protected void _InitializeDialog(int tab)
	{
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		this.shapeCursor = this.DialogObject.GetChild(StringTable.Get2(1990658743), StringTable.Get2(1990705922));
		this.colorCursor = this.DialogObject.GetChild(StringTable.Get2(1990658627), StringTable.Get2(1990705922));
		this.symbolCursor = this.DialogObject.GetChild(StringTable.Get2(1990658655), StringTable.Get2(1990705922));
		this.preview = new DualLayerPrefabView(this.DialogObject.GetChild(StringTable.Get2(1990707082)));

		UIScrollView scrollView = this.DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990658743), 
				StringTable.Get2(1990712750));

		// The counter is a byte, so the loop ends only for lists of at most 255 entries.
		for (byte index = 0; index < GameData.Current.dat.Length; index++)
		{
			ShapeItemContext handler = new ShapeItemContext();

			handler.owner = this;

			GameObject bgInstance = ReferenceUtil.AddChildComponent(StringTable.Get2(1990658668), scrollView.gameObject);

			bgInstance.GetComponent<UIDragScrollView>().scrollView = scrollView;

			// Shape item n sits at x = 200n on the row at y = 192; colors use y = -68 and symbols
			// y = -324.
			bgInstance.transform.localPosition = new Vector3(200 * index, 192, 0);

			UIPrefabLoader uiLoader = bgInstance.GetComponent<UIPrefabLoader>();

			uiLoader.Prefab = GameData.Current.dat[index];

			handler.index = index;

			bgInstance.GetEventListener().onClick = handler.OnShapeClicked;
		}

		// The content widget spans every item plus 80; for example, 5 shapes give 200 * 5 + 80 =
		// 1080.
		scrollView.GetChild<UIWidget>(StringTable.Get2(1990660931)).width = 200 * GameData.Current.dat.Length + 80;

		scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990658655), StringTable.Get2(1990712750));

		for (byte index = 0; index < GameData.Current.SymbolsArray.Length; index++)
		{
			SymbolItemContext handler = new SymbolItemContext();

			handler.owner = this;

			GameObject bgInstance = ReferenceUtil.AddChildComponent(StringTable.Get2(1990658668), scrollView.gameObject);

			bgInstance.GetComponent<UIDragScrollView>().scrollView = scrollView;

			bgInstance.transform.localPosition = new Vector3(200 * index, -324, 0);

			UIPrefabLoader uiLoader = bgInstance.GetComponent<UIPrefabLoader>();

			uiLoader.Prefab = GameData.Current.SymbolsArray[index].axd;

			UISprite uiSprite = bgInstance.GetComponent<UISprite>(); 
			uiSprite.width = 176;
			uiSprite.height = 176;

			// Symbols keep the entry's axe value, not the array position, so UpdateCursors must
			// search for the position.
			handler.symbolIndex = GameData.Current.SymbolsArray[index].axe;

			bgInstance.GetEventListener().onClick = handler.OnSymbolClicked;
		}

		scrollView.GetChild<UIWidget>(StringTable.Get2(1990660931)).width = 200 * GameData.Current.dau.Length + 80;

		scrollView = this.DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990658627),
				StringTable.Get2(1990712750));

		for (byte index = 0; index < GameData.Current.dav.Length; index++)
		{
			ColorItemContext handler = new ColorItemContext();

			handler.owner = this;

			GameObject bgInstance = ReferenceUtil.AddChildComponent(StringTable.Get2(1990658668), scrollView.gameObject);

			bgInstance.GetComponent<UIDragScrollView>().scrollView = scrollView;

			bgInstance.transform.localPosition = new Vector3(200 * index, -68, 0);

			UISprite uiSprite = bgInstance.GetComponent<UISprite>(); 
			
			uiSprite.spriteName = StringTable.Get2(1990658677);
			uiSprite.width = 128;
			uiSprite.height = 128;
			// The four dav fields feed Color32 in r, g, b, a order; each cast to byte keeps only
			// the low 8 bits.
			uiSprite.color = new Color32((byte)GameData.Current.dav[index].iko, (byte)GameData.Current.dav[index].ikp, 
                    (byte)GameData.Current.dav[index].ikq, (byte)GameData.Current.dav[index].ikn);

			// Colors, like shapes, keep the array position as their index.
			handler.colorIndex = index;

			bgInstance.GetEventListener().onClick = handler.OnColorClicked;
		}

		scrollView.GetChild<UIWidget>(StringTable.Get2(1990660931)).width = 200 * GameData.Current.dav.Length + 80;

		// Unpacking twice gives result and current separate values, so edits to current leave
		// result unchanged until close.
		this.result = BadgeStyle.Unpack(tab);
		this.current = BadgeStyle.Unpack(tab);

		// Must run after the cursors and preview are assigned above.
		this.UpdateCursors();

		this.DialogObject.GetEventListener(StringTable.Get2(1990658566)).onClick = this.OnCloseClicked;
	}

	private void UpdateCursors()
	{
		Vector3 cursorPosition = this.shapeCursor.transform.localPosition;
		cursorPosition.x = 200 * this.current.ShapeIndex;
		this.shapeCursor.transform.localPosition = cursorPosition;

		cursorPosition = this.colorCursor.transform.localPosition;
		cursorPosition.x = 200 * this.current.ColorIndex;
		this.colorCursor.transform.localPosition = cursorPosition;

		cursorPosition = this.symbolCursor.transform.localPosition;
		// A linear search with no break, so the last match wins; with no match, the symbol cursor
		// keeps its current x.
		for (int index = 0; index < GameData.Current.SymbolsArray.Length; index++)
		{
			if (GameData.Current.SymbolsArray[index].axe == this.current.SymbolIndex)
			{
				cursorPosition.x = 200 * index;
			}
		}
		this.symbolCursor.transform.localPosition = cursorPosition;

		this.preview.SetStyle(this.current);
	}

	public static SymbolPickerDialog Show(int tab)
	{
		return UIDialog.CreateDialog<SymbolPickerDialog>(DialogRoot.kiu(), StringTable.Get2(1990658580), tab);
	}

	private void OnCloseClicked(GameObject obj)
	{
		// OnCloseClicked is the only method here that writes current into result.
		this.result = this.current;		
		
		this.CloseDialog();
	}

	private sealed partial class ShapeItemContext
	{
		/// <summary>
		/// Array position in the shape list.
		/// </summary>
		internal byte index;
		internal SymbolPickerDialog owner;

		public ShapeItemContext() { }
	}

	private sealed partial class SymbolItemContext
	{
		/// <summary>
		/// The symbol entry's axe value, compared against SymbolIndex.
		/// </summary>
		internal byte symbolIndex;
		internal SymbolPickerDialog owner;

		public SymbolItemContext() { }
	}

	private sealed partial class ColorItemContext
	{
		/// <summary>
		/// Array position in the color list.
		/// </summary>
		internal byte colorIndex;
		internal SymbolPickerDialog owner;

		public ColorItemContext() { }
	}
}
