using UnityEngine;
using Xunit;

[Collection("Unity")]
public class ChildLookupTests
{
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void PathsSearchDepthFirstFromEachMatch()
    {
        GameObject root = new GameObject("root");
        GameObject row = Child(Child(root, "panel"), "Row");
        GameObject cell = Child(row, "3");
        GameObject nested = Child(cell, "3");
        Child(root, "Row").AddComponent<BoxCollider>();

        Assert.Same(root, root.GetChild("root"));
        Assert.Same(cell, root.GetChild("Row", 3));
        // A segment may match the previous match itself, so "3/3" stops at the outer one.
        Assert.Same(cell, root.GetChild(new[] { "3", "3" }));
        Assert.Null(root.GetChild("Row", "missing"));
        // Only the first object of the name is asked for the component.
        Assert.Null(root.GetChild<BoxCollider>("Row"));
        Assert.Equal(new[] { "root", "panel", "Row", "3", "3" }, nested.transform.GetGameObjectPath());
        Object.DestroyImmediate(root);
    }
}
