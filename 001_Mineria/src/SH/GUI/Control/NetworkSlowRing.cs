/*
 * Moves an NGUI sprite between its editor-set anchors and a fixed bottom-right slot, depending on
 * the current scene's full-screen effect. Start records the relative and absolute part of each
 * anchor, then runs Update once. Update re-checks the scene at most every 0.1 s.
 */
using UnityEngine;

namespace SH.GUI.Control {
    public class NetworkSlowRing : MonoBehaviour {
        UISprite _sprite;
        Vector2 _leftAnchor;
        Vector2 _rightAnchor;
        Vector2 _topAnchor;
        Vector2 _bottomAnchor;
        float _lastCheck;

        void Start() {
            _sprite = GetComponent<UISprite>();
            _leftAnchor.x   = _sprite.leftAnchor.relative;
            _leftAnchor.y   = _sprite.leftAnchor.absolute;
            _rightAnchor.x  = _sprite.rightAnchor.relative;
            _rightAnchor.y  = _sprite.rightAnchor.absolute;
            _topAnchor.x    = _sprite.topAnchor.relative;
            _topAnchor.y    = _sprite.topAnchor.absolute;
            _bottomAnchor.x = _sprite.bottomAnchor.relative;
            _bottomAnchor.y = _sprite.bottomAnchor.absolute;
            Update();
        }
        void Update() {
            if (Time.time - _lastCheck > 0.1f) {
                _lastCheck = Time.time;
                Mineria.GUI.UIDialog.IFullScreenEffect scene = Mineria.GUI.SceneManager.CurrentScene as Mineria.GUI.UIDialog.IFullScreenEffect;
                // A scene that does not implement IFullScreenEffect takes the bottom placement,
                // the same as a blurred scene.
                if (scene != null && scene.Effect != Mineria.GUI.UIDialog.FullScreenEffect.Blur) {
                    _PositionAtDefault();
                } 
                else {
                    _PositionAtBottom();
                }
            }
        }
        /// <summary>
        /// Only the absolute offsets are compared, cast to int; the relative parts are not checked.
        /// </summary>
        bool _IsDefaultPosition() {
            return _sprite.leftAnchor.absolute == (int)_leftAnchor.y &&
                _sprite.rightAnchor.absolute == (int)_rightAnchor.y &&
                _sprite.topAnchor.absolute == (int)_topAnchor.y &&
                _sprite.bottomAnchor.absolute == (int)_bottomAnchor.y;
        }
        void _PositionAtBottom() {
            // The guard means the anchors are rewritten and reset only when the placement changes,
            // not on every check.
            if (_IsDefaultPosition()) {
                // Relative 1 is the anchor target's right edge and 0 is its bottom edge, so the
                // sprite becomes a 70 by 70 box inset 20 units from the bottom-right corner.
                _sprite.leftAnchor.Set(1, -90);
                _sprite.rightAnchor.Set(1, -20);
                _sprite.topAnchor.Set(0, 90);
                _sprite.bottomAnchor.Set(0, 20);
                _sprite.ResetAndUpdateAnchors();
            }
        }
        void _PositionAtDefault() {
            if (!_IsDefaultPosition()) {
                _sprite.leftAnchor.Set(_leftAnchor.x, (int)_leftAnchor.y);
                _sprite.rightAnchor.Set(_rightAnchor.x, (int)_rightAnchor.y);
                _sprite.topAnchor.Set(_topAnchor.x, (int)_topAnchor.y);
                _sprite.bottomAnchor.Set(_bottomAnchor.x, (int)_bottomAnchor.y);
                _sprite.ResetAndUpdateAnchors();
            }
        }
    }
}
