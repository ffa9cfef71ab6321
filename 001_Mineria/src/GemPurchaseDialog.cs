/*
 * Builds a one-button dialog for a building; on confirm it spends through Player.Current.ieg(87,
 * 1) and then asks the building's Parent to BuyConstruction, or shows the not-enough-gem error
 * when that call returns false. Player.Current.kkj(87) picks the button text and, when it is zero,
 * also puts the item 87 price on the button. The dialog closes after confirm either way.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;

public sealed class GemPurchaseDialog : DialogBase3
{
    private int _FastType = 0;
    private Building _Target;
    private DialogHandle _dialog;

    /// <summary>
    /// Created on the first initialization and then shared by every instance; it sets the button's
    /// sprite.
    /// </summary>
    private static Callback<GameObject> _UpdateFunc;

    public GemPurchaseDialog() : base()
    {
    }

    protected void _InitializeDialog(Rect rect, Building target)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
		_animation = AnimationType.Expand;

        _Target = target;
		_FastType = Player.Current.kkj(87);
        GameObject dialogObject = DialogObject;
        var button = new DialogBase3.DialogButton();
        button.dut = (_FastType != 0) ? StringTable.Get2(1990658885) : StringTable.Get2(1990658978);
        if (_UpdateFunc == null)
            _UpdateFunc = new Callback<GameObject>(_UpdateFreeButton);
        button.duw = _UpdateFunc;
        button.duv = delegate { _onConfirmed(); };
        var gos = DialogBase3.dum(dialogObject, new DialogBase3.DialogButton[] { button });

		if (_FastType == 0)
        {
            // Formatted with group separators under the current culture, e.g. 12500 becomes
            // "12,500".
            MineriaExtensions.GetChild<UILabel>(gos[0], "icon").text = ItemDatabase.Current.ejw(87).Price.ToString("#,0");
        }

        dum(Localization.Get("excess_title"));

        _dialog = new DialogHandle(this.dum(rect, gos, 18.0f, 12.0f, 20.0f, 6.0f, DialogBase3.ButtonLayout.Default));
    }

    private void _onConfirmed()
    {
		if (Player.Current.ieg(87, 1))
        {
			_Target.Parent.BuyConstruction(_Target);
		}
        else
        {
			MessageBox.brv(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
		}
        CloseDialog();
    }

    protected override void _DestroyDialog()
    {
        if (_dialog != null)
        {
            // The handle is closed before the base teardown and then nulled, so a second destroy
            // skips it.
            _dialog.CloseDialog();
            _dialog = null;
        }
        base._DestroyDialog();
    }

    public static GemPurchaseDialog Create(Rect rect, Building target)
    {
        return UIDialog.CreateDialog<GemPurchaseDialog>(DialogRoot.kiu(), StringTable.Get2(1990660116), rect, target);
    }

    private static void _UpdateFreeButton(GameObject obj)
    {
        obj.GetComponent<UISprite>().spriteName = StringTable.Get2(1990706702);
    }
}
