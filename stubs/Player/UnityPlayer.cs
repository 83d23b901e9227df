// Stand-in for the Unity player: starts the first scene, runs the frames and carries out the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class UnityPlayer
    {
        public const string FIRST_SCENE = "LoginScene";
        public const float FRAME = 1 / 30f;

        public UnityPlayer(string persistentDataPath = null)
        {
            EngineHost.setup(persistentDataPath);
        }

        public void start(string scene = null)
        {
            EngineHost.loadFirstScene(string.IsNullOrEmpty(scene) ? FIRST_SCENE : scene);
            EngineHost.frame(FRAME);
        }

        //每帧之间让出 10 毫秒真实时间：网络线程在真实时间里读取应答
        public const int FRAME_SLEEP = 10;

        public void wait(float seconds)
        {
            for (float t = 0; t < seconds; t += FRAME)
            {
                EngineHost.frame(FRAME);
                System.Threading.Thread.Sleep(FRAME_SLEEP);
            }
        }

        //跑帧直到条件成立，或超过真实时间 seconds 秒（网络在真实时间里应答）
        public bool waitUntil(Func<bool> condition, float seconds = 10)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (condition())
                    return true;
                EngineHost.frame(FRAME);
                System.Threading.Thread.Sleep(FRAME_SLEEP);
            }
            return condition();
        }

        public void load(string scene)
        {
            Director.Instance.loadScene(scene);
            EngineHost.frame(FRAME);
        }

        //应用切到后台（true）或回到前台（false）
        public void pause(bool paused)
        {
            EngineHost.pause(paused);
            EngineHost.frame(FRAME);
        }

        public void quit()
        {
            EngineHost.quit();
        }

        //路径的每一段可写成 name[n]：同名的第 n 个活动子节点（从 0 数起）
        public GameObject find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            int index;
            string name = segment(parts[0], out index);
            int skip = index;
            foreach (GameObject root in EngineHost.allRootObjects())
            {
                if (!root.activeSelf || root.name != name || skip-- > 0)
                    continue;
                Transform t = root.transform;
                for (int i = 1; i < parts.Length && null != t; i++)
                    t = child(t, parts[i]);
                if (null != t && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            //没有写全路径时，按名字找第 n 个活动的节点
            if (parts.Length == 1)
            {
                skip = Math.Max(0, index);
                foreach (GameObject root in EngineHost.allRootObjects())
                {
                    Transform t = findActive(root.transform, name, ref skip);
                    if (null != t)
                        return t.gameObject;
                }
            }
            return null;
        }

        //name[n] 拆成名字和 n；没写 [n] 时 n 为 -1
        static string segment(string part, out int index)
        {
            index = -1;
            int open = part.LastIndexOf('[');
            if (open < 0 || !part.EndsWith("]") || !int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
                return part;
            return part.Substring(0, open);
        }

        static Transform child(Transform parent, string part)
        {
            int index;
            string name = segment(part, out index);
            if (index < 0)
                return parent.Find(name);
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform c = parent.GetChild(i);
                if (c.name == name && c.gameObject.activeSelf && index-- == 0)
                    return c;
            }
            return null;
        }

        Transform findActive(Transform node, string name, ref int skip)
        {
            if (!node.gameObject.activeInHierarchy)
                return null;
            if (node.name == name && skip-- == 0)
                return node;
            for (int i = 0; i < node.childCount; i++)
            {
                Transform found = findActive(node.GetChild(i), name, ref skip);
                if (null != found)
                    return found;
            }
            return null;
        }

        public bool click(string path)
        {
            GameObject target = find(path);
            if (null == target)
                return false;
            Button button = target.GetComponent<Button>();
            if (null == button || !button.interactable || !button.enabled)
                return false;
            // Invoking onClick runs the button's listeners directly. A real tap in Unity goes
            // through the EventSystem instead: it raycasts to the topmost graphic, so a panel
            // lying over the button would take the tap, and it looks for the click handler from
            // the hit object up through its parents. Here the Button must sit on the found node
            // itself, and nothing that covers it stops the click.
            button.onClick.Invoke();
            EngineHost.frame(FRAME);
            return true;
        }

        //节点在屏幕上的中心点
        public Vector2 screenPosition(GameObject target)
        {
            RectTransform rt = target.GetComponent<RectTransform>();
            Vector3 pos = target.transform.position;
            if (null == rt)
                return new Vector2(pos.x, pos.y);
            Vector2 size = rt.rect.size * Director.Instance.scaler;
            size.x *= target.transform.localScale.x;
            size.y *= target.transform.localScale.y;
            return new Vector2(pos.x + size.x * (0.5f - rt.pivot.x), pos.y + size.y * (0.5f - rt.pivot.y));
        }

        public bool touch(string path)
        {
            GameObject target = find(path);
            if (null == target)
                return false;
            Vector2 p = screenPosition(target);
            EngineHost.touchDown(p);
            EngineHost.frame(FRAME);
            EngineHost.touchUp(p);
            EngineHost.frame(FRAME);
            return true;
        }

        public bool drag(string from, string to)
        {
            GameObject b = find(to);
            return null != b && drag(from, screenPosition(b));
        }

        //拖到屏幕上的一点
        public bool drag(string from, Vector2 q)
        {
            GameObject a = find(from);
            if (null == a)
                return false;
            Vector2 p = screenPosition(a);
            EngineHost.touchDown(p);
            EngineHost.frame(FRAME);
            for (int i = 1; i <= 5; i++)
            {
                EngineHost.touchMove(Vector2.Lerp(p, q, i / 5f));
                EngineHost.frame(FRAME);
            }
            EngineHost.touchUp(q);
            EngineHost.frame(FRAME);
            return true;
        }

        public bool set(string path, string value)
        {
            GameObject target = find(path);
            if (null == target)
                return false;
            Toggle toggle = target.GetComponent<Toggle>();
            Slider slider = target.GetComponent<Slider>();
            Dropdown dropdown = target.GetComponent<Dropdown>();
            InputField input = target.GetComponent<InputField>();
            // In Unity, setting isOn, a slider's value or a dropdown's value raises that control's
            // onValueChanged, and this stub does the same. Setting an InputField's text raises
            // only onValueChanged, whereas typing into the field on a device also raises onEndEdit
            // when editing ends.
            if (null != toggle)
                toggle.isOn = bool.Parse(value);
            else if (null != slider)
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (null != dropdown)
                dropdown.value = int.Parse(value);
            else if (null != input)
                input.text = value;
            else
                return false;
            EngineHost.frame(FRAME);
            return true;
        }

        public string tree(string path = null)
        {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(path))
            {
                foreach (GameObject root in EngineHost.allRootObjects())
                    describe(root.transform, 0, sb);
            }
            else
            {
                GameObject target = find(path);
                if (null != target)
                    describe(target.transform, 0, sb);
            }
            return sb.ToString();
        }

        void describe(Transform node, int depth, StringBuilder sb)
        {
            if (!node.gameObject.activeSelf)
                return;
            List<string> parts = new List<string>();
            foreach (Component c in node.GetComponents<Component>())
            {
                if (null == c || c is Transform)
                    continue;
                string s = c.GetType().Name;
                if (c is Text)
                    s += "(\"" + ((Text)c).text + "\")";
                else if (c is Toggle)
                    s += "(isOn=" + ((Toggle)c).isOn + ")";
                else if (c is Slider)
                    s += "(value=" + ((Slider)c).value.ToString(CultureInfo.InvariantCulture) + ")";
                else if (c is Dropdown)
                    s += "(value=" + ((Dropdown)c).value + ")";
                if (c is Selectable && !((Selectable)c).interactable)
                    s += "[disabled]";
                parts.Add(s);
            }
            sb.Append(new string(' ', depth * 2)).Append(node.name);
            if (parts.Count > 0)
                sb.Append(": ").Append(string.Join(", ", parts));
            sb.Append('\n');
            for (int i = 0; i < node.childCount; i++)
                describe(node.GetChild(i), depth + 1, sb);
        }

        //执行一行命令，返回要打印的内容
        public string execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            string arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "tree":
                    return tree(words.Length > 1 ? line.Trim().Substring(5).Trim() : null);
                case "click":
                    return click(arg) ? "clicked " + arg : "cannot click " + arg;
                case "touch":
                    return touch(arg) ? "touched " + arg : "no node " + arg;
                case "drag":
                    string[] xy = words.Length > 2 ? words[2].Split(',') : new string[0];
                    float x, y;
                    if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        return drag(arg, new Vector2(x, y)) ? "dragged " + arg : "cannot drag " + arg;
                    return words.Length > 2 && drag(arg, words[2]) ? "dragged " + arg : "cannot drag " + arg;
                case "pause":
                case "resume":
                    pause(words[0] == "pause");
                    return words[0] == "pause" ? "paused" : "resumed";
                case "set":
                    return words.Length > 2 && set(arg, words[2]) ? "set " + arg : "cannot set " + arg;
                case "wait":
                    wait(float.Parse(arg, CultureInfo.InvariantCulture));
                    return "";
                case "load":
                    load(arg);
                    return "";
                default:
                    return "unknown command " + words[0];
            }
        }
    }
}
