// Stand-in for the Unity engine (UnityEngine.dll): Resources, and the views (prefabs and scenes) it reads from .layout files.
//
// The .layout format (DESIGN.md, "Views"), as read here:
// - One node a line, two spaces of indent a level. `#` starts a comment at a line's start or after a space, outside parentheses.
//   A prefab's first line is its only root; in a scene every line at indent 0 is a root.
// - `name: Comp, Comp(field=value, ...)`: components added in line order, by type name (namespace-qualified where two share
//   a name, e.g. UnityEngine.UI.ScrollRect, PELVABEX.ScrollRect). `name` alone (or `name:`) is a node with no component.
//   A name starting with `!` makes the node inactive (the `!` is not part of the name). Names hold no `:`.
// - Every node's transform is a RectTransform (Unity's defaults: anchors and pivot 0.5,0.5, sizeDelta 100,100) unless its list
//   names `Transform`; `RectTransform(...)` or `Transform(...)` sets fields of the node's transform.
// - Fields: fields (any visibility) and settable properties; `a.b=value` sets field b of a serializable object held in field a. A value runs to the next `, name=` or to the component's closing
//   parenthesis: a text may hold commas and balanced parentheses; `\n` in a text is a line break. Values:
//   numbers; true/false; enum member names; text; `x,y[,z]` for vectors, colours (r,g,b[,a], 0 to 1) and rects (x,y,w,h);
//   `l,r,t,b` for a RectOffset; a node path for a GameObject, Transform or component field (relative to the line's root:
//   `.` is the root, `a/b` below it, `/Root/a` from another root of the same file); `@Prefabs/Name` for a prefab (a GameObject,
//   or its component of the field's type); a Resources path (`@` optional) for art (Sprite, Texture2D, Font, AudioClip...);
//   a type with a constructor taking a string gets the text; items separated by `|` for an array or a List.
// - An event field (a UnityEvent, or any field whose type has an AddListener(delegate)):
//   `<node path>:<Component>.<method>[(<argument>)]`, several separated by `|`. The argument is a literal or a node path,
//   converted to the method's parameter; with no argument, a method taking one parameter gets the event's value.
// - Nodes are built inactive outside any scene; every component is added before any field is set. A prefab stays so (a
//   template that Instantiate copies, with its wired listeners); a scene's roots then wake (Awake, OnEnable) in line order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, null);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        // A view (.layout) for a GameObject or an untyped load; missing art is a blank placeholder named after the path's last part.
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            if (type == null || type == typeof(GameObject) || type == typeof(Object))
            {
                GameObject view = Views.prefab(path);
                if (view != null || type == typeof(GameObject) || path.StartsWith("Prefabs/")) return view;
                type = typeof(Texture2D);
            }
            if (typeof(Component).IsAssignableFrom(type)) return Views.prefab(path)?.GetComponent(type);
            return Views.asset(path, type);
        }
        // No sprite sheets: the art is missing, a sheet (or a frame animation's folder) is one blank sprite named after the path.
        public static T[] LoadAll<T>(string path) where T : Object => typeof(T) == typeof(Sprite) ? new[] { (T)Views.asset(path, typeof(T)) } : new T[0];
        public static Object GetBuiltinResource(Type type, string path) => Views.asset(path, type);
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
    }

    // A listener wired by a view: calls a component's method by reflection.
    internal sealed class LayoutCall
    {
        internal Object target;
        internal MethodInfo method;
        internal object[] args;

        public void invoke0() => run(null);
        public void invoke1<T>(T value) => run(value);
        void run(object value) => Engine.call(method, target, args ?? (method.GetParameters().Length == 1 ? new[] { value } : null));

        internal LayoutCall copy(Dictionary<object, object> map) => new LayoutCall
        {
            target = map.TryGetValue(target, out object t) ? (Object)t : target,
            method = method,
            args = args?.Select(a => a != null && map.TryGetValue(a, out object m) ? m : a).ToArray()
        };
    }

    internal static class Views
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        static Dictionary<string, List<Type>> types;

        internal static void reset() { prefabs.Clear(); assets.Clear(); }

        static string root => Path.Combine(AppContext.BaseDirectory, "Assets");
        internal static string scenePath(string name) => Path.Combine(root, "Scenes", name + ".layout");

        internal static GameObject prefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject go)) return go;
            string file = Path.Combine(root, "Resources", path + ".layout");
            if (!File.Exists(file)) return null;
            var l = new Layout(file);
            if (l.roots.Count != 1) throw l.fail(0, "a prefab has one root");
            prefabs[path] = l.create(l.roots[0], null, l.roots[0]);
            try { l.applyAll(); }
            catch (Exception) { prefabs.Remove(path); throw; }
            return l.roots[0].go;
        }

        internal static List<GameObject> buildScene(string name)
        {
            var l = new Layout(scenePath(name));
            foreach (Node n in l.roots) l.create(n, null, n);
            l.applyAll();
            return l.roots.Select(n => n.go).ToList();
        }

        internal static Object asset(string path, Type type)
        {
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            if (assets.TryGetValue((path, type), out Object a)) return a;
            a = (Object)Activator.CreateInstance(type, true);
            a.name = path.Substring(path.LastIndexOf('/') + 1);
            if (a is TextAsset t)
                foreach (string ext in new[] { ".txt", ".json", ".bytes" })
                {
                    string file = Path.Combine(root, "Resources", path + ext);
                    if (File.Exists(file)) t.bytes = File.ReadAllBytes(file);
                }
            return assets[(path, type)] = a;
        }

        internal static Type findType(string name)
        {
            List<Type> found = null;
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (types == null || pass == 1)
                {
                    try { Assembly.Load("Game"); } catch (Exception) { }
                    types = new Dictionary<string, List<Type>>();
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (asm != typeof(Object).Assembly && !asm.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
                        Type[] all;
                        try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                        foreach (Type t in all.Where(t => typeof(Component).IsAssignableFrom(t)))
                            foreach (string key in new[] { t.Name, t.FullName })
                            {
                                if (!types.TryGetValue(key, out List<Type> list)) types[key] = list = new List<Type>();
                                if (!list.Contains(t)) list.Add(t);
                            }
                    }
                }
                types.TryGetValue(name, out found);
            }
            if (found == null) throw new FormatException("unknown component type '" + name + "'");
            if (found.Count > 1) throw new FormatException("component type '" + name + "' is ambiguous: write " + string.Join(" or ", found.Select(t => t.FullName)));
            return found[0];
        }

        internal class Node
        {
            public string name;
            public bool inactive;
            public int line;
            public List<(string type, List<(string field, string value)> fields)> comps = new List<(string, List<(string, string)>)>();
            public List<Component> targets = new List<Component>();
            public List<Node> children = new List<Node>();
            public Node root;
            public GameObject go;
        }

        internal class Layout
        {
            static readonly CultureInfo inv = CultureInfo.InvariantCulture;
            static readonly Regex fieldStart = new Regex(@"^\s*[A-Za-z_][A-Za-z0-9_.]*\s*=");
            readonly string file;
            internal readonly List<Node> roots = new List<Node>();
            readonly List<Node> all = new List<Node>();

            internal Layout(string file)
            {
                this.file = file;
                var stack = new List<Node>();
                string[] lines = File.ReadAllLines(file);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = stripComment(lines[i]);
                    if (line.Trim().Length == 0) continue;
                    int indent = line.Length - line.TrimStart(' ').Length;
                    if (indent % 2 != 0 || indent / 2 > stack.Count) throw fail(i + 1, "bad indent");
                    Node n = parseNode(line.Trim(), i + 1);
                    int level = indent / 2;
                    if (level == 0) roots.Add(n); else stack[level - 1].children.Add(n);
                    stack.RemoveRange(level, stack.Count - level);
                    stack.Add(n);
                    all.Add(n);
                }
            }

            internal FormatException fail(int line, string message) => new FormatException(file + (line > 0 ? ":" + line : "") + ": " + message);

            static string stripComment(string s)
            {
                int depth = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')') depth--;
                    else if (s[i] == '#' && depth == 0 && (i == 0 || s[i - 1] == ' ')) return s.Substring(0, i);
                }
                return s;
            }

            // Splits at the commas outside parentheses for which `accept(rest after the comma)` holds.
            static List<string> split(string s, Func<string, bool> accept)
            {
                var parts = new List<string>();
                int depth = 0, start = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')') depth--;
                    else if (s[i] == ',' && depth == 0 && accept(s.Substring(i + 1))) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
                }
                parts.Add(s.Substring(start));
                return parts;
            }

            Node parseNode(string text, int line)
            {
                var n = new Node { line = line };
                int colon = text.IndexOf(':');
                n.name = (colon < 0 ? text : text.Substring(0, colon)).Trim();
                if (n.name.StartsWith("!")) { n.inactive = true; n.name = n.name.Substring(1); }
                string rest = colon < 0 ? "" : text.Substring(colon + 1).Trim();
                if (rest.Length == 0) return n;
                foreach (string comp in split(rest, _ => true))
                {
                    string c = comp.Trim();
                    int open = c.IndexOf('(');
                    var fields = new List<(string, string)>();
                    if (open >= 0)
                    {
                        if (!c.EndsWith(")")) throw fail(line, "missing ')' in " + c);
                        string args = c.Substring(open + 1, c.Length - open - 2);
                        if (args.Trim().Length > 0)
                            foreach (string f in split(args, r => fieldStart.IsMatch(r)))
                            {
                                int eq = f.IndexOf('=');
                                if (eq < 0) throw fail(line, "expected field=value in " + f);
                                fields.Add((f.Substring(0, eq).Trim(), f.Substring(eq + 1).Trim()));
                            }
                        c = c.Substring(0, open).Trim();
                    }
                    n.comps.Add((c, fields));
                }
                return n;
            }

            internal GameObject create(Node n, Transform parent, Node root)
            {
                n.root = root;
                var go = new GameObject(n.name, !n.comps.Any(c => c.type == "Transform")) { m_active = !n.inactive };
                n.go = go;
                if (parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
                var claimed = new HashSet<Component>();
                foreach (var (typeName, _) in n.comps)
                {
                    Component c;
                    if (typeName == "Transform" || typeName == "RectTransform") c = go.transform;
                    else
                    {
                        Type t;
                        try { t = findType(typeName); } catch (FormatException e) { throw fail(n.line, e.Message); }
                        c = go.comps.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                    }
                    claimed.Add(c);
                    n.targets.Add(c);
                }
                foreach (Node child in n.children) create(child, go.transform, root);
                return go;
            }

            internal void applyAll()
            {
                foreach (Node n in all)
                    for (int i = 0; i < n.comps.Count; i++)
                        foreach (var (field, value) in n.comps[i].fields)
                        {
                            try { set(n, n.targets[i], field, value); }
                            catch (Exception e) when (!(e is FormatException fe && fe.Message.StartsWith(file))) { throw fail(n.line, field + ": " + e.Message); }
                        }
            }

            void set(Node n, object target, string name, string value)
            {
                // `a.b=value`: field b of the serializable object in field a (created as Unity does: its strings empty)
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    FieldInfo outer = target.GetType().GetField(name.Substring(0, dot), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new FormatException("no field '" + name.Substring(0, dot) + "' on " + target.GetType().Name);
                    object inner = outer.GetValue(target);
                    if (inner == null)
                    {
                        inner = Activator.CreateInstance(outer.FieldType, true);
                        foreach (FieldInfo sf in outer.FieldType.GetFields().Where(x => x.FieldType == typeof(string))) sf.SetValue(inner, "");
                    }
                    set(n, inner, name.Substring(dot + 1), value);
                    outer.SetValue(target, inner);
                    return;
                }
                FieldInfo f = null;
                PropertyInfo p = null;
                for (Type t = target.GetType(); t != null && f == null && p == null; t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    f = t.GetField(name, flags);
                    if (f == null) p = t.GetProperties(flags).FirstOrDefault(x => x.Name == name && x.CanWrite);
                }
                if (f == null && p == null) throw new FormatException("no field or property '" + name + "' on " + target.GetType().Name);
                Type type = f?.FieldType ?? p.PropertyType;
                MethodInfo add = type.GetMethods().FirstOrDefault(m => m.Name == "AddListener" && m.GetParameters().Length == 1 && typeof(Delegate).IsAssignableFrom(m.GetParameters()[0].ParameterType));
                if (add == null)
                {
                    object v = convert(n, value, type);
                    if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
                    return;
                }
                object ev = f != null ? f.GetValue(target) : p.CanRead ? p.GetValue(target) : null;
                if (ev == null)
                {
                    ev = Activator.CreateInstance(type, true);
                    if (f != null) f.SetValue(target, ev); else p.SetValue(target, ev);
                }
                foreach (string one in value.Split('|')) add.Invoke(ev, new object[] { listener(n, one.Trim(), add.GetParameters()[0].ParameterType) });
            }

            Delegate listener(Node n, string spec, Type delegateType)
            {
                int colon = spec.IndexOf(':');
                if (colon < 0) throw new FormatException("expected <node path>:<Component>.<method> in " + spec);
                GameObject go = resolve(n, spec.Substring(0, colon).Trim());
                string call = spec.Substring(colon + 1).Trim();
                string arg = null;
                int open = call.IndexOf('(');
                if (open >= 0) { arg = call.Substring(open + 1, call.LastIndexOf(')') - open - 1).Trim(); call = call.Substring(0, open); }
                int dot = call.LastIndexOf('.');
                Type ct = findType(call.Substring(0, dot));
                string methodName = call.Substring(dot + 1);
                Component target = go.GetComponent(ct) ?? throw new FormatException("no " + ct.Name + " on " + go.name);
                Type[] values = delegateType.IsGenericType ? delegateType.GetGenericArguments() : Type.EmptyTypes;
                MethodInfo m = null;
                for (Type t = ct; m == null && t != null; t = t.BaseType)
                {
                    var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == methodName).ToList();
                    m = arg != null ? ms.FirstOrDefault(x => x.GetParameters().Length == 1)
                        : ms.FirstOrDefault(x => x.GetParameters().Length == values.Length) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
                }
                if (m == null) throw new FormatException("no method " + methodName + " on " + ct.Name + " for " + spec);
                var lc = new LayoutCall { target = target, method = m, args = arg == null ? null : new[] { convert(n, arg, m.GetParameters()[0].ParameterType) } };
                MethodInfo invoke = values.Length == 0 ? typeof(LayoutCall).GetMethod("invoke0") : typeof(LayoutCall).GetMethod("invoke1").MakeGenericMethod(values[0]);
                return Delegate.CreateDelegate(delegateType, lc, invoke);
            }

            GameObject resolve(Node n, string path)
            {
                Transform t;
                if (path == ".") return n.root.go;
                if (path.StartsWith("/"))
                {
                    string[] parts = path.Substring(1).Split(new[] { '/' }, 2);
                    Node r = roots.FirstOrDefault(x => x.name == parts[0]);
                    t = r == null ? null : parts.Length == 1 ? r.go.transform : r.go.transform.Find(parts[1]);
                }
                else t = n.root.go.transform.Find(path);
                return t?.gameObject ?? throw new FormatException("no node '" + path + "'");
            }

            object convert(Node n, string v, Type t)
            {
                if (t == typeof(string)) return v.Replace("\\n", "\n");
                if (t == typeof(bool)) return bool.Parse(v);
                if (t.IsEnum) return Enum.Parse(t, v);
                if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v, t, inv);
                if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    string[] parts = v.Split('|');
                    IList list = t.IsArray ? Array.CreateInstance(e, parts.Length) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        object item = convert(n, parts[i].Trim(), e);
                        if (t.IsArray) list[i] = item; else list.Add(item);
                    }
                    return list;
                }
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    GameObject go = v.StartsWith("@") ? Views.prefab(v.Substring(1)) ?? throw new FormatException("no prefab " + v) : resolve(n, v);
                    if (t == typeof(GameObject)) return go;
                    return go.GetComponent(t) ?? throw new FormatException("no " + t.Name + " on " + v);
                }
                if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v.TrimStart('@'), t);
                float[] a = t.IsValueType || t == typeof(RectOffset) ? v.Split(',').Select(x => float.Parse(x, inv)).ToArray() : null;
                float at(int i, float d) => i < a.Length ? a[i] : d;
                if (t == typeof(Vector2)) return new Vector2(a[0], a[1]);
                if (t == typeof(Vector3)) return new Vector3(a[0], a[1], at(2, 0));
                if (t == typeof(Color)) return new Color(a[0], a[1], a[2], at(3, 1));
                if (t == typeof(Rect)) return new Rect(a[0], a[1], a[2], a[3]);
                if (t == typeof(RectOffset)) return new RectOffset((int)a[0], (int)a[1], (int)a[2], (int)a[3]);
                if (t.GetConstructor(new[] { typeof(string) }) != null) return Activator.CreateInstance(t, v);
                throw new FormatException("can't read a " + t.Name + " from '" + v + "'");
            }
        }
    }
}
