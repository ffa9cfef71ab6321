/*
 * Picks a spawn point for a projectile from a stored firing angle and hands the projectile to
 * AmmoView, which takes its object from a pool shared by every emitter. SetAmmoInfo must run first
 * to store the parent, endpoints, ammo, angle and offset. EmitAmmo then uses the ammo once and
 * clears it, so later calls do nothing until SetAmmoInfo runs again. The angle is sorted into
 * 45-degree sectors, each giving a direction label. The label picks one of five authored
 * positions, and the east-side directions reuse the west-side ones, mirrored on x when FlipX is
 * set and the facing does not match.
 */
namespace SH.View
{
    using UnityEngine;

    public class AmmoEmitter
        : MonoBehaviour
    {
        /// <summary>
        /// Offsets in this emitter's local space; E, NE and SE reuse W, NW and SW, so five fields
        /// cover eight directions.
        /// </summary>
        public Vector3 AmmoPosN;
        public Vector3 AmmoPosNW;
        public Vector3 AmmoPosW;
        public Vector3 AmmoPosSW;
        public Vector3 AmmoPosS;
        /// <summary>
        /// Together with FlipX, decides whether a reused west-side or east-side position has its x
        /// negated.
        /// </summary>
        public bool IsFacingEast;
        public bool FlipX;

        private Transform _parent;
        private IVectorPair _source;
        private IVectorPair _target;
        private IMarch _ammo;
        private float _direction;
        private Vector3 _offset;
        /// <summary>
        /// Static, so every emitter and AmmoView draw from and recycle into this one pool, which
        /// the AmmoPool property exposes.
        /// </summary>
        private static Mineria.Data.GameObjectPool s_pool =
            new Mineria.Data.GameObjectPool(20);
        public static Mineria.Data.GameObjectPool AmmoPool
        {
            get { return s_pool; }
        }

        /// <summary>
        /// Only stores values; nothing is created until EmitAmmo consumes them.
        /// </summary>
        public void SetAmmoInfo(Transform parent, IVectorPair source
            , IVectorPair target, IMarch ammo, float direction, Vector3 offset)
        {
            _parent = parent;
            _source = source;
            _target = target;
            _ammo = ammo;
            _offset = offset;
            _direction = direction;
        }

        /// <summary>
        /// The passed-in direction is overwritten by the label computed from the stored angle, and
        /// is used as given only when no sector test matches.
        /// </summary>
        public void EmitAmmo(string direction)
        {
            // A disabled component, or one with no pending ammo, emits nothing.
            if (enabled && _ammo != null)
            {
                // Wraps the stored angle into [-180, 180) and writes it back: 370 becomes 10, and
                // -200 becomes 160.
                while (_direction >= 180f)
                    _direction -= 360;
                while (_direction < -180f)
                    _direction += 360;

                // Sectors are 45 degrees wide and centred on multiples of 45: 0 is N, 90 is E and
                // -90 is W, and both ends next to ±180 give S; for example, -100 falls in [-112.5,
                // -67.5) and gives W.
                if (-180f <= _direction && _direction < -157.5f)
                    direction = AnimationMotion.S;
                else if (-157.5f <= _direction && _direction < -112.5f)
                    direction = AnimationMotion.SW;
                else if (-112.5f <= _direction && _direction < -67.5f)
                    direction = AnimationMotion.W;
                else if (-67.5f <= _direction && _direction < -22.5f)
                    direction = AnimationMotion.NW;
                else if (-22.5f <= _direction && _direction < 22.5f)
                    direction = AnimationMotion.N;
                else if (22.5f <= _direction && _direction < 67.5f)
                    direction = AnimationMotion.NE;
                else if (67.5f <= _direction && _direction < 112.5f)
                    direction = AnimationMotion.E;
                else if (112.5f <= _direction && _direction < 157.5f)
                    direction = AnimationMotion.SE;
                else if (157.5f <= _direction && _direction < 180f)
                    direction = AnimationMotion.S;

                // Fallback for any label that none of the cases below matches.
                var pos = AmmoPosW;
                switch (direction)
                {
                    case AnimationMotion.N:
                        pos = AmmoPosN;
                        break;
                    case AnimationMotion.NW:
                        pos = AmmoPosNW;
                        // The NW position is authored for a west-facing sprite, so a flipped
                        // east-facing one mirrors it.
                        if (IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    // NE reuses the NW position and is mirrored when the sprite is flipped and not
                    // facing east.
                    case AnimationMotion.NE:
                        pos = AmmoPosNW;
                        if (!IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    case AnimationMotion.W:
                        pos = AmmoPosW;
                        if (IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    case AnimationMotion.E:
                        pos = AmmoPosW;
                        if (!IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    case AnimationMotion.SW:
                        pos = AmmoPosSW;
                        if (IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    case AnimationMotion.SE:
                        pos = AmmoPosSW;
                        if (!IsFacingEast && FlipX)
                            pos.x *= -1;
                        break;
                    case AnimationMotion.S:
                        pos = AmmoPosS;
                        break;
                }

                // TransformPoint turns the local offset into a world-space point before it is
                // passed as the start position.
                AmmoView.CreateAmmo(s_pool, _parent
                    , transform.TransformPoint(pos)
                    , _offset, _source, _target, _ammo);
                // Clearing the ammo makes each SetAmmoInfo yield at most one projectile.
                _ammo = null;
            }
        }
    }
}
