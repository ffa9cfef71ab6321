/*
 * Shows a light-dismiss dialog with continent, X and Y inputs, with the continent field prefilled
 * from the passed Continent's c value. On OK, it sends the army to the first non-system continent
 * config whose c matches the parsed continent, or shows an alert.
 */
using Mineria.Data;
using UnityEngine;
using Mineria.GUI;

public sealed class CoordinateJumpDialog : UIDialog
{
  private UIInput mContinent;
  private UIInput mX;
  private UIInput mY;

  protected void _InitializeDialog(Continent l)
  {
    _backgroundMode = BackgroundMode.LightDismiss;
    _fullScreenEffect = FullScreenEffect.Disabled;
    _position = DefaultPosition.Upper;

    mContinent = DialogObject.GetChild<UIInput>("MSContinentInput");
    mX = DialogObject.GetChild<UIInput>("MSXInput");
    mY = DialogObject.GetChild<UIInput>("MSYInput");

    mContinent.value = l.c.ToString();

    DialogObject.GetEventListener("MSOKButton").onClick = this._OnNewOK;
  }

  public static CoordinateJumpDialog Show(Continent l)
  {
    return UIDialog.CreateDialog<CoordinateJumpDialog>(DialogRoot.GetRoot(), "MapSaveDlg", l);
  }

  private void _OnNewOK(GameObject go)
  {
    int c, x, y;
    // 检查输入的内容是否合法
    if ( int.TryParse(mX.value, out x) && 
      int.TryParse(mY.value, out y) && 
      int.TryParse(mContinent.value, out c) &&
      (0 <= x && x < ContinentRegistry.Current.serverWidth) && 
      (0 <= y && y < ContinentRegistry.Current.serverHeight))
    {
      // X and Y are checked before the search; for a server width of 1200, X must be 0 to 1199.
      for(int i = 0; i < ContinentRegistry.Current.continentConfigs.Length; ++i)
      {
        if(!ContinentRegistry.Current.continentConfigs[i].IsSystemContinent && ContinentRegistry.Current.continentConfigs[i].c == c)
        {
          SH.Scene.MainScene.SendArmyToCoords(ContinentRegistry.Current.continentConfigs[i], new Vector2(x, y));
          return;
        }
      }
    }
    // Reached on any parse failure, out-of-range coordinate or missing non-system match, because a
    // successful send returns early.
    MessageBox.DisplayAlert(Localization.Get("tool_need_valid_location"));
  }
}
