/*
 * Spawns pooled explosion effects and avoids repeating them through a static map from tile label
 * to a bitmask with one bit per explosion Id. NotifyExplosion skips the spawn when the bit for
 * info.Id is already set at that tile. It sets the bit only for Rank 0 records, and
 * _OnExplosionDone, when invoked, clears it and returns the object to the pool on a later update.
 * ClearExplosionMap drops every entry at once, and SingleShot bypasses both the pool and the map.
 */
namespace SH.View
{
    using Mineria.Data;
    using Mineria.Audio;
    using Mineria.Utils;
    using UnityEngine;
    using System.Collections.Generic;

    public class ExplosionView
        : MonoBehaviour
    {
        private DataRecord _info;
        private GameObject _obj;
        private GameObjectPool _pool;
        private string _position;

        /// <summary>
        /// Keyed by tile label; each value holds one bit per explosion Id currently showing at that
        /// tile.
        /// </summary>
        private static Dictionary<string, long> s_mapView = new Dictionary<string, long>();
        public static void NotifyExplosion(Vector3 pos, DataRecord info
            , GameObjectPool pool, Transform parent)
        {
            var posStr = CoordinateConverter.TileLabel(pos);
            // The bit for this Id: Id 2 gives 4.
            long explosionMap = 1 << info.Id;
            long map = 0;
            // A tile not seen before gets an entry with an empty mask.
            if (!s_mapView.TryGetValue(posStr, out map))
            {
                map = 0;
                s_mapView.Add(posStr, map);
            }
            if ((map & explosionMap) == 0)
            {
                var obj = pool.Get(info.Label, parent);
                obj.transform.localPosition = pos;
                var viewObj = obj.GetComponent<ExplosionView>();
                viewObj._pool = pool;
                viewObj._position = posStr;
                viewObj._info = info;
                viewObj._obj = obj;
                // Objects with no SpriteRenderer are moved back by the oblique offset.
                if (viewObj.GetComponent<SpriteRenderer>() == null)
                    viewObj.transform.localPosition -= DialogRoot.ObliqueOffsetRef();
                obj.EnableParticleEffect();

                if (!string.IsNullOrEmpty(info.Key))
                    AudioManager.PlaySound(info.Key);

                // Only Rank 0 records block repeats; explosions of other ranks can stack on the
                // same tile.
                if (info.Rank == 0)
                    s_mapView[posStr] = map | explosionMap;

                // Id 2 also shakes the camera, if a shake controller sits on the main camera or
                // one of its parents.
                if (info.Id == 2
                    && Camera.main != null)
                {
                    var shake = Camera.main.GetComponentInParent
                        <SH.Controller.CameraControllerShake>();
                    if (shake != null)
                        shake.Shake();
                }
            }
        }

        public static void SingleShot(Vector3 pos, DataRecord info, Transform parent)
        {
            // Loaded directly, not taken from the pool, and never recorded in the map.
            var obj = ReferenceUtil.LoadPrefab(info.Label);
            if (obj != null)
            {
                obj.transform.parent = parent;
                obj.transform.localPosition = pos;

                if (!string.IsNullOrEmpty(info.Key))
                    AudioManager.PlaySound(info.Key);
            }
        }

        public static void ClearExplosionMap()
        {
            s_mapView.Clear();
        }

        private void _OnExplosionDone()
        {
            // Deferred through UpdateManager so the cleanup runs later in the update loop.
            UpdateManager.BeginInvoke(() =>
            {
                if (_info != null)
                {
                    long explosionMap = 1 << _info.Id;
                    long map = 0;
                    if (!s_mapView.TryGetValue(_position, out map))
                    {
                        map = 0;
                        s_mapView.Add(_position, map);
                    }
                    // Clears only this Id's bit, so other Ids at the same tile stay blocked.
                    s_mapView[_position] = map & ~explosionMap;
                }
                if (_obj)
                {
                    _obj.DisableParticleEffect();
                    // Returned under the same Label it was taken with.
                    _pool.Recycle(_info.Label, _obj);
                }
                _info = null;
                _pool = null;
                _obj = null;
            });
        }
    }
}
