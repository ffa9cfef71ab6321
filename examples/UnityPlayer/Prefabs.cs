using Mineria.GUI;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The fields that Unity's editor saved in the game's prefabs and a layout file can't hold: each
    /// list view's panel, scroll view, container and row size.
    /// </summary>
    public static class Prefabs
    {
        public static void Register()
        {
            // The shop: an offer's list of items, the package dialog's list.
            UnityHost.RegisterPrefab("1990712704", asset => List(asset, 100f));
            UnityHost.RegisterPrefab("ItemPackageDialog", asset => List(asset, 100f));
            // The referral page of the players brought in; the ranking.
            UnityHost.RegisterPrefab("1990713983", asset => List(asset, 100f));
            UnityHost.RegisterPrefab("1990669768", asset => List(asset, 100f));
        }

        /// <summary>
        /// The prefab's vertical list views: each one's scroll view and panel are the object it sits
        /// under, its container its own widget.
        /// </summary>
        static void List(GameObject asset, float rowHeight)
        {
            foreach (VirtualizedListView list in asset.GetComponentsInChildren<VirtualizedListView>(true))
            {
                list.ScrollView = list.transform.parent.GetComponent<UIScrollView>();
                list.ScrollView.movement = UIScrollView.Movement.Vertical;
                list.Panel = list.ScrollView.GetComponent<UIPanel>();
                list.Container = list.GetComponent<UIWidget>();
                list.ItemHeight = rowHeight;
            }
        }
    }
}
