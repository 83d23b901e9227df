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

        public void quit()
        {
            EngineHost.quit();
        }

        public GameObject find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject root in EngineHost.allRootObjects())
            {
                if (!root.activeSelf)
                    continue;
                if (root.name == parts[0])
                {
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (null != t && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
            }
            //没有写全路径时，按名字找第一个活动的节点
            if (parts.Length == 1)
            {
                foreach (GameObject root in EngineHost.allRootObjects())
                {
                    Transform t = findActive(root.transform, parts[0]);
                    if (null != t)
                        return t.gameObject;
                }
            }
            return null;
        }

        Transform findActive(Transform node, string name)
        {
            if (!node.gameObject.activeInHierarchy)
                return null;
            if (node.name == name)
                return node;
            for (int i = 0; i < node.childCount; i++)
            {
                Transform found = findActive(node.GetChild(i), name);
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
            GameObject a = find(from), b = find(to);
            if (null == a || null == b)
                return false;
            Vector2 p = screenPosition(a), q = screenPosition(b);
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
                    return words.Length > 2 && drag(arg, words[2]) ? "dragged " + arg : "cannot drag " + arg;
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
