/*
 * Attaches a loaded HUD prefab, with an optional UI3DSlider and a text message, to a parent object
 * and keeps its base offset. The offset is either given, taken from the parent's UIPrefabLoader,
 * or computed from the parent's renderer bounds and a tile count. SetText shows or hides the
 * message, writing it to the main TextMesh and to a child TextMesh, and disposal destroys the
 * prefab.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

using UnityEngine;

public sealed class SliderLabel : DisposableObject {
    #region constructors
    public SliderLabel(GameObject parent, int offsetIndex) {
        _Initialize(parent, StringTable.Get2(1990718378), _FindOffset(parent, offsetIndex));
    }
    public SliderLabel(GameObject parent, string resPath, int offsetIndex) {
        _Initialize(parent, resPath, _FindOffset(parent, offsetIndex));
    }
    public SliderLabel(GameObject parent, string resPath, Vector3 offset) {
        _Initialize(parent, resPath, offset);
    }
    #endregion

    #region methods: public
    public Vector3 GetOffset() {
        return _offset;
    }

    public GameObject GetRoot() {
        return _hudItemHelp;
    }

    public UI3DSlider GetSlider() {
        return _hudSlider;
    }

    public string GetText() {
        // A hidden message reads as the empty string, matching how SetText hides empty input.
        return !_hudMessage.gameObject.activeSelf ? string.Empty : _hudMessage.text;
    }
    public void SetText(string msg) {
        if(string.IsNullOrEmpty(msg)) {
            _hudMessage.gameObject.SetActive(false);
            // Clearing the text also puts the root back at its base offset.
            _hudItemHelp.transform.localPosition = _offset;
        } else {
            _hudMessage.gameObject.SetActive(true);
            _hudMessage.text = msg;
            _hudMessage.gameObject.GetChild<TextMesh>(StringTable.Get2(1990712486)).text = msg;
        }
    }
    
    public Color GetColor() {
        return _hudMessage.color;
    }
    public void SetColor(Color color) {
        _hudMessage.color = color;
    }
    #endregion

    #region methods: private
    Vector3 _FindOffset(GameObject parent, int offsetIndex) {
        // A loader's offset wins, and offsetIndex is then ignored.
        UIPrefabLoader loader = parent.GetComponent<UIPrefabLoader>();
        if(loader != null) {
            return loader.Offset;
        } 
        // else, calculate from the renderer's box
        return parent.transform.InverseTransformPoint(
            parent.transform.position.x + CoordinateConverter.TileSize * offsetIndex * 0.9f,
            parent.GetOutermostRendererBounds().max.y,
            parent.transform.position.z + CoordinateConverter.TileSize * offsetIndex * 0.9f);
    }

    void _Initialize(GameObject parent, string resPath, Vector3 offset) {
        _offset = offset;

        // ItemHelp
        _hudItemHelp = ReferenceUtil.LoadPrefab(resPath);
        // Parenting comes first so the offset is applied in the parent's local space.
        _hudItemHelp.transform.parent = parent.transform;
        _hudItemHelp.transform.localPosition = offset;

        // UI3DSlider
        _hudSlider = _hudItemHelp.GetComponent<UI3DSlider>();
        _hudMessage = _hudItemHelp.GetChild<TextMesh>(StringTable.Get2(1990712296));
        // Width and message placement change only when the prefab has a slider; the message is
        // then raised to 0.4 and moved to -0.2 in z.
        if(_hudSlider != null) {
            _hudSlider.Width = 150;
            _hudMessage.transform.localPosition = new Vector3(0, 0.4f, -0.2f);
        }
    }

    protected override void _DisposeInternal() {
        _hudSlider = null;
        // Destroys the prefab and clears the field through the ref argument.
        ReferenceUtil.DestroyAndClear(ref _hudItemHelp);
    }
    #endregion

    #region attributes
    Vector3 _offset;            // Standard offset from parent GameObject
    GameObject _hudItemHelp;

    UI3DSlider _hudSlider;      // UI3DSlide component on _hudItemHelp
    // Messages overwrite the Slider Context
    TextMesh _hudMessage;       // Message displayed in _hudItemHelp
    #endregion
}
