/*
 * Wraps a UI control's GameObject. It either creates a child under a parent, which is destroyed on
 * dispose, or attaches to an existing object, which is left alive. Static helpers lay controls out
 * in a row, point their UIDragScrollView at a scroll view, and find the object under a screen
 * point by raycasting from UICamera.mainCamera.
 */
using Mineria.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Mineria.GUI
{
    public class UIControl : DisposableObject
    {
        public UIControl(string name, GameObject parent)
        {
            _gameObject = ReferenceUtil.AddChildComponent(name, parent);
            _fDestroyOnDispose = true;
        }

        public UIControl(GameObject attach)
        {
            _gameObject = attach;
            _fDestroyOnDispose = false;
        }

        public GameObject UIObject
        {
            get { return _gameObject; }
        }

        protected override void _DisposeInternal()
        {
            // only delete the game object when we allocaated it.
            if (_fDestroyOnDispose)
            {
                ReferenceUtil.DestroyAndClear(ref _gameObject);
            }
        }

        public static void ArrangeControlsHorizontally(IList<UIControl> controls, int renderWidth, int controlWidth, int vOffset)
        {
            // Centres the row: 3 controls 100 wide start at -150, placing centres at -100, 0 and
            // 100. A row wider than renderWidth starts at the left edge -renderWidth / 2 and runs
            // past the right edge.
            float pos = (controls.Count * controlWidth) / -2;

            if ((controls.Count * controlWidth) > renderWidth)
            {
                pos = renderWidth / -2;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].UIObject.transform.localPosition = new Vector3((int)(pos + controlWidth/2), vOffset, 0);
                pos += controlWidth;
            }
        }

        public static void AttachDragScrollView(UIScrollView scrollView, IList<UIControl> controls)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                // Looks on the control's own object first, then its children; controls with
                // neither are skipped.
                UIDragScrollView uiDragScroll = controls[i].UIObject.GetComponent<UIDragScrollView>();

                if (uiDragScroll == null)
                {
                    uiDragScroll = controls[i].UIObject.GetComponentInChildren<UIDragScrollView>();
                }

                if (uiDragScroll != null)
                {
                    uiDragScroll.scrollView = scrollView;
                }
            }
        }

        public static void ArrangeControlsInScrollView(UIScrollView scrollView, IList<UIControl> controls, int width, int controlWidth, int vOffset)
        {
            ArrangeControlsHorizontally(controls, width, controlWidth, vOffset);
            AttachDragScrollView(scrollView, controls);
        }
        
        public static GameObject GetUIObjectUnderTap(Vector3 mousePosition)
        {
            GameObject result = null;

            if (UICamera.mainCamera != null)
            {
                RaycastHit hit;
                var ray = UICamera.mainCamera.ScreenPointToRay(mousePosition);

                // Only colliders on the layer named by this StringTable entry count. Without a UI
                // camera or a hit, the result is null.
                if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer(StringTable.Get2(1990702454))))
                {
                    result = hit.collider.gameObject;
                }
            }

            return result;
        }
    
        private bool _fDestroyOnDispose;
        protected GameObject _gameObject;
    }
}
