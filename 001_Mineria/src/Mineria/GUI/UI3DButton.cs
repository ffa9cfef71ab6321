/*
 * Turns a GameObject with a BoxCollider into a tappable 3D button driven by TouchGestureListener
 * callbacks. A tap whose ray from the main camera hits the collider within 100 units raises
 * OnClick and consumes the tap. During a drag the object is scaled to 110% while the pointer is
 * over the collider and back to its starting scale otherwise. Disposing unregisters both handlers
 * and disposes the event.
 */
using Mineria.Data;
using Mineria.HumanInput;
using System;
using UnityEngine;

namespace Mineria.GUI
{
    public class UI3DButton : DisposableObject
    {
        /// <summary>
        /// The scale read here is the baseline every drag restores. tapCount is passed to both
        /// registrations.
        /// </summary>
        public UI3DButton(GameObject gameObj, int tapCount)
        {
            _button = gameObj.GetComponent<BoxCollider>();
            _initialScale = gameObj.transform.localScale;

            TouchGestureListener.RegisterTapHandler(tapCount, _HandleTap);
            TouchGestureListener.RegisterDragHandler(tapCount, _HandleDrag);                      
        }

        public event EventHandler OnClick
        {
            add
            {
                _OnClick.Register(value);
            }
            remove
            {
                _OnClick.Unregister(value);
            }
        }

        protected override void _DisposeInternal()
        {
            TouchGestureListener.UnregisterTapHandler(_HandleTap);
            TouchGestureListener.UnregisterDragHandler(_HandleDrag);
            _OnClick.Dispose();
        }

        private bool _HandleDrag(TouchGesturePhase gesture, Vector3 startingOrigin, Vector3 endingOrigin)
        {
            // Resetting first means a Stop phase always leaves the button at its starting scale.
            _button.transform.localScale = _initialScale;

            if (gesture != TouchGesturePhase.Stop)
            {
                Ray ray = Camera.main.ScreenPointToRay(endingOrigin);
                RaycastHit hit;

                if (_button.Raycast(ray, out hit, 100f))
                {
                    _button.transform.localScale = _initialScale * 1.1f;
                }
                else
                {
                    _button.transform.localScale = _initialScale;
                }
            }

            // don't consume this gesture
            return false;
        }

        private bool _HandleTap(Vector3 gestureOrigin)
        {
            bool fConsumed = false;

            Ray ray = Camera.main.ScreenPointToRay(gestureOrigin);
            RaycastHit hit;

            // Only this collider is tested, so objects in front of it do not block the tap.
            if (_button.Raycast(ray, out hit, 100f))
            {
                _OnClick.Invoke(this, null);
                fConsumed = true;
            }

            return fConsumed;
        }

        private DisposableEvent _OnClick = new DisposableEvent();
        private BoxCollider _button;
        private Vector3 _initialScale;
    }
}
