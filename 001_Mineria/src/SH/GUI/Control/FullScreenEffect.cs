/*
 * Switches the screen between three states through the Effect setter. Blur closes light-dismiss
 * and persistent notification dialogs, hides the HUD and blurs the main camera's view. BottomHalf
 * and Disabled both remove the blur and show the HUD again, and they differ only in whether
 * BottomHalf is shown. The blur uses the camera's BlurEffect component when image effects are
 * supported and not disabled; otherwise it uses a prefab quad sized to the view. _TurnOnBlur
 * caches Camera.main so that _TurnOffBlur toggles the same camera.
 */
using UnityEngine;

namespace SH.GUI.Control {
    public class FullScreenEffect : MonoBehaviour {
        Camera _mainCamera;
        GameObject _blurObject;

        public GameObject HUD;
        public GameObject BottomHalf;
        public string BlurTexturePath;
        public bool DisableHardwareBlur;
        Mineria.GUI.UIDialog.FullScreenEffect _effect;

        public bool HardwareBlurSupported {
            get{ return SystemInfo.supportsImageEffects && !DisableHardwareBlur; }
        }
        GameObject _blurBG {
            get{
                if (_blurObject == null) {
                    _blurObject = ReferenceUtil.LoadPrefab(BlurTexturePath);
                }
                return _blurObject;
            }
        }

        public Mineria.GUI.UIDialog.FullScreenEffect Effect {
            get{ return _effect; }
            set {
                // Setting the current value again skips the switch, so repeating Blur does not
                // close dialogs again or restart the blur.
                if (_effect != value) {
                    switch ((Mineria.GUI.UIDialog.FullScreenEffect)value) {
                    case Mineria.GUI.UIDialog.FullScreenEffect.Blur:
                        Mineria.GUI.UIDialog.ClearLightDismissDialogs();
                        Mineria.GUI.UIDialog.CloseDialogOfType( typeof(IPersistentNotificationDialog) );
                        if (BottomHalf != null) {
                            BottomHalf.SetActive( true );
                        }
                        _TurnOnBlur();
                        break;
                    case Mineria.GUI.UIDialog.FullScreenEffect.BottomHalf:
                        _TurnOffBlur();
                        if (BottomHalf != null) {
                            BottomHalf.SetActive( false );
                        }
                        break;
                    case Mineria.GUI.UIDialog.FullScreenEffect.Disabled:
                        _TurnOffBlur();
                        if (BottomHalf != null) {
                            BottomHalf.SetActive( true );
                        }
                        break;
                    }
                    _effect = value;
                }
            }
        }

        void Start() {
            gameObject.RemoveComponents<UITexture>();
        }

        void _TurnOnBlur() {
            _mainCamera = Camera.main;

            if (HUD != null) {
                HUD.SetActive( false );
            }

            if (_mainCamera != null) {
                if (HardwareBlurSupported) {
                    (_mainCamera.GetComponent("BlurEffect") as MonoBehaviour).enabled = true;
                }
                else {
                    _blurBG.SetActive( true );
                    _blurBG.transform.parent = _mainCamera.transform.parent;
                    // The quad goes under the camera's parent, one unit further along that
                    // parent's z axis than the camera.
                    _blurBG.transform.localPosition = _mainCamera.transform.localPosition + new Vector3( 0, 0, 1 );
                    _blurBG.transform.localRotation = Quaternion.identity;
                    // The quad matches the orthographic view: its height is twice orthographicSize
                    // and its width adds the aspect ratio. Size 5 on a 1920x1080 screen gives
                    // about 17.8 by 10.
                    _blurBG.transform.localScale    = new Vector3( _mainCamera.orthographicSize * 2 * Screen.width / Screen.height, _mainCamera.orthographicSize * 2, 1 );
                }
            }
        }
        void _TurnOffBlur() {
            if (HUD != null) {
                HUD.SetActive( true );
            }

            if (_mainCamera != null) {
                if (HardwareBlurSupported) {
                    (_mainCamera.GetComponent("BlurEffect") as MonoBehaviour).enabled = false;
                }
                else {
                    _blurBG.SetActive( false );
                }
            }
            // Once the camera is cleared, a second turn-off only re-shows the HUD, and the next
            // _TurnOnBlur reads Camera.main again.
            _mainCamera = null;
        }
    }
}
