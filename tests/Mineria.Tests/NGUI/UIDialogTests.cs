using System.IO;
using Mineria.GUI;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class UIDialogTests
{
    class PlacedDialog : UIDialog
    {
        public static DefaultPosition Where;

        void _InitializeDialog()
        {
            _position = Where;
            UIWidget body = DialogObject.GetComponentInChildren<UIWidget>();
            body.height = 200;
            body.transform.localPosition = new Vector3(0, -100, 0);
        }
    }

    static Vector2 Open(GameObject root, UIDialog.DefaultPosition where)
    {
        PlacedDialog.Where = where;
        PlacedDialog dialog = UIDialog.CreateDialog<PlacedDialog>(root, "NGUITests/PlacedDialog");
        Vector2 pos = dialog.DialogObject.transform.localPosition;
        dialog.CloseDialog();
        return pos;
    }

    [Fact]
    public void DefaultPositionCentresTheWidgetsButKeepsTheTopMargin()
    {
        string dir = Path.Combine(Resources.Root, "NGUITests");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "PlacedDialog.prefab"), "Dialog UIPanel\n  Body UIWidget\n");
        GameObject root = new GameObject("ui root");
        root.AddComponent<UIRoot>();
        try
        {
            // The body spans y -200..0, so centring lifts the dialog by 100.
            Assert.Equal(new Vector2(0, 100), Open(root, UIDialog.DefaultPosition.Center));
            // Upper aims a sixth of the 720 high UI above centre (+220), but the top stays 160
            // below the screen's top edge at 360, so it stops at 200.
            Assert.Equal(new Vector2(0, 200), Open(root, UIDialog.DefaultPosition.Upper));
        }
        finally
        {
            Object.DestroyImmediate(root);
            Directory.Delete(dir, true);
        }
    }
}
