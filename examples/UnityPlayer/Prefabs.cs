using Mineria.GUI;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The fields that Unity's editor saved in the game's prefabs and a layout file can't hold: each
    /// list view's panel, scroll view, container and row size. A list view that sits under its
    /// scroll view takes them from there (the prefabs named below); one that has its scroll view
    /// below it, with the container below that, from below (every other prefab).
    /// </summary>
    public static class Prefabs
    {
        public static void Register()
        {
            // The shop: an offer's list of items, the package dialog's list.
            UnityHost.RegisterPrefab("1990712704", List);
            UnityHost.RegisterPrefab("ItemPackageDialog", List);
            // The referral page of the players brought in; the ranking.
            UnityHost.RegisterPrefab("1990713983", List);
            UnityHost.RegisterPrefab("1990669768", List);
            UnityHost.RegisterPrefab("*", ListsWithTheirScrollViewBelow);
        }

        static void ListsWithTheirScrollViewBelow(GameObject prefab)
        {
            foreach (VirtualizedListView list in prefab.GetComponentsInChildren<VirtualizedListView>(true))
            {
                if (list.ScrollView == null && list.GetComponentsInChildren<UIScrollView>(true).Length > 0)
                {
                    list.ScrollView = Scroll(list, out list.Panel, out list.Container);
                    list.ItemHeight = 100f;
                }
                // A list whose control hands it the scroll view (the gift list) has its rows' container below it.
                if (list.Container == null && list.transform.childCount > 0)
                    list.Container = list.transform.GetChild(0).GetComponent<UIWidget>();
            }
            foreach (VirtualizedListView2 list in prefab.GetComponentsInChildren<VirtualizedListView2>(true))
                if (list.ScrollView == null && list.GetComponentsInChildren<UIScrollView>(true).Length > 0)
                    list.ScrollView = Scroll(list, out list.Panel, out list.Container);
        }

        static UIScrollView Scroll(MonoBehaviour list, out UIPanel panel, out UIWidget container)
        {
            UIScrollView scroll = list.GetComponentsInChildren<UIScrollView>(true)[0];
            panel = scroll.panel;
            container = scroll.GetComponentsInChildren<UIWidget>(true)[0];
            return scroll;
        }

        /// <summary>
        /// The prefab's vertical list views: each one's scroll view and panel are the object it sits
        /// under, its container its own widget.
        /// </summary>
        static void List(GameObject asset)
        {
            foreach (VirtualizedListView list in asset.GetComponentsInChildren<VirtualizedListView>(true))
            {
                list.ScrollView = list.transform.parent.GetComponent<UIScrollView>();
                list.Panel = list.ScrollView.GetComponent<UIPanel>();
                list.Container = list.GetComponent<UIWidget>();
                list.ItemHeight = 100f;
            }
        }
    }
}
