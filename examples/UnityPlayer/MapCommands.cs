using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Mineria.GUI;
using SH.Scene;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The player's commands for the world map, whose ground takes the pointer through the game's
    /// gesture listener (TouchGestureListener reads UnityEngine.Input each frame), not through UI
    /// clicks: a drag and a tap at screen pixels (x from the left, y from the bottom), and the
    /// map as drawn, which the screen lines don't show.
    /// </summary>
    static class MapCommands
    {
        const int DragFrames = 5;

        /// <summary>drag x1 y1 x2 y2: presses at the first point, moves to the second over a few frames, lets go.</summary>
        [Command("drag")]
        static string Drag(string[] words)
        {
            float[] p = Numbers(words, 4);
            if (p == null)
                return "drag: give x1 y1 x2 y2";
            for (int i = 0; i <= DragFrames; i++)
            {
                Input.SetMouse(Vector3.Lerp(new Vector3(p[0], p[1]), new Vector3(p[2], p[3]), i / (float)DragFrames), 0, true);
                UnityHost.Frame();
            }
            Input.SetMouse(new Vector3(p[2], p[3]), 0, false);
            UnityHost.Frame();
            return Map(words);
        }

        // tap x y (a press and release at a point) is the city's tap command (City.cs).

        /// <summary>
        /// map: the cell at the map's centre and each object drawn on the shown map, with the cell
        /// its centre is on, its screen point and its texts; with a continent dialog open, its zoom
        /// and the faction holding each section (a row of sections from the top, '.' for none).
        /// Then the screen.
        /// </summary>
        [Command("map")]
        static string Map(string[] words)
        {
            StringBuilder text = new StringBuilder();
            MainScene scene = SceneManager.CurrentScene as MainScene;
            if (scene != null && scene.MapRoot.activeInHierarchy)
            {
                Camera camera = scene.MapCamera.GetComponentInChildren<Camera>();
                Vector2 centre = MainScene.GetMapCenter();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "map centre {0:0},{1:0}", centre.x, centre.y));
                for (int i = 0; i < scene.MapRoot.transform.childCount; i++)
                {
                    // The ground's tile map (1990702403) is left out.
                    Transform item = scene.MapRoot.transform.GetChild(i);
                    Vector3 screen = camera.WorldToScreenPoint(item.position);
                    Vector2 cell = CoordinateConverter.WorldToTileFloat(item.position);
                    if (!item.gameObject.activeSelf || item.name == StringTable.Get2(1990702403) || screen.x < 0 || screen.y < 0 || screen.x > Screen.width || screen.y > Screen.height)
                        continue;
                    string texts = string.Join(" ", item.GetComponentsInChildren<TextMesh>().Select(t => "\"" + t.text + "\""));
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} cell {1:0.#},{2:0.#} at {3:0} {4:0} {5}", item.name, cell.x, cell.y, screen.x, screen.y, texts).TrimEnd());
                }
            }
            ContinentDialog dialog = UIDialog.GetFirstDialogOfType(typeof(ContinentDialog)) as ContinentDialog;
            if (dialog != null)
            {
                Continent continent = dialog.GetContinent();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "continent {0} zoom {1:0.00}", continent.ID, dialog.GetZoom()));
                int width = ContinentRegistry.Current.ContinentSectionWidth, height = ContinentRegistry.Current.ContinentSectionHeight;
                for (int y = 0; y < height && continent.fgf != null; y++)
                {
                    text.Append("  sections ");
                    for (int x = 0; x < width; x++)
                    {
                        int sx = x * ContinentRegistry.Current.SECTION_TILE_WIDTH, sy = y * ContinentRegistry.Current.SECTION_TILE_HEIGHT;
                        int faction = Enumerable.Range(0, 4).FirstOrDefault(f => continent.fgf.IsInRegion(sx, sy, f), -1);
                        text.Append(faction < 0 ? '.' : (char)('0' + faction));
                    }
                    text.AppendLine();
                }
            }
            return text + new Commands().Screen();
        }

        internal static float[] Numbers(string[] words, int count)
        {
            float[] numbers = new float[count];
            for (int i = 0; i < count; i++)
                if (words.Length <= i || !float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    return null;
            return numbers;
        }
    }
}
