/*
 * Draws an animated trail of flat steps on the ground from a source tile toward a target tile,
 * keeping only the steps whose tiles fall inside ViewRect. SetDirection, or a new ViewRect,
 * rebuilds the trail: it places and rotates the object, finds the visible step range, may attach a
 * target marker, and writes one quad per step into a fresh mesh. Each frame, Update shifts the
 * quads' horizontal UVs so the texture scrolls, and the cycle restarts every StepSpeed seconds.
 */
using UnityEngine;
using System;

namespace SH.GUI.Control {
    public class MarchDirection : MonoBehaviour {
        public Material         ArrowMaterial;

        /// <summary>
        /// x is the alpha at the source end and y at the far end. Equal values, whatever they are,
        /// leave every step fully opaque.
        /// </summary>
        Vector2 _alpha      = Vector2.one;      // Initial and final alpha value
        float   _stepWidth  = 0.08f;            // Width of a single step
        float   _stepHeight = 0.035f;           // Height of a single step
        /// <summary>
        /// This is seconds per scroll cycle, so larger values scroll more slowly.
        /// </summary>
        float   _stepSpeed  = 4;                // Animation speed
        float   _fadeThreshold = 0.5f;          // Alpha vertex color transition threshold
        Color32 _color      = Color.white;      // Trail color

        int             _startIndex;
        int             _stopIndex;
        int             _length;

        float           _lastReset;
        Vector2         _source;
        Vector2         _target;
        MeshFilter      _mesh;
        GameObject      _targetAnim;
        Mineria.Data.Rectangle   _viewRect;

        public Vector2 Alpha {
            get { return _alpha; }
            set { _alpha = value; }
        }
        public float StepWidth {
            get { return _stepWidth; }
            set { _stepWidth = value; }
        }
        public float StepHeight {
            get { return _stepHeight; }
            set { _stepHeight = value; }
        }
        public float StepSpeed {
            get { return _stepSpeed; }
            set { _stepSpeed = value; }
        }
        public float FadeThreshold {
            get { return _fadeThreshold; }
            set { _fadeThreshold = value; }
        }
        public Color32 TrailColor {
            get { return _color; }
            set { _color = value; }
        }

        public void SetDirection(Vector2 src, Vector2 target, int length) {
            _source = src;
            _target = target;
            _length = length;
            _UpdateMarchDirection();
        }
        public Mineria.Data.Rectangle ViewRect {
            get { return _viewRect; }
            set { 
                // Only a different Rectangle instance triggers a rebuild; changing the fields of
                // the current instance does not.
                if (!object.ReferenceEquals( _viewRect, value )) {
                    _viewRect = value;
                    _UpdateMarchDirection();
                }
            }
        }
        void _UpdateMarchDirection() {
            transform.localPosition = CoordinateConverter.TileToWorld( _source ) + new Vector3( 0.5f * CoordinateConverter.TileSize, 0.01f, 0.5f * CoordinateConverter.TileSize );

            float distance = Vector3.Distance( CoordinateConverter.TileToWorld( _source ), CoordinateConverter.TileToWorld( _target ) );
            if (distance > 0 && _viewRect != null) {
                // Steps are laid along the rotated local x axis; the rotation is the signed angle
                // of source minus target, less 45 degrees, about y.
                gameObject.transform.localRotation = Quaternion.Euler( 0, MathUtils.SignedAngle( _source - _target ) - 45, 0 );
                // The step count is truncated: a distance of 1.0 with 0.08-wide steps gives 12.
                int stopIndex = (int)(distance / _stepWidth);
                // Start set to the count and stop set to 0 form an inverted range that the scans
                // narrow. With 12 steps and none inside the view, the count computed later is 0 -
                // 12 + 1, and no new mesh is made.
                _startIndex = stopIndex;
                _stopIndex  = 0;
                if (_length >= 0) {
                    for (int i = 0; i < stopIndex; ++i) {
                        Vector2 position = CoordinateConverter.WorldToTile( transform.TransformPoint( i * _stepWidth, 0, 0 ) );
                        if (_viewRect.Contains(position)) {
                            _startIndex = Math.Min( i, _startIndex );
                            _stopIndex  = Math.Max( i, _stopIndex );
                        }
                        // A positive length scans from the source and breaks after step length+1,
                        // so length 5 examines steps 0 to 6. Zero scans every step.
                        if (_length > 0 && i > _length) {
                            break;
                        }
                    }
                }
                else {
                    for (int i = stopIndex; i > 0; --i) {
                        Vector2 position = CoordinateConverter.WorldToTile( transform.TransformPoint( (i-1) * _stepWidth, 0, 0 ) );
                        if (_viewRect.Contains(position)) {
                            _startIndex = Math.Min( i-1, _startIndex );
                            _stopIndex  = Math.Max( i-1, _stopIndex );
                        }
                        // A negative length scans back from the far end: with 20 steps and length
                        // -5, it examines steps 19 down to 13 before breaking.
                        if (_length < 0 && i-stopIndex < _length) {
                            break;
                        }
                    }
                }

                ReferenceUtil.DestroyAndClear( ref _targetAnim );
                // Any earlier marker is destroyed first. A new marker is added only for zero or
                // negative length, and only when the target tile is inside the view.
                if (_length <= 0 && _viewRect.Contains(_target) ) {
                    _targetAnim = ReferenceUtil.LoadPrefab( ResourcePath.UI_PATH + "QuestTargetAnim" );
                    _targetAnim.transform.localPosition += CoordinateConverter.TileToWorld( _target ) + new Vector3( 0.5f * CoordinateConverter.TileSize, 0.01f, 0.5f * CoordinateConverter.TileSize );
                    _targetAnim.transform.parent = transform;
                    (_targetAnim.GetComponent<Animator>()).enabled = true;
                }

                // stopIndex is reused as the visible step count, counting both ends: start 3 and
                // stop 7 give 5 quads.
                stopIndex = _stopIndex - _startIndex + 1;
                if (stopIndex > 0) {
                    Vector3[]   vertices = new Vector3[stopIndex * 4];
                    Vector2[]      uv = new Vector2[stopIndex * 4];
                    Color32[]  colors = new Color32[stopIndex * 4];
                    int[] triangles = new int[stopIndex * 6];

                    for (int i = _startIndex; i <= _stopIndex; ++i) {
                        // idx is the slot in the arrays, while i still sets the quad's distance
                        // from the source, so clipped steps leave their place empty instead of
                        // shifting the trail.
                        int idx = i - _startIndex;
                        // Setup vertices
                        vertices[idx * 4 + 0] = new Vector3( i * _stepWidth,       0,  _stepHeight/-2 );
                        vertices[idx * 4 + 1] = new Vector3( (i+1) * _stepWidth,   0,  _stepHeight/-2 );
                        vertices[idx * 4 + 2] = new Vector3( i * _stepWidth,       0,  _stepHeight/ 2 );
                        vertices[idx * 4 + 3] = new Vector3( (i+1) * _stepWidth,   0,  _stepHeight/ 2 );
    
                        // Setup triangles
                        triangles[idx * 6 + 0] = idx * 4 + 0;
                        triangles[idx * 6 + 1] = idx * 4 + 2;
                        triangles[idx * 6 + 2] = idx * 4 + 1;
                        triangles[idx * 6 + 3] = idx * 4 + 2;
                        triangles[idx * 6 + 4] = idx * 4 + 3;
                        triangles[idx * 6 + 5] = idx * 4 + 1;
    
                        // Setup uv
                        uv[idx * 4 + 0] = new Vector2( 0, (1 - _stepHeight/_stepWidth)/2 );
                        // V covers the middle of the texture in proportion to the step's shape:
                        // with 0.08 by 0.035 steps, v runs from about 0.28 to 0.72.
                        uv[idx * 4 + 1] = new Vector2( 1, (1 - _stepHeight/_stepWidth)/2 );
                        uv[idx * 4 + 2] = new Vector2( 0, (1 + _stepHeight/_stepWidth)/2 );
                        uv[idx * 4 + 3] = new Vector2( 1, (1 + _stepHeight/_stepWidth)/2 );
    
                        // Setup colors
                        byte a = 255;
                        if (_alpha.x != _alpha.y) {
                            if (_fadeThreshold < 1) {
                                // When fading out, the first FadeThreshold share of steps stays
                                // opaque. With 10 steps, threshold 0.5 and alpha (1,0), step 7
                                // gets Lerp(1,0,0.4) = 0.6, which is alpha 153.
                                if (_alpha.x > _alpha.y) {
                                    if (idx > stopIndex * _fadeThreshold) {
                                        a = (byte)(Mathf.Lerp( _alpha.x, _alpha.y, (idx - stopIndex * _fadeThreshold)/(stopIndex * (1 - _fadeThreshold)) ) * 255);
                                    }
                                }
                                else {
                                    // When fading in, steps before the (1 - FadeThreshold) share
                                    // ramp from x toward y, and the remaining steps keep 255.
                                    if (idx < stopIndex * (1 - _fadeThreshold)) {
                                        a = (byte)(Mathf.Lerp( _alpha.x, _alpha.y, idx/(stopIndex * (1 - _fadeThreshold)) ) * 255);
                                    }
                                }
                            }
                            else {
                                // A threshold of 1 or more spreads the fade linearly over the
                                // whole trail by idx / count.
                                a = (byte)(Mathf.Lerp( _alpha.x, _alpha.y, (float)idx/stopIndex ) * 255);
                            }
                        }
                        colors[idx * 4 + 0] = colors[idx * 4 + 1] = colors[idx * 4 + 2] = colors[idx * 4 + 3] = new Color32( _color.r, _color.g, _color.b, a );
                    }

                    if (_mesh == null) {
                        MeshFilter meshFilter = GetComponent<MeshFilter>();
                        if (meshFilter == null) {
                            meshFilter = gameObject.AddComponent<MeshFilter>();
                        }
                        _mesh = meshFilter;
    
                        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                        if (meshRenderer == null) {
                            meshRenderer = gameObject.AddComponent<MeshRenderer>();
                        }
                        meshRenderer.sharedMaterial  = ArrowMaterial;
                        meshRenderer.sortingLayerName = "HUD";
                    }
                    
                    if (_mesh.mesh != null) {
                        Destroy( _mesh.mesh );
                    }
                    // The UVs get the current scroll phase at once, so a rebuilt trail continues
                    // the running cycle.
                    _mesh.mesh = new Mesh() {
                        vertices    = vertices,
                        uv          = _UpdateUV(uv),
                        triangles   = triangles,
                        colors32    = colors,
                    };
                    _mesh.mesh.RecalculateNormals();
                }
            }
        }

        void Update() {
            // Restarting _lastReset every StepSpeed seconds keeps the offset used in _UpdateUV
            // between 0 and about 1.
            if (Time.time > _lastReset + _stepSpeed) {
                _lastReset = Time.time;
            }

            if (_mesh != null && _mesh.mesh != null) {
                _mesh.mesh.uv = _UpdateUV( _mesh.mesh.uv );
            }
        }
        Vector2[] _UpdateUV(Vector2[] vertices) {
            for (int i = _startIndex; i <= _stopIndex; ++i) {
                int j = (i - _startIndex) * 4;
                if (vertices.Length > j + 3) {
                    // Over a cycle, u on the left edge falls from 1 to 0 and u on the right edge
                    // from 2 to 1, so one texture width slides across each quad. Halfway through a
                    // 4-second cycle, the edges read 0.5 and 1.5.
                    vertices[j+0].x = vertices[j+2].x = 1 - (Time.time - _lastReset)/_stepSpeed;
                    vertices[j+1].x = vertices[j+3].x = 2 - (Time.time - _lastReset)/_stepSpeed;
                }
            }
            return vertices;
        }
    }
}
