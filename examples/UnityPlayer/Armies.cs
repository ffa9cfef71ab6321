using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The parts of the scenes that show another place than the city (ResourceScene, SpyScene)
    /// which their code finds by name: the view camera's lens, the header (the HUD) with the
    /// owner's labels, the army panel, the guild banner and a temple's troops, the place's
    /// coordinates, the back button, the spy's timer and the resources spied.
    /// </summary>
    public static class Armies
    {
        public static void ViewParts(GameObject root, GameObject viewCamera)
        {
            Scenes.Child(viewCamera, "1990696991").AddComponent<Camera>().isOrthoGraphic = true;
            GameObject hud = Scenes.Child(root, "1990697011");
            Scenes.Child(hud, "1990711913").AddComponent<UILabel>();
            Scenes.Child(hud, "1990711907/1990700645").AddComponent<UILabel>();
            Scenes.Child(hud, "_PowerRanking/1990711622").AddComponent<UILabel>();
            Scenes.Child(hud, "1990697025").AddComponent<UIWidget>();
            GameObject banner = Scenes.Child(hud, "1990698050");
            banner.AddComponent<UIWidget>();
            foreach (string part in new[] { "1990707480/1990707474", "1990707480/1990707501", "1990707480/1990711379", "1990702876" })
                Scenes.Child(banner, part);
            Scenes.Child(banner, "1990707480/1990711633").AddComponent<UILabel>();
            Scenes.Child(banner, "1990713186").AddComponent<UIWidget>();
            GameObject temple = Scenes.Child(hud, "1990684243");
            Scenes.Child(temple, "1990711633").AddComponent<UILabel>();
            Scenes.Bar(Scenes.Child(temple, "1990656764"));
            Scenes.Child(temple, "1990697955").AddComponent<UILabel>();
            temple.SetActive(false);
            Scenes.Child(root, "1990669363/1990719520").AddComponent<UILabel>();
            Scenes.Child(root, "1990679423").AddComponent<UISprite>();
            Scenes.Child(root, "1990684218").AddComponent<UIWidget>();
            Scenes.Child(root, "1990684218/1990702965").AddComponent<UILabel>();
            GameObject resources = Scenes.Child(root, "1990697142");
            resources.AddComponent<UIWidget>();
            foreach (string resource in new[] { "1990697941", "1990697981", "1990697867", "1990720721" })
                Scenes.Child(resources, resource + "/1990699542").AddComponent<UILabel>();
        }
    }
}
