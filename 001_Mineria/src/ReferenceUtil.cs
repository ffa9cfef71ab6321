using System;
using UnityEngine;

public static class ReferenceUtil
{
    public static int? lastCheckedTick = null;

    /// <span class="code-summary">Instantiate a resource into the scene, unparented.</span>
    public static GameObject LoadPrefab(string path)
    {
        // The as-cast yields null when the loaded asset is not a GameObject.
        return UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
    }

    /// <span class="code-summary">Instantiate a resource into the scene, and attach is to a parent object, then return its Game Object</span>
    public static GameObject AddChildComponent(string path, GameObject parentObject)
    {
        // NGUITools.AddChild parents the copy under parentObject. Anchors across the new hierarchy
        // are then set to the OnEnable update mode.
        GameObject obj = NGUITools.AddChild(parentObject, Resources.Load(path) as GameObject);
        UiRefresh.UpdateAnchorsRecursive(obj, UIRect.AnchorUpdate.OnEnable);
        return obj;
    }

    public static T AddChildComponent<T>(string path, GameObject parentObject) where T : class
    {
        // Returns null when the new object has no component of type T.
        return AddChildComponent(path, parentObject).GetComponent(typeof(T)) as T;
    }

    public static T GetOrCreateSingleton<T>() where T : UnityEngine.MonoBehaviour
    {
        // If we haven't gotten a Game Singleton.
        T m = null;
        // While lastCheckedTick is unset, every call searches. Once it is set, a call whose thread
        // id differs returns null without searching or creating anything.
        if (!lastCheckedTick.HasValue || StorageHelper.GetThreadId() == lastCheckedTick.Value)
        {
            try
            {
                // Search for an instance already in the scene.
                m = UnityEngine.Object.FindObjectOfType(typeof(T)) as T;

                // If we didn't find one in the scene, create one.
                if (Equals(m, null))
                {
                    GameObject singleton = new GameObject(typeof(T).FullName);
                    // The holder object survives scene loads, so later calls find it instead of
                    // creating another.
                    UnityEngine.Object.DontDestroyOnLoad(singleton);
                    m = singleton.AddComponent<T>();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(string.Format(StringTable.Get2(1990704337), e.ToString(), e.StackTrace));
                // The exception is logged and rethrown, so callers still see it.
                throw e;
            }
        }
        return m;
    }

    public static void DestroySafely<T>(T t)
    {
        // Null is a no-op. Anything IDisposable is disposed, but only a GameObject is also
        // destroyed, and it is destroyed immediately.
        if (!Equals(t, null))
        {
            System.IDisposable idisposable = t as System.IDisposable;
            if (idisposable != null)
            {
                idisposable.Dispose();
            }

            if (t is GameObject)
            {
                UnityEngine.Object.DestroyImmediate(t as GameObject);
            }
        }
    }

    public static void DestroyAndClear<T>(ref T t)
    {
        DestroySafely<T>(t);
        // Clearing the caller's reference makes a repeated call a no-op.
        t = default(T);
    }

    // Generic Arrays

    public static T[] CloneArray<T>(T[] r)
    {
        // Makes a shallow copy. A null array throws.
        T[] clone = new T[r.Length];
        Array.Copy(r, clone, r.Length);
        return clone;
    }

    public static T CloneIfCloneable<T>(this T r)
    {
        T clone = default(T);
        // Returns default(T), not r, when r is not ICloneable.
        if (r is ICloneable)
        {
            clone = (T)(r as ICloneable).Clone();
        }
        return clone;
    }
}
