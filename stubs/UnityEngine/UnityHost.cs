// Stand-in for the Unity engine's player loop and scene manager: the host registers scene
// builders and calls Frame/Run; lifecycle methods are called by name as the engine would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class UnityHost
    {
        internal sealed class Timer
        {
            public string Method;
            public float Due, Rate;
            public Timer(string method, float delay, float rate)
            {
                Method = method;
                Due = Time.time + delay;
                Rate = rate;
            }
        }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Action<GameObject>> s_Prefabs = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static string s_PendingLevel;
        internal static bool s_BuildingAsset;

        /// <summary>Seconds one Frame() advances; setting UNITY_FRAME_TIME, default 1/30.</summary>
        public static float FrameTime = Settings.Float("UNITY_FRAME_TIME", 1f / 30);

        /// <summary>Set by Application.Quit: the host should stop running frames.</summary>
        public static bool QuitRequested;

        /// <summary>Name of the scene last built by Application.LoadLevel.</summary>
        public static string LoadedLevel { get; private set; }

        /// <summary>Registers the code that creates a scene's root objects, by scene name.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Scenes[name] = build;
        }

        /// <summary>
        /// Registers the code that sets a prefab's fields as the editor saved them (a layout file
        /// can't), by resource path: it runs on the asset each time the layout file is read. The
        /// path "*" is every prefab's, run after the prefab's own.
        /// </summary>
        public static void RegisterPrefab(string path, Action<GameObject> edit)
        {
            s_Prefabs[path] = edit;
        }

        internal static void PrefabRead(string path, GameObject asset)
        {
            Action<GameObject> edit;
            if (s_Prefabs.TryGetValue(path, out edit))
                edit(asset);
            if (s_Prefabs.TryGetValue("*", out edit))
                edit(asset);
        }

        /// <summary>Runs frames until the given span of game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-4f)
                Frame();
        }

        public static void Frame()
        {
            Frame(FrameTime);
        }

        /// <summary>
        /// One frame: Start for new behaviours, Update, due Invokes and coroutines, LateUpdate, then
        /// the Destroy queue and a pending level load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            // Any deltaTime passed in is used as is, with no cap on a long frame, while Unity
            // limits Time.deltaTime to Time.maximumDeltaTime.
            Time.Advance(deltaTime);
            List<MonoBehaviour> live = Behaviours();
            foreach (MonoBehaviour b in live)
                if (Alive(b) && b.enabled && !b.m_Started)
                {
                    b.m_Started = true;
                    Call(b, "Start", null);
                }
            foreach (MonoBehaviour b in live)
                if (Alive(b) && b.enabled && b.m_Started)
                    Call(b, "Update", null);
            foreach (MonoBehaviour b in live)
            {
                foreach (Timer t in b.m_Invokes.ToArray())
                    if (Alive(b) && t.Due <= Time.time && b.m_Invokes.Contains(t))
                    {
                        if (t.Rate < 0)
                            b.m_Invokes.Remove(t);
                        else
                            t.Due = Math.Max(t.Due + t.Rate, Time.time);
                        Call(b, t.Method, null);
                    }
                foreach (Coroutine c in b.m_Coroutines.ToArray())
                    if (Alive(b) && !c.m_Done && Time.time >= c.m_WaitUntil && Ready(c.m_WaitFor))
                        Step(c);
            }
            foreach (MonoBehaviour b in live)
                if (Alive(b) && b.enabled && b.m_Started)
                    Call(b, "LateUpdate", null);
            while (s_DestroyQueue.Count > 0)
            {
                Object o = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            Input.EndFrame();
            if (s_PendingLevel != null)
            {
                string level = s_PendingLevel;
                s_PendingLevel = null;
                BuildLevel(level);
            }
        }

        internal static void LoadLevel(string name)
        {
            s_PendingLevel = name;
        }

        static void BuildLevel(string name)
        {
            foreach (GameObject go in Objects())
                if (go.transform.parent == null && !go.m_KeepOnLoad)
                    DestroyNow(go);
            Action build;
            if (!s_Scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' has no scene builder registered.");
                return;
            }
            LoadedLevel = name;
            build();
        }

        static bool Alive(MonoBehaviour b)
        {
            return !b.m_Destroyed && b.gameObject.activeInHierarchy;
        }

        static bool Ready(object waitFor)
        {
            Coroutine c = waitFor as Coroutine;
            WWW w = waitFor as WWW;
            return c != null ? c.m_Done : w == null || w.isDone;
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> l = new List<MonoBehaviour>();
            foreach (GameObject go in Objects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour)
                            l.Add((MonoBehaviour)c);
            return l;
        }

        internal static void Register(GameObject go)
        {
            if (s_BuildingAsset)
                go.m_IsAsset = true;
            else
                lock (s_Objects)
                    s_Objects.Add(go);
        }

        internal static GameObject[] Objects()
        {
            lock (s_Objects)
                return s_Objects.ToArray();
        }

        internal static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            lock (s_Methods)
            {
                if (!s_Methods.TryGetValue(key, out m))
                {
                    for (Type t = type; t != null && m == null; t = t.BaseType)
                        foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters)
                            {
                                m = mi;
                                break;
                            }
                    s_Methods[key] = m;
                }
            }
            return m;
        }

        /// <summary>Calls a method by name whatever its access; false when the type has none.</summary>
        internal static bool Call(Component target, string name, object arg)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null)
                return false;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
                IEnumerator e = r as IEnumerator;
                // Any method called this way that returns an IEnumerator is started as a
                // coroutine, Awake and Update included, while Unity runs Start as a coroutine but
                // not Awake or Update.
                if (e != null && target is MonoBehaviour)
                    ((MonoBehaviour)target).StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return true;
        }

        internal static void Step(Coroutine c)
        {
            c.m_WaitFor = null;
            c.m_WaitUntil = 0;
            while (!c.m_Done && c.m_Stack.Count > 0)
            {
                IEnumerator e = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    break;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is WaitForSeconds)
                    c.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
                else if (y is Coroutine || y is WWW)
                    c.m_WaitFor = y;
                return;
            }
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
        }

        /// <summary>Awake once, then OnEnable when enabled, for a component now active.</summary>
        internal static void Awaken(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.m_Destroyed)
                return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake", null);
            }
            if (b.enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy)
                Call(b, "OnEnable", null);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (nowActive)
                    Awaken(c);
                else if (c is Behaviour && ((Behaviour)c).m_Awoken)
                {
                    if (((Behaviour)c).enabled)
                        Call(c, "OnDisable", null);
                    if (c is MonoBehaviour)
                        ((MonoBehaviour)c).StopAllCoroutines();
                }
            }
            foreach (Transform t in go.transform.m_Children.ToArray())
                if (t.gameObject.m_ActiveSelf)
                    ActiveChanged(t.gameObject, nowActive);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!ReferenceEquals(o, null) && !s_DestroyQueue.Contains(o))
                s_DestroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed)
                return;
            GameObject go = o as GameObject;
            Component comp = o as Component;
            if (go != null)
            {
                foreach (Transform t in go.transform.m_Children.ToArray())
                    DestroyNow(t.gameObject);
                foreach (Component c in go.m_Components.ToArray())
                    if (!(c is Transform))
                        DestroyNow(c);
                go.m_Destroyed = true;
                go.transform.SetParent(null, false);
                go.transform.m_Destroyed = true;
                lock (s_Objects)
                    s_Objects.Remove(go);
            }
            else if (comp is Transform)
            {
                // Destroying a Transform on its own is silently ignored in this stub, while Unity
                // refuses it and logs an error.
                return;
            }
            else if (comp != null)
            {
                Behaviour b = comp as Behaviour;
                if (b != null && b.m_Awoken)
                {
                    if (b.enabled && comp.gameObject.activeInHierarchy)
                        Call(b, "OnDisable", null);
                    Call(b, "OnDestroy", null);
                }
                if (comp is MonoBehaviour)
                {
                    ((MonoBehaviour)comp).StopAllCoroutines();
                    ((MonoBehaviour)comp).CancelInvoke();
                }
                comp.gameObject.m_Components.Remove(comp);
            }
            o.m_Destroyed = true;
        }

        /// <summary>Copies a tree with its components' serialized fields; references inside the tree point at the copies.</summary>
        internal static GameObject Clone(GameObject src)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Copy(src, null, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform))
                    CopyFields((Component)kv.Key, (Component)kv.Value, map);
            if (copy.activeInHierarchy)
                ActiveChanged(copy, true);
            return copy;
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (parent != null)
                go.transform.Adopt(parent);
            foreach (Component c in src.m_Components)
                if (!(c is Transform))
                {
                    Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(n);
                    map[c] = n;
                }
            foreach (Transform t in src.transform.m_Children)
                Copy(t.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour)
                ((Behaviour)to).m_Enabled = ((Behaviour)from).m_Enabled;
            Assembly engine = typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || t.Assembly == engine || f.IsDefined(typeof(SerializeField), true)))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            object mapped;
            if (v == null)
                return null;
            if (map.TryGetValue(v, out mapped))
                return mapped;
            Array a = v as Array;
            if (a != null)
            {
                Array n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++)
                    n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            IList l = v as IList;
            if (l != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l)
                    n.Add(CopyValue(e, map));
                return n;
            }
            // Any other reference, such as an instance of a [Serializable] class or a Dictionary,
            // stays shared with the original, while Unity's Instantiate gives the copy its own
            // serialized class instances and does not copy Dictionary fields at all.
            return v;
        }
    }

    internal static class Settings
    {
        public static string Get(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        public static float Float(string name, float fallback)
        {
            float f;
            return float.TryParse(Get(name, ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : fallback;
        }

        public static T Enum<T>(string name, T fallback) where T : struct
        {
            T v;
            return System.Enum.TryParse(Get(name, ""), true, out v) ? v : fallback;
        }
    }
}
