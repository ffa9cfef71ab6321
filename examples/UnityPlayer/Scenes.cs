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
            Resources.PrefabRead = Prefabs.SetEditorFields;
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
            GameObject go = new GameObject(name);
            return go;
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
            Child(root, "1990679481");
            Child(root, "1990698164");
            root.AddComponent<SH.GUI.Control.FullScreenEffect>();
            scene.CityRoot = View("CityRoot");
            scene.CityCamera = Camera3D("CityCamera");
            scene.MapRoot = View("MapRoot");
            scene.MapCamera = View("MapCamera");
            Child(scene.MapCamera, "1990696991").AddComponent<Camera>();
            scene.MapHomelandTile = Tile();
            scene.MapWarzoneTile = Tile();
            scene.GridTile = Tile();
            scene.CityGridOverlay = Tile();
        }

        static void BuildReplay()
        {
            ReplayScene scene = Ui<ReplayScene>();
            scene.CameraController = Camera3D("CameraController");
            scene.CityGridOverlay = Tile();
        }

        static void BuildSpy()
        {
            SpyScene scene = Ui<SpyScene>();
            scene.ViewRoot = View("ViewRoot");
            scene.ViewCamera = Camera3D("ViewCamera");
            scene.CityCloudOverlay = Tile();
        }

        static void BuildResource()
        {
            ResourceScene scene = Ui<ResourceScene>();
            scene.ViewRoot = View("ViewRoot");
            scene.ViewCamera = Camera3D("ViewCamera");
        }
    }
}
