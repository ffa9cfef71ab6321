using Mineria.GUI;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The fields that Unity's editor keeps in the game's prefabs, which a layout file can't hold:
    /// a list view's parts (VirtualizedListView, VirtualizedListView2) are the scroll view below
    /// it, which scrolls vertically, that scroll view's panel, and the container widget below it;
    /// the rows of a VirtualizedListView are 100 units high.
    /// </summary>
    public static class Prefabs
    {
        public static void SetEditorFields(string path, GameObject prefab)
        {
            foreach (VirtualizedListView list in prefab.GetComponentsInChildren<VirtualizedListView>(true))
            {
                list.ScrollView = Scroll(list, out list.Panel, out list.Container);
                list.ItemHeight = 100f;
            }
            foreach (VirtualizedListView2 list in prefab.GetComponentsInChildren<VirtualizedListView2>(true))
                list.ScrollView = Scroll(list, out list.Panel, out list.Container);
        }

        static UIScrollView Scroll(MonoBehaviour list, out UIPanel panel, out UIWidget container)
        {
            UIScrollView scroll = list.GetComponentsInChildren<UIScrollView>(true)[0];
            scroll.movement = UIScrollView.Movement.Vertical;
            panel = scroll.panel;
            container = scroll.GetComponentsInChildren<UIWidget>(true)[0];
            return scroll;
        }
    }
}
