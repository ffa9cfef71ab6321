/*
 * Reuses instances of one prefab. Get hands out a parked instance or loads a new one from the
 * path. Recycle parks an instance, inactive, on a stack until the stack holds poolSize of them.
 * Disposing destroys only the parked instances; those still handed out are left alone.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mineria.Data
{
    /// <summary>
    /// Instances of one prefab. Recycled instances are deactivated and kept, up to the pool size,
    /// for the next Get; beyond that they are destroyed.
    /// </summary>
    public class SingleGameObjectPool : DisposableObject
    {
        public SingleGameObjectPool(string path, int poolSize)
        {
            _path = path;
            _poolSize = poolSize;
        }

        public GameObject Get(Transform parent)
        {
            GameObject obj = null;
            // Unity's equality treats destroyed objects as null, so parked instances destroyed
            // elsewhere are popped and skipped.
            while (obj == null && _free.Count > 0)
            {
                obj = _free.Pop();
            }
            if (obj == null)
            {
                obj = ReferenceUtil.LoadPrefab(_path);
            }
            // Assigning transform.parent keeps the world position, and the instance is activated
            // only after it has been parented.
            obj.transform.parent = parent;
            obj.SetActive(true);
            return obj;
        }

        public void Recycle(GameObject obj)
        {
            // A pool size of zero or less destroys every recycled instance; Destroy takes effect
            // at the end of the frame.
            if (_free.Count < _poolSize)
            {
                obj.SetActive(false);
                _free.Push(obj);
            }
            else
            {
                Object.Destroy(obj);
            }
        }

        protected override void _DisposeInternal()
        {
            while (_free.Count > 0)
            {
                GameObject obj = _free.Pop();
                if (obj != null)
                {
                    Object.Destroy(obj);
                }
            }
        }

        private string _path;
        private int _poolSize;
        private Stack<GameObject> _free = new Stack<GameObject>();
    }
}
