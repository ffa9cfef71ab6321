/*
 * Keeps one prefab instance under a parent object, chosen by a variant number, and rebuilds it
 * when the variant changes. Variant 1 loads one prefab; 0 and any other value load the same
 * default. Disposal destroys the instance.
 */
using UnityEngine;

using Mineria.Data;

public sealed class VariantPrefabHolder : DisposableObject {

#region Fields

GameObject _parent;
GameObject _instance;
int        _variant;

#endregion

#region Constructors

public VariantPrefabHolder(GameObject parent, int variant) {
    _parent = parent;
    _variant = variant;
    _CreateInstance();
}

#endregion

#region Methods

public GameObject GetPrefabInstance() { return _instance; }

public int GetVariant() { return _variant; }

public void SetVariant(int value) {
    // Setting the current variant again keeps the existing instance, so references to it stay
    // valid.
    if (_variant != value) {
        _variant = value;
        _CreateInstance();
    }
}

protected override void _DisposeInternal() {
    ReferenceUtil.DestroyAndClear(ref _instance);
}

#endregion

#region Private Methods

void _CreateInstance() {
    // Any instance returned earlier by GetPrefabInstance is destroyed here, before the replacement
    // loads.
    ReferenceUtil.DestroyAndClear(ref _instance);

    switch (_variant) {
    case 0: _instance = ReferenceUtil.LoadPrefab(StringTable.Get2(1990712842)); break;
    case 1: _instance = ReferenceUtil.LoadPrefab(StringTable.Get2(1990712850)); break;
    default: _instance = ReferenceUtil.LoadPrefab(StringTable.Get2(1990712842)); break;
    }

    // With a null parent the instance stays at scene root, so the local position below acts as a
    // world position.
    if (null != _parent) {
        _instance.transform.parent = _parent.transform;
    }
    _instance.transform.localPosition = new Vector3(12.53032f, -20.02944f, 12.53031f);
}

#endregion

}
