// Stand-in for the Unity engine (UnityEngine.dll): objects, components, the scene hierarchy, the behaviour life cycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = newId();
        internal static int newId() => System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? same(this, o) : other == null && same(this, null);

        // Unity's null semantics: a destroyed object equals null.
        static bool same(Object a, Object b)
        {
            bool an = (object)a == null, bn = (object)b == null;
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) => same(a, b);
        public static bool operator !=(Object a, Object b) => !same(a, b);
        public static implicit operator bool(Object o) => !same(o, null);

        public static Object Instantiate(Object original) => Engine.instantiate(original, null, true, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Engine.instantiate(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Engine.instantiate(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.instantiate(original, null, true, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.instantiate(original, parent, true, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            if (t > 0) Engine.delayedDestroys.Add((Time.time + t, obj));
            else Engine.pendingDestroys.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => Engine.destroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so an asset is removed like any
        /// other object. Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.destroyNow(obj);

        /// <summary>
        /// For a child object this stub moves the whole hierarchy under its root into the kept
        /// scene. Unity accepts only root objects (or components on them) and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            if (go.sceneData == null || go.sceneData == Engine.ddolScene) return;
            go.sceneData.roots.Remove(go);
            go.sceneData = Engine.ddolScene;
            Engine.ddolScene.roots.Add(go);
        }
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool m_active = true;
        internal SceneData sceneData; // set on roots only: the scene they live in; null for a view template (prefab)
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            init(name, components.Contains(typeof(RectTransform)));
            sceneData = Engine.activeScene;
            sceneData.roots.Add(this);
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect) { init(name, rect); }

        void init(string name, bool rect)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_go = this;
            comps.Add(t);
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !destroyed && (transform.m_parent != null ? transform.m_parent.gameObject.activeInHierarchy : sceneData != null);
        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            Engine.activeChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform r) return r;
                var rt = new RectTransform();
                rt.takeOver(transform);
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.wake(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => comps.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in transform.m_children.ToArray())
                if ((c = child.gameObject.GetComponentInChildren(type, includeInactive)) != null) return c;
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            collect(type, includeInactive, list);
            return list.ToArray();
        }
        void collect(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(comps.Where(type.IsInstanceOfType));
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.collect(type, includeInactive, list);
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                Component c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(type) : null;
                if (c != null) return c;
            }
            return null;
        }

        // Finds an active object by name, or by a path with '/' (a leading '/' starts at a scene root).
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rootOnly = name.StartsWith("/");
            string first = rootOnly ? parts[1] : parts[0];
            string rest = string.Join("/", parts.Skip(rootOnly ? 2 : 1));
            foreach (GameObject root in Engine.allRoots())
            {
                GameObject hit = findIn(root, first, rest, !rootOnly);
                if (hit != null) return hit;
            }
            return null;
        }
        static GameObject findIn(GameObject go, string first, string rest, bool deep)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == first)
            {
                Transform t = rest.Length == 0 ? go.transform : go.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            if (!deep) return null;
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                GameObject hit = findIn(child.gameObject, first, rest, true);
                if (hit != null) return hit;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go.transform;
        public override string name { get => m_go.name; set => m_go.name = value; }
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        public bool CompareTag(string tag) => m_go.tag == tag;
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_go.GetComponents(type);
        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => m_go.GetComponentInChildren(type, false);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_pos;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3 m_scale = Vector3.one;

        internal virtual Vector3 getLocalPosition() => m_pos;
        internal virtual void setLocalPosition(Vector3 v) => m_pos = v;
        internal virtual Vector3 getLocalScale() => m_scale;

        public Vector3 localPosition { get => getLocalPosition(); set => setLocalPosition(value); }
        public Quaternion localRotation { get => m_rot; set => m_rot = value; }
        public Vector3 localScale { get => getLocalScale(); set => m_scale = value; }
        public Vector3 localEulerAngles { get => m_rot.eulerAngles; set => m_rot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
            set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied axis by axis up the parent chain, and parent rotation is ignored.
        /// Unity derives lossyScale from the world matrix, so a rotated, scaled parent can give a
        /// different value there.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.m_parent) p = t.localPosition + t.m_rot * Vector3.Scale(t.localScale, p);
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            return unscale(Quaternion.Inverse(m_rot) * (p - localPosition));
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (m_parent != null) v = m_parent.InverseTransformVector(v);
            return unscale(Quaternion.Inverse(m_rot) * v);
        }
        Vector3 unscale(Vector3 v)
        {
            Vector3 s = localScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }

        // A path of child names separated by '/'; inactive children are found too.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent && (p != null || gameObject.sceneData != null)) return;
            if (p != null && p.IsChildOf(this)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = gameObject.activeInHierarchy;
            SceneData sd = root.gameObject.sceneData;
            detach();
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (sd != null) { gameObject.sceneData = sd; sd.roots.Add(gameObject); }
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_scale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
                position = wp;
            }
            Engine.activeChanged(gameObject, was);
        }
        public void DetachChildren() { foreach (Transform c in m_children.ToArray()) c.SetParent(null); }

        internal void detach()
        {
            siblings()?.Remove(m_parent != null ? this : (object)gameObject);
            m_parent = null;
            gameObject.sceneData = null;
        }
        IList siblings() => m_parent != null ? m_parent.m_children : (IList)gameObject.sceneData?.roots;
        public int GetSiblingIndex() => siblings()?.IndexOf(m_parent != null ? this : gameObject) ?? 0;
        public void SetSiblingIndex(int index)
        {
            IList list = siblings();
            if (list == null) return;
            object me = m_parent != null ? this : gameObject;
            list.Remove(me);
            list.Insert(Mathf.Clamp(index, 0, list.Count), me);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // The root canvas of a screen-space view covers the screen: its centre is the screen's centre and
    // world units are screen pixels, so a node's screen position is its world position.
    public sealed class RectTransform : Transform
    {
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100, 100), m_anchored;
        float m_z;

        internal void takeOver(Transform old)
        {
            m_go = old.m_go;
            m_go.comps[0] = this;
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
            m_children.AddRange(old.m_children);
            foreach (Transform c in m_children) c.m_parent = this;
            m_rot = old.m_rot;
            m_scale = old.m_scale;
            setLocalPosition(old.m_pos);
            old.destroyed = true;
        }

        Canvas screenCanvas()
        {
            if (m_parent != null) return null;
            Canvas c = m_go.GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace ? c : null;
        }
        Vector2 parentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 anchorRef()
        {
            if (!(m_parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return r.position + Vector2.Scale(r.size, m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot));
        }

        internal override Vector3 getLocalPosition()
        {
            if (screenCanvas() != null) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Vector2 r = anchorRef();
            return new Vector3(r.x + m_anchored.x, r.y + m_anchored.y, m_z);
        }
        internal override void setLocalPosition(Vector3 v)
        {
            Vector2 r = anchorRef();
            m_anchored = new Vector2(v.x - r.x, v.y - r.y);
            m_z = v.z;
        }
        internal override Vector3 getLocalScale()
        {
            Canvas c = screenCanvas();
            return c == null ? m_scale : new Vector3(c.scaleFactor, c.scaleFactor, c.scaleFactor);
        }

        public Rect rect
        {
            get
            {
                Canvas c = screenCanvas();
                Vector2 size = c != null ? new Vector2(Screen.width, Screen.height) / c.scaleFactor
                    : Vector2.Scale(parentSize, m_anchorMax - m_anchorMin) + m_sizeDelta;
                Vector2 pv = c != null ? new Vector2(0.5f, 0.5f) : m_pivot;
                return new Rect(-pv.x * size.x, -pv.y * size.y, size.x, size.y);
            }
        }
        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchoredPosition { get => m_anchored; set => m_anchored = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_anchored.x, m_anchored.y, m_z); set { m_anchored = value; m_z = value.z; } }
        public Vector2 offsetMin
        {
            get => m_anchored - Vector2.Scale(m_sizeDelta, m_pivot);
            set { Vector2 d = value - offsetMin; m_sizeDelta -= d; m_anchored += Vector2.Scale(d, Vector2.one - m_pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_anchored + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set { Vector2 d = value - offsetMax; m_sizeDelta += d; m_anchored += Vector2.Scale(d, m_pivot); }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        internal void copyRect(RectTransform s)
        {
            m_anchorMin = s.m_anchorMin; m_anchorMax = s.m_anchorMax; m_pivot = s.m_pivot;
            m_sizeDelta = s.m_sizeDelta; m_anchored = s.m_anchored; m_z = s.m_z;
        }
    }

    public static class RectTransformUtility
    {
        // Screen space is world space here: the point is taken into the node's own space and tested against its rect.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p);
            return rect.rect.Contains(p);
        }
        /// <summary>
        /// The camera argument is ignored and the result is always true: the screen point is used
        /// as a world point. Unity projects the point through the camera for non-overlay canvases
        /// and returns false when it can't reach the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) Engine.enabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.findMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) throw new MissingMethodException(GetType().Name, methodName);
            return Engine.startCoroutine(this, (IEnumerator)Engine.call(m, this, value == null ? null : new[] { value }), methodName);
        }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.routine == routine) c.done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.methodName == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new InvokeTimer { owner = this, method = methodName, due = Time.time + time });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new InvokeTimer { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => Engine.invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    internal class InvokeTimer { public MonoBehaviour owner; public string method; public float due, repeat; }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal float resumeAt;
        internal int yieldFrame, yieldStep;
        internal bool done;
        internal Coroutine parent;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public bool overrideSorting;
        public float referencePixelsPerUnit = 100;
        // The CanvasScaler's factor: a screen-space root canvas spans the screen divided by it.
        public float scaleFactor = 1;
    }

    // Screen space is world space here, so the camera maps points as they are.
    public class Camera : Behaviour
    {
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool loaded = true;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData d;
        internal Scene(SceneData d) { this.d = d; }
        public string name => d?.name;
        public bool IsValid() => d != null;
        public GameObject[] GetRootGameObjects() => d == null ? new GameObject[0] : d.roots.ToArray();
        public bool Equals(Scene o) => d == o.d;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => d?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.d == b.d;
        public static bool operator !=(Scene a, Scene b) => a.d != b.d;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        // Single mode: the scene replaces every loaded scene (but DontDestroyOnLoad objects) at the end of this frame.
        public static void LoadScene(string sceneName)
        {
            AsyncOperation op = LoadSceneAsync(sceneName);
            if (op != null) Engine.sceneLoads[Engine.sceneLoads.Count - 1].frame = -1;
        }
        // The scene switches at the end of a later frame, once allowSceneActivation is true; then isDone.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!System.IO.File.Exists(Views.scenePath(sceneName)))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no view " + Views.scenePath(sceneName));
                EngineHost.addError("Scene '" + sceneName + "' couldn't be loaded");
                return null;
            }
            var op = new AsyncOperation();
            Engine.sceneLoads.Add(new SceneLoad { name = sceneName, op = op, frame = Time.frameCount });
            return op;
        }
        /// <summary>
        /// The scene is unloaded at once and an already finished operation is returned, and the
        /// active scene is never unloaded here. In Unity the unload runs over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Engine.sceneLoads.RemoveAll(l => l.name == sceneName);
            foreach (SceneData s in Engine.scenes.ToArray())
                if (s.name == sceneName && s != Engine.activeScene) Engine.unloadScene(s);
            return new AsyncOperation { isDone = true, progress = 1 };
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
    }

    internal class SceneLoad { public string name; public AsyncOperation op; public int frame; }
}
