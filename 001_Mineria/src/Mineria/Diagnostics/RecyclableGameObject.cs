using Mineria.Data;
using UnityEngine;

namespace Mineria.Diagnostics
{
    /// <summary>
    /// A pooled instance that knows its pool and path, so Recycle hands it back for reuse instead of
    /// destroying it.
    /// </summary>
    public class RecyclableGameObject : MonoBehaviour
    {
        private GameObjectPool m_Pool;
        private string m_Path;

        public static RecyclableGameObject Create(GameObjectPool pool, string path, Transform parent)
        {
            GameObject go = pool.Get(path, parent);
            RecyclableGameObject item = go.GetComponent<RecyclableGameObject>();
            if (item == null)
            {
                item = go.AddComponent<RecyclableGameObject>();
            }
            item.m_Pool = pool;
            item.m_Path = path;
            return item;
        }

        public void Recycle()
        {
            m_Pool.Recycle(m_Path, gameObject);
        }
    }
}
