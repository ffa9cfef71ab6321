/*
 * Helpers nested in LayoutScene let the player edit a PlayerCity layout in place, without server
 * calls. ConstructionController builds the camera, tile layer and grid overlay for a city inside
 * one coroutine, and keeps the overlay and camera current when the city's size changes. The info
 * panel nudges the selected building one tile at a time, and a move is kept only if the city
 * accepts the placement. The edit dialogs share ValueRows, which shows one input per entry of a
 * string dictionary and writes the typed text back into that same dictionary. Closing code then
 * parses those strings into the city, using ParseAmount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;
using SH.Model;

namespace SH.Scene
{
    public sealed partial class LayoutScene
    {
        private sealed partial class BuildingInfoPanel
        {
            /// <summary>
            /// Shows the building's name and tile, or hides the panel for null.
            /// </summary>
            public void Show(Building building)
            {
                // The field is set even for null, so a later Move finds no building and returns.
                _building = building;
                _rootView.SetActive(building != null);
                if (building != null)
                {
                    _nameText.text = _buildingNames[building.BuildingKind];
                    _xCoordText.text = building.X.ToString();
                    // The model's Y is shown in the Z field; the Z arrow also changes Y.
                    _zCoordText.text = building.Y.ToString();
                }
            }

            // The layout is a local draft: the building goes with no server command.
            private void OnDeleteClicked(GameObject go)
            {
                if (_building != null)
                    _building.Parent.TryRemoveBuilding(Player.Current, _building, false);
                // The panel is hidden whether or not a building was there to remove.
                Show(null);
            }

            private void OnXArrowClicked(GameObject go)
            {
                // The arrows only step in the positive direction; Move accepts any dx and dz.
                Move(1, 0);
            }

            private void OnZArrowClicked(GameObject go)
            {
                Move(0, 1);
            }

            /// <summary>
            /// One tile on; a move onto another building or out of the city is undone.
            /// </summary>
            private void Move(int dx, int dz)
            {
                if (_building == null)
                    return;
                // The step is applied first so IsPlacementValid judges the new tile. From (5,3), a
                // Z step tries (5,4); if that tile is rejected, both coordinates go back to (5,3).
                _building.X += dx;
                _building.Y += dz;
                if (!_building.Parent.IsPlacementValid(_building))
                {
                    _building.X -= dx;
                    _building.Y -= dz;
                }
                else
                    _building.Parent.RebuildGrids();
                // Called either way, so the coordinate texts always match the building.
                Show(_building);
            }
        }

        private sealed partial class SelectedBuildingPanel
        {
            public void Show(PlayerCity layout)
            {
                _layout = layout;
                // A null layout clears the name text and is still stored in _layout.
                _nameText.text = (layout != null) ? layout.Name : string.Empty;
            }
        }

        private sealed partial class ConstructionController
        {
            private IEnumerator Construct(GameObject parent, GameObject cam, VillageEntry selectedView, Material grid, ILoadingProgress progress)
            {
                // The city is read before the first yield; the coroutine then waits one frame
                // before creating anything.
                PlayerCity city = selectedView.Layout;
                yield return null;
                Camera camera = cam.GetChild<Camera>(StringTable.Get2(1990696991));
                _prefabHolder = new VariantPrefabHolder(parent, city.Background);
                // The float cast keeps the scale from being truncated: a city of size 60 with a
                // default size of 40 gives 1.5, not 1.
                _camera = new CameraController(cam, camera, _prefabHolder.GetPrefabInstance(), city.Size / (float)GameConfig.Current.DefaultCitySize);
                _armyRenderer = new ArmyRenderer(city, camera);
                _tileLayer = new TileLayer(city, null, parent, progress, null);
                _overlay = new AlphaOverlay(parent.transform, grid);
                _overlay.SetCellSize(CoordinateConverter.TileSize);
                _overlay.SetGrid(city.Grid);
                _overlay.SetVisible(true);
                // The handler is registered last because OnCitySizeChanged uses _overlay,
                // _tileLayer and _camera, which must all exist by then.
                city.AddSizeChangedHandler(OnCitySizeChanged);
            }

            private void OnCitySizeChanged(object sender, EventArgs e)
            {
                // The grid is read back through the tile layer's city, and only after the new grid
                // is set is the camera told to Reclamp.
                _overlay.SetGrid(_tileLayer.GetCity().Grid);
                _camera.Reclamp();
            }
        }

        private sealed partial class NameListContext
        {
            internal void HandleDialogClosed(UIDialog dialog)
            {
                int index = ((OptionSelectDialog)dialog).SelectedIndex();
                // An index outside names, such as a negative one, leaves both the name text and
                // the layout unchanged.
                if (0 <= index && index < names.Count)
                {
                    owner._layoutName.text = names[index];
                    owner.UpdateLayout();
                }
            }
        }

        private sealed partial class TroopDialog
        {
            private ValueRows _rows;

            protected void _InitializeDialog(Dictionary<string, string> labels)
            {
                _rows = new ValueRows(DialogObject, labels);
            }

            protected override void _BeforeCloseDialog()
            {
                // Writes the typed text back into the labels dictionary before the dialog goes
                // away.
                _rows.Store();
            }

            internal sealed partial class TroopDialogData
            {
                /// <summary>
                /// The layout's troops become the amounts typed, one per catalog troop over 0.
                /// </summary>
                internal void HandleDialogClosed(UIDialog dialog)
                {
                    // The list is rebuilt from scratch, so a troop whose text is empty, not a
                    // number, zero or negative is dropped. With three catalog troops typed "10",
                    // "" and "0", only one troop is added: Type 0, Amount 10, and troopLevels[0]
                    // as its level.
                    building.troops.Clear();
                    for (int i = 0; i < GameCatalog.Current.Troops.Length; ++i)
                    {
                        long amount;
                        // A row is keyed by the name of the first entry of that catalog troop, and
                        // its Type is the catalog index i.
                        if (long.TryParse(troopLabels[GameCatalog.Current.Troops[i][0].Name], out amount) && amount > 0)
                            building.troops.Add(new Troop { Type = i, Level = troopLevels[i], Amount = amount });
                    }
                }
            }
        }

        private sealed partial class StorageDialog
        {
            private ValueRows _rows;
            private StorageDialogData _data;

            protected void _InitializeDialog(StorageDialogData data)
            {
                _data = data;
                // storageLabels holds the starting text and, after Store, the typed text.
                _rows = new ValueRows(DialogObject, data.storageLabels);
            }

            /// <summary>
            /// The typed amounts, each held to its storage cap.
            /// </summary>
            protected override void _BeforeCloseDialog()
            {
                // Store must run first, so that the parsed strings are the ones the player typed.
                _rows.Store();
                PlayerCity city = _data.building;
                // Each amount is parsed, falls back to the current value, then is capped. With a
                // storage cap of 300, "500" gives 300, while "abc" keeps the current 120.
                city.Crystal = Math.Min(ParseAmount(_data.storageLabels[@"Crystal"], city.Crystal), city.CrystalStorage);
                city.Mithril = Math.Min(ParseAmount(_data.storageLabels[@"Mithril"], city.Mithril), city.MithrilStorage);
                city.Gold = Math.Min(ParseAmount(_data.storageLabels[@"Gold"], city.Gold), city.GoldStorage);
            }

            public static StorageDialog CreateStorageDialog(PlayerCity layout)
            {
                var data = new StorageDialogData();
                data.building = layout;
                data.storageLabels = new Dictionary<string, string>();
                // These keys must match the three that _BeforeCloseDialog reads back.
                data.storageLabels.Add(@"Crystal", layout.Crystal.ToString());
                data.storageLabels.Add(@"Mithril", layout.Mithril.ToString());
                data.storageLabels.Add(@"Gold", layout.Gold.ToString());
                return UIDialog.CreateDialog<StorageDialog>(DialogRoot.GetCamera(), @"Troop Compositions", data);
            }
        }

        private sealed partial class DetailDialog
        {
            private ValueRows _rows;
            private DetailDialogData _data;

            protected void _InitializeDialog(DetailDialogData data)
            {
                _data = data;
                _rows = new ValueRows(DialogObject, data.labels);
            }

            /// <summary>
            /// The layout takes the typed name and size; a size that is no number is kept.
            /// </summary>
            protected override void _BeforeCloseDialog()
            {
                _rows.Store();
                PlayerCity layout = _data.entry.Layout;
                layout.Name = _data.labels[@"Name"];
                // ParseAmount works in long, and the result is cast back to int for Size.
                layout.Size = (int)ParseAmount(_data.labels[@"Size"], layout.Size);
                // The scene's label is refreshed only after the new name has been set.
                _data.owner.UpdateLayoutLabel();
            }

            public static DetailDialog CreateDetailDialog(LayoutScene owner)
            {
                var data = new DetailDialogData();
                data.owner = owner;
                data.entry = owner.GetSelectedEntry();
                data.labels = new Dictionary<string, string>();
                // A null name is shown, and later stored back, as an empty string.
                data.labels.Add(@"Name", data.entry.Layout.Name ?? string.Empty);
                data.labels.Add(@"Size", data.entry.Layout.Size.ToString());
                return UIDialog.CreateDialog<DetailDialog>(DialogRoot.GetCamera(), @"Troop Compositions", data);
            }
        }

        private static long ParseAmount(string text, long current)
        {
            long value;
            // "42" gives 42, while "-5", "" and "abc" all return current unchanged.
            return long.TryParse(text, out value) && value >= 0 ? value : current;
        }

        /// <summary>
        /// The rows of the layout dialogs: the dialog's row (the parent of its first input) cloned
        /// once per value and stacked down, its label the key and its input the value. Store writes
        /// the inputs back.
        /// </summary>
        private sealed class ValueRows
        {
            private readonly Dictionary<string, string> _values;
            private readonly Dictionary<string, UIInput> _inputs = new Dictionary<string, UIInput>();

            public ValueRows(GameObject dialog, Dictionary<string, string> values)
            {
                _values = values;
                // The row template is the parent of the first UIInput found anywhere in the
                // dialog.
                GameObject template = dialog.GetComponentInChildren<UIInput>().transform.parent.gameObject;
                UIWidget widget = template.GetComponent<UIWidget>();
                // Rows are spaced by the template widget's height, or by 64 if it has no widget.
                float height = (widget != null) ? widget.height : 64f;
                int i = 0;
                foreach (KeyValuePair<string, string> pair in values)
                {
                    // The first entry reuses the template itself, and later entries are clones
                    // added as its siblings.
                    GameObject row = (i == 0) ? template : NGUITools.AddChild(template.transform.parent.gameObject, template);
                    // Row i sits height * i below the template: with height 64, the third row is
                    // 128 lower.
                    row.transform.localPosition = template.transform.localPosition - new Vector3(0, height * i, 0);
                    UIInput input = row.GetComponentInChildren<UIInput>();
                    // Every label in the row except the input's own text label gets the key.
                    foreach (UILabel label in row.GetComponentsInChildren<UILabel>())
                        if (label != input.label)
                            label.text = pair.Key;
                    input.value = pair.Value;
                    // The inputs are keyed like the values, so Store writes each input back to the
                    // entry it was filled from.
                    _inputs[pair.Key] = input;
                    i++;
                }
            }

            public void Store()
            {
                foreach (KeyValuePair<string, UIInput> pair in _inputs)
                    _values[pair.Key] = pair.Value.value;
            }
        }
    }
}
