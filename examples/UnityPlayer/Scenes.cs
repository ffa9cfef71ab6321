using System;
using Mineria.GUI;
using SH.Scene;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The game's scenes as the Unity player would load them: each builder makes the scene's root
    /// with its scene behaviour, the children that the scene's code finds by name, and the fields
    /// that Unity's editor sets. The names are the hidden string ids' decimal text.
    /// </summary>
    public static class Scenes
    {
        public const string Splash = "1990684171";
        public const string SignIn = "1990683982";
        public const string Main = "1990683766";
        public const string Replay = "1990684335";
        public const string Spy = "1990627799";
        public const string Resource = "1990697025";
        public const string Store = "1990627727";

        public static void Register()
        {
            UnityHost.RegisterScene(Splash, () => Ui<SplashScene>());
            UnityHost.RegisterScene(SignIn, () => Ui<RegisterScene>(LoadingBar()));
            UnityHost.RegisterScene(Main, BuildMain);
            UnityHost.RegisterScene(Replay, BuildReplay);
            UnityHost.RegisterScene(Spy, BuildSpy);
            UnityHost.RegisterScene(Resource, BuildResource);
            UnityHost.RegisterScene(Store, () => Ui<WP8IAPScene>());
            Prefabs.Register();
            City.Register();
            Troops.Register();
        }

        /// <summary>
        /// The UI root of a scene with its behaviour, the UI camera (orthographic, half the root's
        /// height) and the dialog container, and the given parts under it.
        /// </summary>
        public static T Ui<T>(params GameObject[] parts) where T : BaseScene
        {
            GameObject root = new GameObject(typeof(T).Name);
            UIRoot uiRoot = root.AddComponent<UIRoot>();
            GameObject camera = Child(root, "Camera");
            camera.AddComponent<Camera>().orthographicSize = uiRoot.manualHeight / 2f;
            camera.AddComponent<UICamera>();
            Child(root, "1990683852").AddComponent<UIPanel>();
            foreach (GameObject part in parts)
                part.transform.parent = root.transform;
            return root.AddComponent<T>();
        }

        /// <summary>Makes the named child, and the path below it ("a/b/c").</summary>
        public static GameObject Child(GameObject parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                GameObject go = null;
                for (int i = 0; i < parent.transform.childCount && go == null; i++)
                    if (parent.transform.GetChild(i).name == name)
                        go = parent.transform.GetChild(i).gameObject;
                go = go ?? new GameObject(name);
                go.transform.parent = parent.transform;
                parent = go;
            }
            return parent;
        }

        static GameObject LoadingBar()
        {
            GameObject bar = new GameObject("LoadingBar");
            bar.AddComponent<UIWidget>();
            bar.AddComponent<SH.GUI.Control.LoadingBar>().Speed = 1f;
            Child(bar, "Fill").AddComponent<UIPanel>();
            return bar;
        }

        /// <summary>A 3D view's root or camera, outside the UI.</summary>
        static GameObject View(string name)
        {
            return new GameObject(name);
        }

        static GameObject Camera3D(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<Camera>();
            return go;
        }

        /// <summary>A tile material with its (blank) texture, as the editor sets it.</summary>
        static Material Tile()
        {
            Material material = new Material((Shader)null);
            material.mainTexture = new Texture2D(64, 64);
            return material;
        }

        static void BuildMain()
        {
            MainScene scene = Ui<MainScene>();
            GameObject root = scene.gameObject;
            GameObject hud = Child(root, "1990697011");
            foreach (string path in new[] { "1990684449/1990712244", "1990678558/1990712244", "1990712622/1990712244", "1990679001", "1990665418", "1990698124/1990684377", "1990698124/1990684399", "1990698124/1990698140", "1990698124/1990698145", "1990677096/1990684406", "1990697933", "1990698050", "1990698066", "1990698083" })
                Child(hud, path);
            Child(root, "1990684467");
            // The invasion banner and the owner panel's alert show only while armies march on the player.
            Child(root, "1990679481").SetActive(false);
            Child(hud, "InvasionAlert").SetActive(false);
            // The maintenance countdown shows only while the continent's maintenance is near.
            Child(hud, "MaintenanceNotice/1990702965").AddComponent<UILabel>();
            Child(hud, "MaintenanceNotice").SetActive(false);
            Child(root, "1990698164");
            // Without hardware blur a blurring dialog shows the blur background in front of the main camera.
            root.AddComponent<SH.GUI.Control.FullScreenEffect>().BlurTexturePath = "BlurBackground";
            // The help desk's native side calls this object's listener.
            Child(root, "HelpshiftListener").AddComponent<SH.Controller.HelpshiftListener>();
            scene.CityRoot = View("CityRoot");
            scene.CityCamera = CityCamera();
            CityHud(hud);
            scene.MapRoot = View("MapRoot");
            scene.MapCamera = View("MapCamera");
            Child(scene.MapCamera, "1990696991").AddComponent<Camera>();
            WorldMap(scene);
            scene.MapHomelandTile = Tile();
            scene.MapWarzoneTile = Tile();
            scene.GridTile = Tile();
            scene.CityGridOverlay = Tile();
        }

        /// <summary>
        /// The city camera's rig, looking down on the city from the side at the angle its backdrop
        /// faces (Scenes.CityView), with the orthographic camera the scene's code finds in it: the
        /// main camera while the city shows.
        /// </summary>
        static GameObject CityCamera()
        {
            GameObject rig = new GameObject("CityCamera");
            GameObject lens = Child(rig, "1990696991");
            lens.tag = "MainCamera";
            lens.transform.localPosition = new Vector3(0, 0, -30);
            Camera camera = lens.AddComponent<Camera>();
            camera.isOrthoGraphic = true;
            rig.transform.rotation = CityView;
            return rig;
        }

        /// <summary>The direction the city camera looks in.</summary>
        public static readonly Quaternion CityView = Quaternion.Euler(48.6f, 45f, 0f);

        /// <summary>
        /// The HUD's city parts: the owner's name, level and power by the lord button, the resource
        /// bars (each with its amount, fill and locked share, and the button to the resource
        /// screen) and the row of buff timers.
        /// </summary>
        static void CityHud(GameObject hud)
        {
            Child(hud, "1990678558/1990711913").AddComponent<UILabel>();
            Child(hud, "1990678558/1990711907/1990700645").AddComponent<UILabel>();
            Child(hud, "1990678558/_PowerRanking/1990711622").AddComponent<UILabel>();
            GameObject bars = Child(hud, "1990698066");
            foreach (string resource in new[] { "1990697941", "1990697981", "1990697867" })
            {
                SH.GUI.Control.ResourceAnimation bar = Child(bars, resource).AddComponent<SH.GUI.Control.ResourceAnimation>();
                bar.Number = Child(bar.gameObject, "Number").AddComponent<UILabel>();
                bar.Progress = Bar(Child(bar.gameObject, "Fill"));
                // The locked share shows only while the city is under attack.
                Bar(Child(bar.gameObject, "1990714373")).gameObject.SetActive(false);
                Child(bar.gameObject, "1990712304");
            }
            Child(hud, "1990698083");
        }

        /// <summary>A slider with its foreground sprite.</summary>
        public static UISlider Bar(GameObject go)
        {
            UISlider slider = go.AddComponent<UISlider>();
            slider.foregroundWidget = Child(go, "Foreground").AddComponent<UISprite>();
            return slider;
        }

        /// <summary>
        /// The world map starts hidden, as in the scene (the map button shows it). Its camera looks
        /// straight down on the ground from above the rig that the map moves, about 20 cells high;
        /// the command panel has the label that shows the cell at the centre.
        /// </summary>
        static void WorldMap(MainScene scene)
        {
            scene.MapRoot.SetActive(false);
            Camera camera = scene.MapCamera.GetComponentInChildren<Camera>();
            // The main camera while the map shows, as the city's is while the city does.
            camera.tag = "MainCamera";
            camera.transform.localPosition = new Vector3(0, 10, 0);
            camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
            camera.isOrthoGraphic = true;
            camera.orthographicSize = 1.5f;
            Child(scene.gameObject, "1990698164/Coordinates").AddComponent<UILabel>();
        }

        /// <summary>
        /// The replay: the camera rig with its camera, the HUD with the battle's countdown and
        /// troop count, the two lords' panels (portrait, name, faction), the return and close
        /// buttons, and the speed buttons that the editor wires to the scene's ReplaySpeed (x1,
        /// x2, x4).
        /// </summary>
        static void BuildReplay()
        {
            ReplayScene scene = Ui<ReplayScene>();
            GameObject root = scene.gameObject;
            scene.CameraController = View("CameraController");
            Camera camera = Child(scene.CameraController, "1990696991").AddComponent<Camera>();
            camera.isOrthoGraphic = true;
            scene.CityGridOverlay = Tile();
            root.AddComponent<SH.GUI.Control.FullScreenEffect>();
            GameObject hud = Child(root, "1990697011");
            Child(hud, "SHBattleComponent/Labels/CountDownLabel").AddComponent<UILabel>();
            GameObject count = Child(hud, "SHBattleComponent/Labels/AliveUnitCountLabel");
            count.AddComponent<UILabel>();
            count.AddComponent<TweenScale>();
            Child(hud, "1990697142");
            Child(hud, "1990697025");
            foreach (string side in new[] { "1990662583", "1990662470" })
            {
                GameObject panel = Child(root, "1990669363/" + side);
                panel.AddComponent<Mineria.GUI.UIPrefabLoader>();
                Child(panel, "1990713186").AddComponent<Mineria.GUI.UIPrefabLoader>();
                Child(panel, "1990702797").AddComponent<UILabel>();
            }
            Child(root, "1990679423");
            Child(root, "1990684289");
            System.Reflection.MethodInfo speed = typeof(ReplayScene).GetMethod("ReplaySpeed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (int times in new[] { 1, 2, 4 })
                UIEventListener.Get(Child(hud, "Speed" + times)).onClick = go => speed.Invoke(scene, new object[] { times });
        }

        static void BuildSpy()
        {
            SpyScene scene = Ui<SpyScene>();
            scene.ViewRoot = View("ViewRoot");
            scene.ViewCamera = Camera3D("ViewCamera");
            scene.CityCloudOverlay = Tile();
            Armies.ViewParts(scene.gameObject, scene.ViewCamera);
        }

        static void BuildResource()
        {
            ResourceScene scene = Ui<ResourceScene>();
            scene.ViewRoot = View("ViewRoot");
            scene.ViewCamera = Camera3D("ViewCamera");
            Armies.ViewParts(scene.gameObject, scene.ViewCamera);
        }
    }
}
