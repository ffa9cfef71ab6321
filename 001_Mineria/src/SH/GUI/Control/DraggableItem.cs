/*
 * Lets an NGUI widget be picked up by press-and-hold, dragged and dropped onto another
 * DraggableItem. A press arms a check half a second later; if the press is still held and no drag
 * is active, the target is lifted, reparented under the dialog root, drawn on top at 0.8 alpha and
 * stored as the static drag source, which allows one drag at a time. NGUI's OnDrag, OnDragOver and
 * OnDragOut messages then move the target and scale the peers it passes over. Releasing ends the
 * drop, where OnDragDropItem decides whether the item stays or snaps back.
 */
using UnityEngine;

namespace SH.GUI.Control {
    public class DraggableItem : MonoBehaviour {
        public GameObject DragTarget;
        public object ItemData;
        /// <summary>
        /// Returning true accepts the drop. False, or no subscriber, restores the dragged target's
        /// saved parent, position, depth and alpha.
        /// </summary>
        public delegate bool DropItemHandler(DraggableItem dragItem, DraggableItem dropItem);
        public event DropItemHandler OnDragDropItem;

        Vector3 _originScale;
        Vector3 _originPosition;
        Transform _originParent;
        int _originDepth;
        float _originAlpha;
        bool _isPressed;
        /// <summary>
        /// Shared by all instances and non-null only while a drag is in progress; the handlers
        /// compare it with this to tell the dragged item from drop targets.
        /// </summary>
        static DraggableItem s_drag_source;

        void Start() {
            _originScale = gameObject.transform.localScale;
        }
        void OnPress(bool isPressed) {
            if (enabled) {
                _isPressed = isPressed;
                if (_isPressed) {
                    // The check runs 0.5 s later, so a short tap released before then finds
                    // _isPressed false and starts no drag.
                    Mineria.Utils.UpdateManager.BeginInvoke( () => {
                        if (_isPressed && s_drag_source == null && DragTarget != null) {
                            Vector3 position = DragTarget.transform.localPosition;
                            DragTarget.transform.localPosition += new Vector3( 0, 50, 0 );
                            OnDragStart();
                            // Overwrites the position OnDragStart saved, which already includes
                            // the 50-unit lift, so a reset puts the target back where it stood
                            // before the press.
                            _originPosition = position;
                        }
                    }, /*after*/0.5f );
                }
                else if (s_drag_source == this) {
                    OnDragEnd();
                }
            }
        }

        void OnDragStart() {
            if (DragTarget != null && s_drag_source == null && enabled) {
                _originPosition = DragTarget.transform.localPosition;
                if (DialogRoot.GetRoot() != null) {
                    _originParent               = DragTarget.transform.parent;
                    DragTarget.transform.parent = DialogRoot.GetRoot().transform;
                    NGUITools.MarkParentAsChanged(DragTarget);
                }
                UIWidget widget = DragTarget.GetComponent<UIWidget>();
                if (widget != null) {
                    _originDepth   = widget.depth;
                    _originAlpha   = widget.color.a;
                    // Depth 999 keeps the dragged widget drawn above its siblings while it moves.
                    widget.depth   = 999;
                    widget.color   = new Color( widget.color.r, widget.color.g, widget.color.b, 0.8f );
                }
                s_drag_source = this;
            }
        }
        void OnDrag(Vector2 delta) {
            if (DragTarget != null && s_drag_source == this && enabled) {
                Vector3 dragDelta = new Vector3( delta.x, delta.y, 0 );
                // The delta is divided by the UI scale: at scale 2, a 10-pixel drag moves the
                // target 5 local units.
                DragTarget.transform.localPosition += dragDelta / StorageHelper.GetUiScale();
            }
        }
        void OnDragEnd() {
            if (DragTarget != null && s_drag_source == this && enabled) {
                bool didSwapItem = false;
                if (UICamera.hoveredObject != null) {
                    DraggableItem hoveredObject = UICamera.hoveredObject.GetComponent<DraggableItem>();
                    if (hoveredObject != null && OnDragDropItem != null) {
                        didSwapItem = OnDragDropItem( this, hoveredObject );
                    }
                }
                if (didSwapItem == false) {
                    _ResetDragTarget();
                }
                s_drag_source = null;
            }
        }
        void _ResetDragTarget() {
            if (enabled) {
	            if (DialogRoot.GetRoot() != null) {
	                DragTarget.transform.parent = _originParent;
	                NGUITools.MarkParentAsChanged(DragTarget);
	            }
	            DragTarget.transform.localPosition = _originPosition;
	            UIWidget widget = DragTarget.GetComponent<UIWidget>();
	            if (widget != null) {
	                widget.depth   = _originDepth;
	                widget.color   = new Color( widget.color.r, widget.color.g, widget.color.b, _originAlpha );
	            }
            }
        }
        void OnDragOver(GameObject obj) {
            if (s_drag_source != null && s_drag_source != this && enabled) {
                // A peer that is hovered grows to 110% of its Start scale, and OnDragOut restores
                // it; the dragged item itself is not scaled.
                transform.localScale = _originScale * 1.1f;
            }
        }
        void OnDragOut(GameObject obj) {
            if (s_drag_source != null && s_drag_source != this && enabled) {
                transform.localScale = _originScale;
            }
        }
    }
}
