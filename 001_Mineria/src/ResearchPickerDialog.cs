/// <summary>
/// Grid dialog with two filter buttons for the given building. Each button opens TechnologyDialog.Show with its
/// own id table from RequirementRegistry.Current.
/// </summary>
public sealed class ResearchPickerDialog : GridDialogBase {
    /// <summary>
    /// Going back rebuilds a fresh picker for the same stored building through
    /// CreateDisasterSelectDialog.
    /// </summary>
    public override Mineria.GUI.IHostedDialogBackAction BackAction {
        get {
            return new Mineria.GUI.SimpleGoBackAction(new Mineria.GUI.SimpleGoBackAction.CreateHostedDialogHandler(CreateDisasterSelectDialog), GetType());
        }
    }
    private Building building;

    protected override void BuildControls(UnityEngine.GameObject gameObject, object objectValue) {
        // Becomes null when the value is not a Building, and that null is passed on to
        // TechnologyDialog.Show.
        building = objectValue as Building;
        SetTitle(Localization.Get("UI_MAP_GET_FILTER"));
        Layout = GridDialogBase.LayoutMode.Default;
        ArrangeVertically = true;
        ExtraFlag = false;
        ShowCityStats = false;
        TechnologyButton snakeBtn = new TechnologyButton(gameObject);
        snakeBtn.SetText(Localization.Get("UI_1437"));
        snakeBtn.SetPrefab("button_snake_0");
        snakeBtn.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnSnakeDisasterFilterClicked);
        Controls.Add(snakeBtn);
        TechnologyButton hunBtn = new TechnologyButton(gameObject);
        hunBtn.SetText(Localization.Get("UI_1438"));
        hunBtn.SetPrefab("button_hungry_0");
        hunBtn.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(OnHungryDisasterFilterClicked);
        Controls.Add(hunBtn);
        // At most one button gets egd. The loop stops at the first researching technology whose
        // ful appears in ewy, which marks the first button, or in ewx, which marks the second. The
        // ewy list is checked first, and later technologies are never examined after a match.
        foreach (Technology tech in Player.Current.Technologies) {
            if (tech.IsResearching) {
                if (this.IsContainMonsterId(tech.ful, RequirementRegistry.Current.ewy)) {
                    snakeBtn.egd(tech);
                    break;
                }
                if (this.IsContainMonsterId(tech.ful, RequirementRegistry.Current.ewx)) {
                    hunBtn.egd(tech);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Searches every inner array of the jagged table and stops at the first match. Empty tables
    /// return false.
    /// </summary>
    private bool IsContainMonsterId(int grand, int[][] monsterIds) {
        bool r = false;
        for (int sub = 0; sub < monsterIds.Length && !r; sub++) {
            for (int i = 0; i < monsterIds[sub].Length && !r; i++) {
                if (monsterIds[sub][i] == grand) {
                    r = true;
                }
            }
        }
        return r;
    }

    public static ResearchPickerDialog Show(Building data) {
        // Always creates a new red full-screen host rather than reusing an open one.
        return ShowIn(GameHost.GUI.Dialog.FullScreenDialog.ShowRed(), data);
    }

    public static ResearchPickerDialog ShowIn(Mineria.GUI.IHostingDialog hostDialog, Building data) {
        // Host fallback order: the given host, then the first open FullScreenDialog, then a new
        // red one.
        if (hostDialog == null) {
            hostDialog = Mineria.GUI.UIDialog.GetFirstDialogOfType(typeof(GameHost.GUI.Dialog.FullScreenDialog)) as Mineria.GUI.IHostingDialog;
            if (hostDialog == null) {
                hostDialog = GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
            }
        }
        ResearchPickerDialog o = Mineria.GUI.UIDialog.CreateDialog<ResearchPickerDialog>(hostDialog, "dialog_message", data);
        hostDialog.HostDialog(o);
        return o;
    }

    private Mineria.GUI.IHostedDialog CreateDisasterSelectDialog(Mineria.GUI.IHostingDialog hostDialog, Mineria.GUI.IHostedDialog hostedDialog) {
        // Ignores hostedDialog and builds from the stored building.
        return Mineria.GUI.UIDialog.CreateDialog<ResearchPickerDialog>(hostDialog, "dialog_message", building);
    }

    private void OnSnakeDisasterFilterClicked(UnityEngine.GameObject gameObject) {
        // Each filter button passes its own id table to TechnologyDialog.Show together with the
        // stored building.
        TechnologyDialog.Show(Host, RequirementRegistry.Current.ewy, building);
    }

    private void OnHungryDisasterFilterClicked(UnityEngine.GameObject gameObject) {
        TechnologyDialog.Show(Host, RequirementRegistry.Current.ewx, building);
    }
}
