// Stand-in for the Unity engine (UnityEngine.dll): the player loop behind the objects: life cycle calls,
// coroutines, Invoke timers, end-of-frame destruction, Instantiate's deep copy and scene switches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<(float due, Object obj)> delayedDestroys = new List<(float, Object)>();
        internal static readonly List<SceneLoad> sceneLoads = new List<SceneLoad>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, ddolScene;
        internal static int fixedSteps;
        static float fixedTime;

        static Engine() { reset(); }

        internal static void reset()
        {
            live.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear(); delayedDestroys.Clear(); sceneLoads.Clear(); scenes.Clear();
            activeScene = new SceneData { name = "" };
            scenes.Add(activeScene);
            ddolScene = new SceneData { name = "DontDestroyOnLoad" };
            fixedSteps = 0;
            fixedTime = 0;
        }

        internal static List<GameObject> allRoots() => scenes.SelectMany(s => s.roots).Concat(ddolScene.roots).ToList();

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo findMethod(Type type, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc);
                return methods[(type, name, argc)] = found;
            }
        }

        internal static object call(MethodBase m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        // Sends a message as Unity does: a method of that name, any visibility; an IEnumerator result runs as a coroutine.
        internal static void send(MonoBehaviour b, string message, object arg = null)
        {
            MethodInfo m = findMethod(b.GetType(), message, arg == null ? 0 : 1);
            if (m == null) return;
            try
            {
                if (call(m, b, arg == null ? null : new[] { arg }) is IEnumerator e) startCoroutine(b, e, message);
            }
            catch (Exception e) { EngineHost.logException(e); }
        }

        // ---- life cycle ----
        internal static void wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                live.Add(b);
                send(b, "Awake");
            }
            if (!b.destroyed && b.m_enabled && !b.enableCalled && b.m_go.activeInHierarchy)
            {
                b.enableCalled = true;
                send(b, "OnEnable");
            }
        }

        internal static void activeChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now) activate(go);
            else if (was && !now) deactivate(go);
        }

        internal static void activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour b && !b.destroyed) wake(b);
            foreach (Transform t in go.transform.m_children.ToArray()) activate(t.gameObject);
        }

        // Called for an object that was active in the hierarchy and is no longer.
        internal static void deactivate(GameObject go)
        {
            foreach (Component c in go.comps.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                foreach (Coroutine co in coroutines) if (co.owner == b) co.done = true;
                if (!b.enableCalled) continue;
                b.enableCalled = false;
                send(b, "OnDisable");
            }
            foreach (Transform t in go.transform.m_children.ToArray()) if (t.gameObject.m_active) deactivate(t.gameObject);
        }

        internal static void enabledChanged(MonoBehaviour b)
        {
            if (!b.awoken || !b.m_go.activeInHierarchy) return;
            if (b.m_enabled && !b.enableCalled) { b.enableCalled = true; send(b, "OnEnable"); }
            else if (!b.m_enabled && b.enableCalled) { b.enableCalled = false; send(b, "OnDisable"); }
        }

        internal static void destroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) deactivate(go);
                    sendDestroy(go);
                    go.transform.detach();
                    markDestroyed(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        if (b.enableCalled) { b.enableCalled = false; send(b, "OnDisable"); }
                        if (b.awoken) send(b, "OnDestroy");
                    }
                    c.m_go.comps.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void sendDestroy(GameObject go)
        {
            foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour b && b.awoken && !b.destroyed) send(b, "OnDestroy");
            foreach (Transform t in go.transform.m_children.ToArray()) sendDestroy(t.gameObject);
        }

        static void markDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.comps) c.destroyed = true;
            foreach (Transform t in go.transform.m_children) markDestroyed(t.gameObject);
        }

        // ---- coroutines ----
        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_go.activeInHierarchy)
            {
                string msg = "Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!";
                Debug.LogError(msg);
                EngineHost.addError(msg);
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = name };
            coroutines.Add(co);
            step(co);
            return co;
        }

        static void step(Coroutine co)
        {
            co.wait = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { EngineHost.logException(e); more = false; }
            if (co.done) return;
            if (!more)
            {
                co.done = true;
                Coroutine p = co.parent;
                if (p != null && !p.done && p.wait == co) step(p);
                return;
            }
            object y = co.routine.Current;
            co.yieldFrame = Time.frameCount;
            co.yieldStep = fixedSteps;
            if (y is IEnumerator nested) y = startCoroutine(co.owner, nested, null);
            if (y is Coroutine child)
            {
                if (child.done) y = null;
                else child.parent = co;
            }
            else if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            co.wait = y;
        }

        static bool ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForFixedUpdate _: return false;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case WaitForSeconds _: return co.yieldFrame < Time.frameCount && Time.time >= co.resumeAt;
                default: return co.yieldFrame < Time.frameCount;
            }
        }

        static void runCoroutines(bool fixedStep)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.m_go.activeInHierarchy) { co.done = true; continue; }
                if (fixedStep ? co.wait is WaitForFixedUpdate && co.yieldStep < fixedSteps : ready(co)) step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- the frame ----
        static void each(string message)
        {
            foreach (MonoBehaviour b in live.ToArray())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) send(b, message);
        }

        static void runStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var todo = live.Where(b => !b.started && !b.destroyed && b.isActiveAndEnabled).ToList();
                if (todo.Count == 0) return;
                foreach (MonoBehaviour b in todo)
                {
                    if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    send(b, "Start");
                }
            }
        }

        static void runInvokes()
        {
            foreach (InvokeTimer t in invokes.ToArray())
            {
                if (!invokes.Contains(t)) continue;
                if (t.owner.destroyed) { invokes.Remove(t); continue; }
                if (Time.time < t.due) continue;
                if (t.repeat > 0) t.due += t.repeat; else invokes.Remove(t);
                MethodInfo m = findMethod(t.owner.GetType(), t.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called."); continue; }
                try { call(m, t.owner, null); }
                catch (Exception e) { EngineHost.logException(e); }
            }
            foreach (var d in delayedDestroys.ToArray())
                if (Time.time >= d.due) { delayedDestroys.Remove(d); pendingDestroys.Add(d.obj); }
        }

        internal static void frame(float dt)
        {
            Time.advance(dt);
            Input.beginFrame();
            runStarts();
            float delta = Time.deltaTime;
            fixedTime += delta;
            for (int n = 0; fixedTime >= Time.fixedDeltaTime && n < 10; n++)
            {
                fixedTime -= Time.fixedDeltaTime;
                fixedSteps++;
                Time.deltaTime = Time.fixedDeltaTime;
                each("FixedUpdate");
                runCoroutines(true);
            }
            // A backlog left after ten fixed steps is dropped here; Unity instead bounds the
            // frame's time with Time.maximumDeltaTime.
            if (fixedTime >= Time.fixedDeltaTime) fixedTime = 0;
            Time.deltaTime = delta;
            each("Update");
            runCoroutines(false);
            runInvokes();
            each("LateUpdate");
            for (int i = 0; i < pendingDestroys.Count; i++) destroyNow(pendingDestroys[i]);
            pendingDestroys.Clear();
            runSceneLoads();
            // what a new scene's Awake destroys goes before that scene's first Update, as in Unity
            for (int i = 0; i < pendingDestroys.Count; i++) destroyNow(pendingDestroys[i]);
            pendingDestroys.Clear();
            live.RemoveAll(b => b.destroyed);
        }

        // ---- scenes ----
        static void runSceneLoads()
        {
            if (sceneLoads.Count == 0) return;
            SceneLoad l = sceneLoads[0];
            if (l.frame >= Time.frameCount) return;
            l.op.progress = 0.9f;
            if (!l.op.allowSceneActivation) return;
            sceneLoads.RemoveAt(0);
            try { loadScene(l.name); }
            catch (Exception e) { EngineHost.logException(e); return; }
            l.op.progress = 1;
            l.op.isDone = true;
        }

        // Replaces every loaded scene (but the DontDestroyOnLoad objects) with the scene's view.
        internal static void loadScene(string name)
        {
            List<GameObject> roots = Views.buildScene(name);
            foreach (SceneData s in scenes.ToArray()) unloadScene(s);
            var sd = new SceneData { name = name };
            scenes.Add(sd);
            activeScene = sd;
            foreach (GameObject r in roots) { r.sceneData = sd; sd.roots.Add(r); }
            foreach (GameObject r in roots) activate(r);
        }

        internal static void unloadScene(SceneData s)
        {
            foreach (GameObject r in s.roots.ToArray()) destroyNow(r);
            s.loaded = false;
            scenes.Remove(s);
        }

        // ---- Instantiate: a deep copy; references inside the copy lead to the copy, others stay ----
        internal static Object instantiate(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_go;
            if (src == null)
            {
                // Objects that are neither a GameObject nor a component are copied memberwise
                // here, so their reference fields stay shared with the original; Unity copies such
                // an object through serialization.
                var asset = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                asset.id = Object.newId();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone = copyTree(src, map, pairs);
            foreach (var (s, d) in pairs) copyFields(s, d, map);
            clone.name = src.name + "(Clone)";
            Transform ct = clone.transform;
            if (parent != null) { ct.m_parent = parent; parent.m_children.Add(ct); }
            else { clone.sceneData = activeScene; activeScene.roots.Add(clone); }
            if (setPose) { ct.position = pos; ct.rotation = rot; }
            else if (parent == null || worldStays) { ct.position = src.transform.position; ct.rotation = src.transform.rotation; }
            activate(clone);
            return original is Component oc ? (Object)map[oc] : clone;
        }

        static GameObject copyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            Transform st = src.transform;
            var go = new GameObject(src.name, st is RectTransform) { m_active = src.m_active, tag = src.tag, layer = src.layer };
            Transform t = go.transform;
            map[src] = go;
            map[st] = t;
            t.m_rot = st.m_rot;
            t.m_scale = st.m_scale;
            if (t is RectTransform rt) rt.copyRect((RectTransform)st); else t.m_pos = st.m_pos;
            foreach (Component c in src.comps.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_go = go;
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                go.comps.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in st.m_children)
            {
                Transform ctr = copyTree(child.m_go, map, pairs).transform;
                ctr.m_parent = t;
                t.m_children.Add(ctr);
            }
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        // Engine types (this assembly) copy all their state; the game's types copy what Unity serializes:
        // public or [SerializeField] fields of serializable types.
        static void copyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !serializable(f.FieldType))) continue;
                    f.SetValue(dst, clone(f.GetValue(src), map, engine));
                }
            }
        }

        static bool serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.Assembly == engineAssembly || t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object clone(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is string || v.GetType().IsValueType) return v;
            if (v is Delegate d) return engine ? cloneDelegate(d, map) : null;
            if (map.TryGetValue(v, out object done)) return done;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(clone(a.GetValue(i), map, engine), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in (IList)v)
                {
                    object ce = clone(e, map, engine);
                    if (ce != null || !(e is Delegate)) nl.Add(ce);
                }
                return nl;
            }
            if (!serializable(t)) return v;
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = n;
            copyFields(v, n, map);
            return n;
        }

        // Listeners wired by a view are copied (to the copy's objects); listeners added by code are not, as in Unity.
        static Delegate cloneDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
                if (part.Target is LayoutCall lc) result = Delegate.Combine(result, Delegate.CreateDelegate(part.GetType(), lc.copy(map), part.Method));
            return result;
        }
    }
}
