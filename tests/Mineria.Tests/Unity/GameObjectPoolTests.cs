/*
 * Checks that a pool of size 1 hands out distinct instances under the given parent, keeps only one
 * recycled instance, deactivated, and reactivates that same instance on the next request.
 */
using Mineria.Data;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class GameObjectPoolTests
{
    [Fact]
    public void RecycledInstancesAreReusedUpToThePoolSize()
    {
        // 1990715880 is the styled button prefab under 001_Mineria/Resources.
        string path = "1990715880";
        Transform parent = new GameObject("parent").transform;
        GameObjectPool pool = new GameObjectPool(1);
        GameObject a = pool.Get(path, parent), b = pool.Get(path, parent);
        Assert.NotSame(a, b);
        Assert.Same(parent, a.transform.parent);
        Assert.NotNull(a.GetChild("1990699542"));

        pool.Recycle(path, a);
        pool.Recycle(path, b);
        UnityHost.Frame();
        Assert.False(a.activeSelf);
        // Only a is held by the size-1 pool, and b is destroyed, which Unity's overloaded ==
        // reports as null.
        Assert.True(b == null);
        Assert.Same(a, pool.Get(path, parent));
        Assert.True(a.activeSelf);

        pool.Dispose();
        Object.DestroyImmediate(parent.gameObject);
    }
}
