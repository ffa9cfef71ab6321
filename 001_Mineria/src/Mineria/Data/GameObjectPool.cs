/*
 * Keeps one SingleGameObjectPool per resource path. Each pool is created with the same pool size
 * the first time its path is passed to Get or Recycle. Get and Recycle simply forward to that
 * path's pool, so each path's objects stay in their own pool.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mineria.Data
{
    public class GameObjectPool : DisposableObject
    {
        public GameObjectPool(int poolSize)
        {
            _poolSize = poolSize;
            _mapPool = new Dictionary<string, SingleGameObjectPool>();
        }

        public GameObject Get(string path, Transform parent)
        {
            return _GetPool(path).Get(parent);
        }

        public void Recycle(string path, GameObject a)
        {
            _GetPool(path).Recycle(a);
        }

        public void ClearPool()
        {
            // Each inner pool is disposed before the map is emptied, and later Get or Recycle
            // calls create fresh pools.
            if (_mapPool != null)
            {
                foreach (SingleGameObjectPool pool in _mapPool.Values)
                {
                    pool.Dispose();
                }

                _mapPool.Clear();
            }
        }

        protected override void _DisposeInternal()
        {
            ClearPool();
        }

        private SingleGameObjectPool _GetPool(string path)
        {
            SingleGameObjectPool pPool;

            // Get our pool
            if (!_mapPool.TryGetValue(path, out pPool))
            {
                pPool = new SingleGameObjectPool(path, _poolSize);
                _mapPool.Add(path, pPool);
            }

            return pPool;
        }

        private Dictionary<string, SingleGameObjectPool> _mapPool;

        private int _poolSize;
    }
}
