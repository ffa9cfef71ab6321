using System;
using Mineria.GUI;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The city's part of the player: the fields Unity's editor sets on the city's prefabs (the
    /// backdrops' angle, the button loaders' place and scale, the placement prompt's two buttons
    /// side by side, the timer bars' parts), and the tap command
    /// that touches the city's 3D world through the main camera.
    /// </summary>
    public static class City
    {
        public static void Register()
        {
            foreach (string backdrop in new[] { "1990712842", "1990712850" })
                UnityHost.RegisterPrefab(backdrop, view => view.transform.rotation = Scenes.CityView);
            foreach (string model in new[] { "Buildings/B0", "Buildings/B1", "Buildings/B2", "Buildings/B12", "Buildings/B17" })
                UnityHost.RegisterPrefab(model, ButtonLoader);
            UnityHost.RegisterPrefab("VerticalChoose", choice =>
            {
                choice.GetChild("LeftAButton").transform.localPosition = new Vector3(-1, 0, 0);
                choice.GetChild("RightBButton").transform.localPosition = new Vector3(1, 0, 0);
            });
            foreach (string timer in new[] { "timer_bar_construction_progress", "timer_bar_upgrade_progress", "icon_queue", "icon_queue_2", "icon_world_queue", "1990718378" })
                UnityHost.RegisterPrefab(timer, TimerBar);
        }

        /// <summary>A building's button floats over it, small beside it.</summary>
        static void ButtonLoader(GameObject building)
        {
            UIPrefabLoader loader = building.GetComponent<UIPrefabLoader>();
            loader.Offset = new Vector3(0, 2, 0);
            loader.Scale = Vector3.one * 0.3f;
        }

        /// <summary>The bar's background and fill, each a sliced sprite of three parts.</summary>
        static void TimerBar(GameObject timer)
        {
            // The health bar (1990718378) is the slider itself.
            UI3DSlider slider = timer.GetComponent<UI3DSlider>() ?? timer.GetChild<UI3DSlider>("1990712499");
            slider.Background = Sliced(slider.gameObject.GetChild("Background"));
            slider.Foreground = Sliced(slider.gameObject.GetChild("Foreground"));
        }

        static UI3DSlicedSprite Sliced(GameObject go)
        {
            UI3DSlicedSprite sprite = go.GetComponent<UI3DSlicedSprite>();
            sprite.PixelToUnits = 100;
            sprite.Left = Part(go, "Left");
            sprite.Middle = Part(go, "Middle");
            sprite.Right = Part(go, "Right");
            return sprite;
        }

        static SpriteRenderer Part(GameObject go, string name)
        {
            SpriteRenderer part = go.GetChild<SpriteRenderer>(name);
            part.sprite = Resources.Load<Sprite>("timer_bar_" + name);
            return part;
        }

        /// <summary>
        /// tap PATH: a touch on that object of the world (on its box collider's centre), seen
        /// through the main camera; tap X Y: a touch on that screen point (pixels from the bottom
        /// left). Pressed for one frame, released the next.
        /// </summary>
        [Command("tap")]
        static string Tap(string[] words)
        {
            string path = string.Join(" ", words);
            float[] point = words.Length == 2 ? MapCommands.Numbers(words, 2) : null;
            Vector3 screen;
            if (point != null)
                screen = new Vector3(point[0], point[1], 0);
            else
            {
                GameObject target = Commands.Find(path);
                if (target == null || Camera.main == null)
                    return "tap: no single object at " + path;
                BoxCollider box = target.GetComponent<BoxCollider>();
                screen = Camera.main.WorldToScreenPoint(target.transform.TransformPoint(box != null ? box.center : Vector3.zero));
            }
            Input.SetMouse(screen, 0, true);
            UnityHost.Frame();
            Input.SetMouse(screen, 0, false);
            UnityHost.Frame();
            return new Commands().Screen();
        }
    }
}
