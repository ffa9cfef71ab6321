// Stand-in for the Unity engine's built-in components (Camera, renderers, TextMesh, Animator,
// ParticleSystem, colliders): they keep their state and do the maths, and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Maps between world, viewport and screen (the whole Screen, or targetTexture); looks along +z.</summary>
    public class Camera : Behaviour
    {
        public bool isOrthoGraphic;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float _aspect;
        public float aspect { get { return _aspect > 0 ? _aspect : PixelWidth / PixelHeight; } set { _aspect = value; } }

        // Half extents of the view at distance z.
        Vector2 Half(float z)
        {
            float h = isOrthoGraphic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 h = Half(v.z);
            return new Vector3(0.5f + v.x / (2 * h.x), 0.5f + v.y / (2 * h.y), v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector2 h = Half(p.z);
            Vector3 v = new Vector3((p.x - 0.5f) * 2 * h.x, (p.y - 0.5f) * 2 * h.y, p.z);
            return transform.position + transform.rotation * v;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / PixelWidth, p.y / PixelHeight, p.z));
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(o, isOrthoGraphic ? transform.forward : o - transform.position);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public string sortingLayerName = "Default";

        /// <summary>A unit box at the object's position, scaled like it.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;

        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class TrailRenderer : Renderer
    {
        public void ClearTrail() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        /// <summary>
        /// The values and triggers are only stored here; in Unity they drive the animator
        /// controller's state machine.
        /// </summary>
        public void SetTrigger(string name) { m_Triggers.Add(name); }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;

        public void Play(bool withChildren) { Each(withChildren, p => p.isPlaying = true); }
        public void Stop(bool withChildren) { Each(withChildren, p => p.isPlaying = false); }
        /// <summary>
        /// Does nothing here; Unity removes the live particles, and this stub keeps none.
        /// </summary>
        public void Clear(bool withChildren) { }

        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                a(p);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>Slab test in the collider's local space.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i])
                        return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0)
                return false;
            float t = Math.Max(near, 0);
            hitInfo.point = ray.GetPoint(t);
            hitInfo.distance = t;
            hitInfo.collider = this;
            return t <= maxDistance;
        }
    }
}
