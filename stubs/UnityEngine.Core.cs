// Stand-in for the Unity engine API (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, the lifecycle messages, coroutines, Instantiate/Destroy, Transform/RectTransform,
// Time, Debug, Resources, scenes, and PlayerLoop — the small player loop that host/ and tests/
// drive in place of the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public enum Space { World = 0, Self = 1 }

    public class Object
    {
        internal bool m_Destroyed;
        string m_Name = "";

        /// <summary>
        /// Reading or writing name on a destroyed object still works in this stub, whereas Unity
        /// throws a MissingReferenceException.
        /// </summary>
        public virtual string name { get => m_Name; set => m_Name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        // As in Unity: a destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Unity's Destroy also takes an optional delay in seconds, which this stub has no overload
        /// for. Every queued object goes at the end of the next Step.
        /// </summary>
        public static void Destroy(Object obj) => PlayerLoop.QueueDestroy(obj);
        public static void DontDestroyOnLoad(Object target) => PlayerLoop.MarkDontDestroy(target);

        public static T Instantiate<T>(T original) where T : Object =>
            (T)PlayerLoop.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)PlayerLoop.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)PlayerLoop.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)PlayerLoop.Clone(original, parent, position, rotation);

        /// <summary>The first live component of type T on an active object, in creation order.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var c in PlayerLoop.s_Components)
                if (c is T t && !c.m_Destroyed && c.m_GameObject.IsLive && c.m_GameObject.activeInHierarchy) return t;
            return null;
        }

        internal virtual Object CloneAsset()
        {
            // A member-wise copy shares every reference-type field, such as a list, with the
            // original and also copies non-serialized fields. Unity's Instantiate builds the copy
            // through serialization, so such a list is a new one there.
            var o = (Object)MemberwiseClone();
            o.m_Destroyed = false;
            o.m_Name = m_Name + "(Clone)";
            return o;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefabRoot;
        internal bool m_BuiltInScene;
        internal bool m_DontDestroy;

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            PlayerLoop.s_Objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here, whereas Unity only accepts layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        /// <summary>In a scene or DontDestroyOnLoad (not a prefab template, not destroyed).</summary>
        internal bool IsLive
        {
            get
            {
                if (m_Destroyed) return false;
                var t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return !t.m_GameObject.m_IsPrefabRoot;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!IsLive || was == now) return;
            if (now) PlayerLoop.Activated(this, true);
            else PlayerLoop.Deactivated(this, true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform();
                return m_Transform;
            }
            if (PlayerLoop.NeedsRectTransform(type) && !(m_Transform is RectTransform)) ReplaceTransform();
            // RequireComponent and DisallowMultipleComponent are not honoured here. Unity adds the
            // required components first and refuses a second copy of a disallowed one.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (PlayerLoop.s_Defer == 0 && IsLive && activeInHierarchy) PlayerLoop.Awaken(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            PlayerLoop.s_Components.Add(c);
        }

        internal void ReplaceTransform()
        {
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            old.m_Children.Clear();
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            m_Transform = rt;
            m_Components[0] = rt;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            var go = t.m_GameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T x) list.Add(x);
            foreach (var ch in t.m_Children) Collect(ch, includeInactive, list);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, as Unity's SendMessage.</summary>
        public void SendMessage(string methodName)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !c.m_Destroyed && PlayerLoop.Send(mb, methodName)) any = true;
            if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active object by name, or by "a/b" path (leading '/' for a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            var segs = parts.Where(p => p.Length > 0).ToArray();
            if (segs.Length == 0) return null;
            foreach (var go in PlayerLoop.s_Objects)
            {
                if (go.name != segs[segs.Length - 1] || !go.IsLive || !go.activeInHierarchy) continue;
                var t = go.m_Transform;
                bool ok = true;
                for (int i = segs.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.m_GameObject.name == segs[i];
                }
                if (ok && rooted && t.m_Parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Awoken && !m_Destroyed && m_GameObject != null && m_GameObject.IsLive && m_GameObject.activeInHierarchy && this is MonoBehaviour mb)
                    PlayerLoop.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>Runs the routine now up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (m_GameObject?.name ?? "") + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            PlayerLoop.s_Coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines() { foreach (var co in m_Coroutines.ToArray()) co.Stop(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        object m_Wait;
        int m_YieldFrame;
        double m_ResumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            PlayerLoop.s_Coroutines.Remove(this);
        }

        /// <summary>Resumes the routine if what it waits for is over (called once a frame).</summary>
        internal void Tick()
        {
            if (m_Done || PlayerLoop.FrameCount <= m_YieldFrame) return;
            if (m_Wait is WaitForSeconds && Time.s_Time + 1e-6 < m_ResumeAt) return;
            if (m_Wait is Coroutine other && !other.m_Done) return;
            Advance();
        }

        internal void Advance()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { PlayerLoop.Report(e); Stop(); return; }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested) { m_Stack.Push(nested); continue; }
                // Any other yielded value resumes at the next frame's tick. Unity gives some yield
                // types their own timing, such as WaitForEndOfFrame and WaitForFixedUpdate.
                m_Wait = cur;
                m_YieldFrame = PlayerLoop.FrameCount;
                if (cur is WaitForSeconds w) m_ResumeAt = Time.s_Time + w.m_Seconds;
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        /// <summary>
        /// Unity logs a warning when parent is set on a RectTransform, suggesting SetParent with
        /// worldPositionStays false. This stub calls SetParent(value, true) with no warning.
        /// </summary>
        public Transform parent { get => m_Parent; set => SetParent(value, true); }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>A child by name, or a descendant by "a/b" path; inactive ones included.</summary>
        public Transform Find(string n) => FindPath(this, n.Split('/'), 0);

        static Transform FindPath(Transform t, string[] segs, int i)
        {
            if (i == segs.Length) return t;
            if (segs[i].Length == 0) return FindPath(t, segs, i + 1);
            foreach (var ch in t.m_Children)
            {
                if (ch.m_GameObject.name != segs[i]) continue;
                var r = FindPath(ch, segs, i + 1);
                if (r != null) return r;
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void DetachChildren() { foreach (var ch in m_Children.ToArray()) ch.SetParent(null); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            var go = m_GameObject;
            bool wasLive = go.IsLive, wasActive = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isLive = go.IsLive, isActive = go.activeInHierarchy;
            if (wasLive && isLive && wasActive && !isActive) PlayerLoop.Deactivated(go, false);
            else if (isLive && isActive && (!wasActive || !wasLive)) PlayerLoop.Activated(go, false);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            int i = 0;
            foreach (var r in PlayerLoop.Roots) { if (r.m_Transform == this) return i; i++; }
            return 0;
        }

        public void SetSiblingIndex(int index)
        {
            // On a root object this returns without doing anything, whereas Unity's
            // SetSiblingIndex reorders root objects in the scene.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = Quaternion.Normalize(m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value);
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(m_LocalRotation) * (v - localPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        /// <summary>Turns the transform by eulers degrees about its own axes.</summary>
        public void Rotate(Vector3 eulers) => m_LocalRotation = Quaternion.Normalize(m_LocalRotation * Quaternion.Euler(eulers));

        /// <summary>Turns the transform by angle degrees about the axis through point (position and rotation).</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        internal virtual void CopyFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }
    }

    /// <summary>
    /// Plain RectTransform values (no layout engine). localPosition is derived as in Unity: the anchor
    /// reference point inside the parent's rect plus anchoredPosition (with the default centred anchors
    /// and pivots, localPosition.xy == anchoredPosition).
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100, 100);
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Unity's RectTransform has a public pivot setter, which this stub lacks, so every rect
        /// here keeps the centred pivot (0.5, 0.5).
        /// </summary>
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
            }
        }

        /// <summary>The size is sizeDelta, plus the stretched share of the parent's rect when anchors differ.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta;
                if (m_Parent is RectTransform pr && (m_AnchorMin.x != m_AnchorMax.x || m_AnchorMin.y != m_AnchorMax.y))
                    size += Vector2.Scale(pr.rect.size, m_AnchorMax - m_AnchorMin);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform pr)) return Vector2.zero;
            Rect r = pr.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        public override Vector3 localPosition
        {
            get { var a = AnchorReference() + m_AnchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
            set { m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference(); m_LocalPosition = new Vector3(0, 0, value.z); }
        }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is RectTransform r)
            {
                m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta;
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_Pivot = r.m_Pivot;
            }
        }
    }

    public static class Time
    {
        internal static double s_Time, s_UnscaledTime;
        internal static float s_DeltaTime, s_TimeScale = 1f;

        public static float time => (float)s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value; }
    }

    public static class Debug
    {
        static void Write(string prefix, object message) =>
            (PlayerLoop.LogWriter ?? Console.Out).WriteLine(prefix + (message == null ? "Null" : message.ToString()));

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public static class Resources
    {
        /// <summary>The object the host registered under that name.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (PlayerLoop.s_Resources.TryGetValue(path, out var o) && o is T t) return t;
            return null;
        }
    }

    /// <summary>
    /// The player loop the host and the tests drive in place of the Unity player: scene builders,
    /// resources, prefab templates, frames, input and quitting.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, (int index, Action build)> s_Scenes = new Dictionary<string, (int, Action)>();
        internal static int s_Defer;
        static int s_Building;
        static string s_PendingScene;
        internal static Scene s_ActiveScene;
        static bool s_QuitSent;

        // input: fed before a Step, seen during it
        static readonly List<Touch> s_PendingTouches = new List<Touch>();
        static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        internal static Touch[] s_Touches = new Touch[0];
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        internal static bool s_PendingClick, s_Click;
        internal static Vector3 s_MousePosition;

        static string s_DataPath = Path.Combine(Path.GetTempPath(), "LudoData");

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; private set; }
        /// <summary>Application.persistentDataPath (created when read).</summary>
        public static string DataPath { get => s_DataPath; set => s_DataPath = value; }
        /// <summary>The last URL Application.OpenURL was given.</summary>
        public static string LastOpenedUrl { get; internal set; }
        /// <summary>Names of the clips AudioSources were asked to play, in order.</summary>
        public static readonly List<string> PlayedClips = new List<string>();
        /// <summary>Exceptions thrown by scripts (logged and swallowed, as Unity does).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Where Debug.Log writes; null (the default) is the current standard output, TextWriter.Null silences it.</summary>
        public static TextWriter LogWriter { get; set; }

        /// <summary>Live root objects (scene and DontDestroyOnLoad) in creation order.</summary>
        public static IEnumerable<GameObject> Roots =>
            s_Objects.Where(g => g.m_Transform.m_Parent == null && g.IsLive).ToList();

        public static void RegisterScene(string name, int buildIndex, Action build) => s_Scenes[name] = (buildIndex, build);

        public static void RegisterResource(string name, Object prefab) => s_Resources[name] = prefab;

        /// <summary>A template outside every scene: never awakes or updates, is not found, survives scene loads.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsPrefabRoot = true;
            go.m_BuiltInScene = s_Building > 0;
            return go;
        }

        public static void LoadFirstScene(string name) => Build(name);

        /// <summary>One frame: Start, Update, coroutines, then end of frame (destroys, scene load).</summary>
        public static void Step(float deltaTime)
        {
            FrameCount++;
            // Unity caps deltaTime at Time.maximumDeltaTime, but nothing caps it here. A Step(2f)
            // at timeScale 1 therefore advances time and deltaTime by the full 2 seconds.
            Time.s_DeltaTime = deltaTime * Time.s_TimeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_UnscaledTime += deltaTime;

            s_Touches = s_PendingTouches.ToArray();
            s_PendingTouches.Clear();
            s_Keys.Clear();
            s_Keys.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
            s_Click = s_PendingClick;
            s_PendingClick = false;

            foreach (var c in s_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Started && CanRun(mb))
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            // Only Start and Update are sent each frame. Unity also sends FixedUpdate, LateUpdate
            // and other per-frame messages, which this loop never calls.
            foreach (var c in s_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Started && CanRun(mb)) Send(mb, "Update");
            foreach (var co in s_Coroutines.ToArray()) co.Tick();

            ProcessDestroyQueue();
            if (s_PendingScene != null)
            {
                string scene = s_PendingScene;
                s_PendingScene = null;
                LoadNow(scene);
            }
            s_Touches = new Touch[0];
            s_Keys.Clear();
            s_Click = false;
        }

        /// <summary>For the next frame: one touch there, mousePosition there, GetButtonDown("Fire1").</summary>
        public static void Touch(Vector2 screenPoint)
        {
            s_PendingTouches.Add(new Touch { position = screenPoint });
            s_MousePosition = screenPoint;
            s_PendingClick = true;
        }

        /// <summary>Input.GetKeyDown(key) is true for the next frame.</summary>
        public static void PressKey(KeyCode key) => s_PendingKeys.Add(key);

        /// <summary>Sends OnApplicationQuit to live components (once) and sets QuitRequested.</summary>
        public static void Quit()
        {
            if (!s_QuitSent)
            {
                s_QuitSent = true;
                foreach (var c in s_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.IsLive) Send(mb, "OnApplicationQuit");
            }
            QuitRequested = true;
        }

        /// <summary>Destroys every object (DontDestroyOnLoad too) and clears input, loads and time; registrations stay.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && (go.IsLive || go.m_BuiltInScene)) DestroyNow(go);
            s_DestroyQueue.Clear();
            foreach (var co in s_Coroutines.ToArray()) co.Stop();
            s_PendingScene = null;
            s_ActiveScene = default;
            s_Defer = 0;
            s_Building = 0;
            s_PendingTouches.Clear(); s_PendingKeys.Clear(); s_Keys.Clear();
            s_Touches = new Touch[0];
            s_PendingClick = s_Click = false;
            s_MousePosition = Vector3.zero;
            Time.s_Time = Time.s_UnscaledTime = 0;
            Time.s_DeltaTime = 0;
            Time.s_TimeScale = 1f;
            FrameCount = 0;
            QuitRequested = false;
            s_QuitSent = false;
            LastOpenedUrl = null;
            PlayedClips.Clear();
            Exceptions.Clear();
            SceneManager.ClearHandlers();
        }

        // ---- internals ----

        internal static bool CanRun(MonoBehaviour mb) =>
            !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.m_GameObject.IsLive && mb.m_GameObject.activeInHierarchy;

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The message method on the runtime type or its bases, private included; first found wins.</summary>
        static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            s_Methods[(type, name)] = m;
            return m;
        }

        internal static bool Send(MonoBehaviour mb, string message)
        {
            var m = FindMessage(mb.GetType(), message);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(mb, null);
                if (message == "Start" && r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e) { Report(e); }
            return true;
        }

        internal static void Awaken(Component c)
        {
            c.m_Awoken = true;
            if (!(c is MonoBehaviour mb)) return;
            Send(mb, "Awake");
            if (mb.enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        static void AwakePending(IEnumerable<Component> comps)
        {
            foreach (var c in comps.ToArray())
                if (!c.m_Awoken && !c.m_Destroyed && c.m_GameObject.IsLive && c.m_GameObject.activeInHierarchy) Awaken(c);
        }

        internal static void Activated(GameObject go, bool root)
        {
            if (!root && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !go.activeInHierarchy) continue;
                if (!c.m_Awoken) { if (s_Defer == 0) Awaken(c); }
                else if (c is MonoBehaviour mb && mb.enabled) Send(mb, "OnEnable");
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) Activated(ch.m_GameObject, false);
        }

        internal static void Deactivated(GameObject go, bool root)
        {
            if (!root && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_Destroyed) continue;
                if (mb.m_Awoken && mb.enabled) Send(mb, "OnDisable");
                mb.StopAllCoroutines();
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) Deactivated(ch.m_GameObject, false);
        }

        internal static bool NeedsRectTransform(Type t) =>
            typeof(Canvas).IsAssignableFrom(t) || typeof(UI.Graphic).IsAssignableFrom(t) ||
            typeof(UI.Selectable).IsAssignableFrom(t) || typeof(UI.LayoutGroup).IsAssignableFrom(t);

        internal static void MarkDontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroy = true;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null) return;
            if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.IsLive && go.activeInHierarchy) Deactivated(go, true);
                DestroyTree(go);
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            else if (obj is Component c)
            {
                // Any component is removed here, a Transform included, whereas Unity refuses to
                // destroy a Transform component and logs an error telling to destroy the game
                // object instead.
                var owner = c.m_GameObject;
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_Awoken && mb.enabled && owner.IsLive && owner.activeInHierarchy) Send(mb, "OnDisable");
                    if (mb.m_Awoken && owner.IsLive) Send(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                }
                c.m_Destroyed = true;
                owner.m_Components.Remove(c);
                s_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            bool live = go.IsLive;
            foreach (var ch in go.m_Transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_Awoken && live && !mb.m_Destroyed) Send(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                }
                c.m_Destroyed = true;
                s_Components.Remove(c);
            }
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        static void Build(string name)
        {
            if (!s_Scenes.TryGetValue(name, out var scene))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_ActiveScene = new Scene(name, scene.index);
            s_Defer++;
            s_Building++;
            try { scene.build(); }
            catch (Exception e) { Report(e); }
            finally { s_Defer--; s_Building--; }
            if (s_Defer == 0) AwakePending(s_Components);
        }

        static void LoadNow(string name)
        {
            if (!s_Scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            var old = s_ActiveScene;
            foreach (var go in Roots)
                if (!go.m_DontDestroy && !go.m_Destroyed) DestroyNow(go);
            if (old.name != null) SceneManager.RaiseUnloaded(old);
            Build(name);
        }

        internal static void RequestLoad(string name) => s_PendingScene = name;

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var created = new List<Component>();
            GameObject root;
            s_Defer++;
            try
            {
                root = CloneTree(srcGo, null, map, created);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
                root.name = srcGo.name + "(Clone)";
                var t = root.m_Transform;
                var src = srcGo.m_Transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null)
                {
                    var p = src.position;
                    var r = src.rotation;
                    t.position = p;
                    t.rotation = r;
                }
                else t.SetParent(parent, false);
            }
            finally { s_Defer--; }
            if (s_Defer == 0) AwakePending(created);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<Component> created)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            if (src.m_Transform is RectTransform) go.ReplaceTransform();
            go.m_Transform.CopyFrom(src.m_Transform);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent.m_Transform;
                parent.m_Transform.m_Children.Add(go.m_Transform);
            }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
                created.Add(nc);
            }
            foreach (var ch in src.m_Transform.m_Children.ToArray()) CloneTree(ch.m_GameObject, go, map, created);
            return go;
        }

        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(FieldFlags))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
                        (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                        yield return f;
        }

        /// <summary>Copies what Unity serializes: public and [SerializeField] fields, references into the clone re-pointed.</summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType(), typeof(Component)))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            // Nested containers such as List<List<int>> or int[][] pass this check and are copied
            // here, whereas Unity's serializer does not serialize such nested types.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            // A null list, array or serializable class field stays null in the clone here, whereas
            // Unity's serializer gives the clone an empty collection or a new instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is string || type.IsPrimitive || type.IsEnum || type.IsValueType) return value;
            if (value is Array arr)
            {
                var et = type.GetElementType();
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var e in list) copy.Add(CopyValue(e, et, map));
                return copy;
            }
            object inst = Activator.CreateInstance(type, true);
            foreach (var f in SerializedFields(type, typeof(object)))
                f.SetValue(inst, CopyValue(f.GetValue(value), f.FieldType, map));
            return inst;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string m_Name;
        readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; }

        public string name => m_Name;
        public int buildIndex => m_Name == null ? -1 : m_BuildIndex;
    }

    public static class SceneManager
    {
        /// <summary>
        /// Only sceneUnloaded is raised by this stub, whereas Unity's SceneManager also offers
        /// sceneLoaded and activeSceneChanged.
        /// </summary>
        public static event Events.UnityAction<Scene> sceneUnloaded;

        /// <summary>Loads the scene at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => PlayerLoop.RequestLoad(sceneName);

        public static Scene GetActiveScene() => PlayerLoop.s_ActiveScene;

        internal static void RaiseUnloaded(Scene scene)
        {
            var h = sceneUnloaded;
            if (h == null) return;
            foreach (Events.UnityAction<Scene> d in h.GetInvocationList())
            {
                try { d(scene); }
                catch (Exception e) { PlayerLoop.Report(e); }
            }
        }

        internal static void ClearHandlers() => sceneUnloaded = null;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
    }
}
