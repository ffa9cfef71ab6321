/*
 * Flies a pooled projectile from its start point toward a target over the time from creation until
 * the ammo's ArrivalTime, then triggers an explosion and returns the object to the pool.
 * CreateAmmo takes an object by the ammo's name, resets all per-flight state and places it. Update
 * then moves it each frame until the hit time, after which it fires ExplosionView.NotifyExplosion
 * once, guarded by _isHit, and recycles at once or after Info.Delay milliseconds. Info.Count
 * changes the behaviour: 1 gives an arcing path. With 2, the projectile turns toward the target on
 * screen, and when the target is under 5 tiles away it flies hidden and is ended by a delayed
 * _LaunchMissile.
 */
namespace SH.View
{
    using System.Collections;
    using UnityEngine;

    public partial class AmmoView
        : MonoBehaviour
    {
        private float _emitTime;
        private float _hitTime;
        private Mineria.Data.GameObjectPool _pool;
        private GameObject _obj;
        private IVectorPair _source;
        private IVectorPair _target;
        private IMarch _ammo;
        private Vector3 _start;
        private Vector3 _offset;
        private bool _isHit;

        public static AmmoView CreateAmmo(Mineria.Data.GameObjectPool pool
            , Transform parent, Vector3 initPos, Vector3 offset
            , IVectorPair source, IVectorPair target, IMarch ammo)
        {
            var obj = pool.Get(ammo.Info.Name, parent);
            // Puts the pooled object into an inactive, effect-free state before its fields are
            // reassigned.
            _DisableEffect(obj);
            var ammoView = obj.GetComponent<AmmoView>();
            // A pooled object may lack the component on first use; once added, it stays on the
            // object across reuses.
            if (ammoView == null)
                ammoView = obj.AddComponent<AmmoView>();
            ammoView._pool = pool;
            ammoView._obj = obj;
            ammoView._source = source;
            ammoView._target = target;
            ammoView._ammo = ammo;
            // A recycled instance keeps _isHit true from its last flight, so without this reset it
            // would never explode again.
            ammoView._isHit = false;
            ammoView._emitTime = Time.time;
            ammoView._hitTime = ammo.ArrivalTime;
            ammoView._start = initPos;
            ammoView._offset = offset;
            // The rotation reads _start and the target position, so it must come after both are
            // set.
            ammoView._UpdateRotation();

            obj.transform.localPosition = initPos;
            _EnableEffect(obj);
            if (ammoView._ammo.Info.Count == 2)
            {
                var sourcePos = ammoView._SourcePosition;
                var targetPos = ammoView._TargetPosition;
                // Distance is measured in tile units, after converting both world positions.
                if (Vector2.Distance(CoordinateConverter.WorldToTile(sourcePos)
                    , CoordinateConverter.WorldToTile(targetPos)) < 5f)
                {
                    // Update does not run on an inactive object, so only the scheduled
                    // _LaunchMissile ends this shot.
                    obj.SetActive(false);
                    // The delay runs to 0.1 s past arrival: an arrival 2.0 s ahead gives 2.1 s.
                    Mineria.Utils.UpdateManager.BeginInvoke(ammoView._LaunchMissile
                        , ammo.ArrivalTime - Time.time + 0.1f);
                }
            }

            return ammoView;
        }

        protected void _Recycle()
        {
            // Unity's null check: a destroyed object is not returned to the pool, but the fields
            // are cleared either way.
            if (_obj)
            {
                _DisableEffect(_obj);
                _pool.Recycle(_ammo.Info.Name, _obj);
            }
            _pool = null;
            _target = null;
            _obj = null;
            _ammo = null;
        }

        private Vector3 _SourcePosition
        {
            get { return _source.StartPosition; }
        }

        private Vector3 _TargetPosition
        {
            get
            {
                // Arcing shots (Count 1) with Ratio above 0.5 aim at the target's EndPosition, all
                // others at its StartPosition, and the offset is added in both cases.
                return (_ammo.Info.Count == 1
                        && _ammo.Info.Ratio > .5f
                    ? _target.EndPosition
                    : _target.StartPosition) + _offset;
            }
        }

        private static void _EnableEffect(GameObject obj)
        {
            obj.SetActive(true);
            obj.EnableParticleEffect();
        }

        private static void _DisableEffect(GameObject obj)
        {
            obj.DisableParticleEffect();
            obj.SetActive(false);
        }

        /// <summary>
        /// Ends a shot hidden for its short range: the target explodes and the object goes back to
        /// the pool.
        /// </summary>
        private void _LaunchMissile()
        {
            // _isHit stops a second explosion if the shot already ended.
            if (_obj && !_isHit)
            {
                _isHit = true;
                ExplosionView.NotifyExplosion(_TargetPosition, _ammo.Info, _pool, transform.parent);
                _Recycle();
            }
        }

        private IEnumerator _RecycleAsync()
        {
            // Delay is in milliseconds: 250 waits 0.25 s.
            yield return new WaitForSeconds(_ammo.Info.Delay / 1000f);
            _Recycle();
        }

        private Vector3 _CalculatePosition(float ratio)
        {
            // Straight-line base from _start to the target shifted back three tiles along the
            // oblique offset; ratio 0 is the start and 1 the end.
            Vector3 pos = Vector3.Lerp(_start
                , _TargetPosition - DialogRoot.ObliqueOffsetRef() * CoordinateConverter.TileSize * 3
                , ratio);
            if (_ammo.Info.Count == 1)
            {
                float dist = Vector3.Distance(_start, _TargetPosition) / 2;
                // Adds a parabola to y that is zero at ratio 0 and 1 and peaks at dist*Ratio at
                // 0.5: with dist 4 and Ratio 1, ratio 0.25 adds 4 - 16*0.0625 = 3.
                float height = dist * _ammo.Info.Ratio - dist * _ammo.Info.Ratio
                    / .25f * (ratio - .5f) * (ratio - .5f) + pos.y;

                pos = new Vector3(pos.x, height, pos.z);
            }
            return pos;
        }

        private Quaternion _CalculateRotation(Vector3 direction)
        {
            // Flattens to the screen plane so only the z angle is computed; the existing x and y
            // rotations are kept.
            direction.z = 0;
            var destRot = Quaternion.FromToRotation(Vector3.right, direction);
            var curRot = transform.localRotation.eulerAngles;
            return Quaternion.Euler(new Vector3(curRot.x, curRot.y
                , destRot.eulerAngles.z));
        }

        private void _UpdateRotation()
        {
            // Only Count 2 ammo turns, using the screen-space difference so the angle matches what
            // the camera shows.
            if (_ammo.Info.Count == 2
                && Camera.main != null)
            {
                transform.localRotation = _CalculateRotation(Camera.main.WorldToScreenPoint(
                    _TargetPosition) - Camera.main.WorldToScreenPoint(_start));
            }
        }

        private void Update()
        {
            if (Time.time < _hitTime)
            {
                // The ratio grows from 0 at emit time to 1 at hit time, for example 0.5 halfway
                // through the flight.
                transform.localPosition = _CalculatePosition((Time.time - _emitTime)
                    / (_hitTime - _emitTime));
                _UpdateRotation();
            }
            else if (!_isHit)
            {
                // Set before notifying so the explosion fires only once.
                _isHit = true;
                if (_obj)
                {
                    ExplosionView.NotifyExplosion(_TargetPosition, _ammo.Info
                        , _pool, transform.parent);
                    // StartCoroutine cannot run on an inactive object, so such objects are
                    // recycled immediately.
                    if (_ammo.Info.Delay > 0
                        && gameObject.activeSelf)
                        StartCoroutine(_RecycleAsync());
                    else
                        _Recycle();
                }
            }
        }
    }
}
