/*
 * Replaces whatever UIPrefabLoader components the target carries with two new loaders, a shape
 * loader at depth 55 and a symbol loader at depth 56. Both anchor to the target with zero margins,
 * zero offset and rotation, and unit scale. SetStyle stores a BadgeStyle and pushes its shape and
 * symbol prefabs into the two loaders. It then tints the shape's widgets with the style's colour.
 * The constructor ends by applying BadgeStyle.Unpack(0), so both loaders are filled before any
 * caller sets a style.
 */
using System.Collections.Generic;

using UnityEngine;

using Mineria.GUI;

/// <summary>
/// Shows a shape and a symbol on top of it on the same object.
/// </summary>
public sealed class DualLayerPrefabView {

#region Fields

UIPrefabLoader _shapeLoader;
UIPrefabLoader _symbolLoader;
BadgeStyle     _style;

#endregion

#region Constructors

public DualLayerPrefabView(GameObject target) {
    UIPrefabLoader[] loaders = target.GetComponents<UIPrefabLoader>();
    if (loaders != null) {
        for (int i = 0; i < loaders.Length; ++i) {
            // Each old loader has its Prefab cleared while the component still exists, before the
            // components are removed.
            loaders[i].Prefab = null;
        }
        MineriaExtensions.RemoveComponents<UIPrefabLoader>(target);
    }

    _shapeLoader = target.AddComponent<UIPrefabLoader>();
    _symbolLoader = target.AddComponent<UIPrefabLoader>();

    _shapeLoader.Offset = Vector3.zero;
    _shapeLoader.Rotation = Vector3.zero;
    _shapeLoader.Scale = Vector3.one;
    _shapeLoader.Depth = 55;
    _shapeLoader.IsUIObject = true;
    _shapeLoader.AnchorTarget = target.transform;
    _shapeLoader.Left = _shapeLoader.Right = _shapeLoader.Bottom = _shapeLoader.Top = 0;

    _symbolLoader.Offset = Vector3.zero;
    _symbolLoader.Rotation = Vector3.zero;
    _symbolLoader.Scale = Vector3.one;
    _symbolLoader.Depth = 56;
    _symbolLoader.IsUIObject = true;
    _symbolLoader.AnchorTarget = target.transform;
    _symbolLoader.Left = _symbolLoader.Right = _symbolLoader.Bottom = _symbolLoader.Top = 0;

    SetStyle(BadgeStyle.Unpack(0));
}

#endregion

#region Methods

public BadgeStyle GetStyle() { return _style; }

public void SetStyle(BadgeStyle value) {
    _style = value;
    _UpdatePrefabs();
}

#endregion

#region Private Methods

void _UpdatePrefabs() {
    // A null style is still stored, so GetStyle returns null, but both loaders keep their previous
    // prefabs and colours.
    if (_style != null) {
        _symbolLoader.Prefab = _style.Symbol;
        _shapeLoader.Prefab = _style.Shape;
        // Only widgets under the shape's loaded object are tinted, and this happens right after
        // the Prefab assignment; the symbol keeps its own colours.
        List<UIWidget> widgets = MineriaExtensions.GetAllComponents<UIWidget>(_shapeLoader.LoadedObject);
        for (int i = 0; i < widgets.Count; ++i) {
            widgets[i].color = _style.Color;
        }
    }
}

#endregion

}
