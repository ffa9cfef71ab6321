using Mineria.Data;
using UnityEngine;

/// <summary>
/// A text shown in the city above a building (a mesh label under the building's view).
/// </summary>
public sealed class NameLabel : DisposableObject
{
    private GameObject _label;

    public NameLabel(Transform parent)
    {
        _label = new GameObject("NameLabel");
        _label.transform.parent = parent;
        _label.AddComponent<TextMesh>();
    }

    public GameObject boh()
    {
        return _label;
    }

    public void boh(string text)
    {
        _label.GetComponent<TextMesh>().text = text;
    }

    protected override void _DisposeInternal()
    {
        ReferenceUtil.DestroyAndClear(ref _label);
    }
}
