using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A text shown on the map: the prefab at resPath (a TextMesh, and a UISpriteArray whose index
/// picks the look, e.g. the owner's faction, both on its root, where they are found also while
/// the map is hidden) placed under a parent.
/// </summary>
public sealed class TextLabel : DisposableObject
{
    private GameObject _mesh;

    public TextLabel(string resPath, Transform parent)
    {
        _mesh = ReferenceUtil.LoadPrefab(resPath);
        _mesh.transform.parent = parent;
    }

    public GameObject MeshObject() { return _mesh; }

    public UISpriteArray MeshRenderer() { return _mesh.GetComponent<UISpriteArray>(); }

    public void SetText(string text) { _mesh.GetComponent<TextMesh>().text = text; }

    public void SetColor(Color color) { _mesh.GetComponent<TextMesh>().color = color; }
    public void SetTextColor(Color color) { SetColor(color); }

    protected override void _DisposeInternal()
    {
        ReferenceUtil.DestroyAndClear(ref _mesh);
    }
}
