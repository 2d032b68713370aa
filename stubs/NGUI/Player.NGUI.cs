// Stands in for NGUI's input camera (UICamera) for the player: clicks, typing and what the screen shows.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static partial class Player
    {
        /// <summary>
        /// Clicks the active object whose path ends with path, as UICamera sends a click: a
        /// disabled UIButton takes none; else the button's onClick runs (with UIButton.current set
        /// to it), then the UIEventListener's onClick, then the OnClick message to the object's
        /// behaviours. False when nothing active matched or the button is disabled.
        /// </summary>
        public static bool Click(string path)
        {
            GameObject go = FindActive(path);
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            UIButton button = NGUITools.Find<UIButton>(go.transform);
            if (button != null)
            {
                if (!button.isEnabled)
                {
                    return false;
                }
                Deliver(button.RunOnClick);
            }
            UIEventListener listener = NGUITools.Find<UIEventListener>(go.transform);
            if (listener != null && listener.onClick != null)
            {
                Deliver(() => listener.onClick(go));
            }
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// Types text into the input field of the active object whose path ends with path.
        /// </summary>
        public static bool Type(string path, string text)
        {
            GameObject go = FindActive(path);
            if (go == null)
            {
                return false;
            }
            UIInput input = NGUITools.Find<UIInput>(go.transform);
            if (input == null || !input.enabled)
            {
                return false;
            }
            Deliver(() => input.value = text);
            return true;
        }

        /// <summary>
        /// What a player sees: for each active scene root, its active labels and buttons grouped
        /// by the nearest object above them holding a UIPanel (or the root). Each group is a line
        /// with that object's path, then `  label RELATIVE/PATH: text` and `  button RELATIVE/PATH`
        /// (` (disabled)` when it takes no clicks) in hierarchy order.
        /// </summary>
        public static string DescribeScreen()
        {
            List<GameObject> order = new List<GameObject>();
            Dictionary<GameObject, List<string>> groups = new Dictionary<GameObject, List<string>>();
            foreach (GameObject root in Roots)
            {
                if (root != null && root.activeSelf)
                {
                    Describe(root.transform, root, "", order, groups);
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (GameObject group in order)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(PathOf(group));
                foreach (string line in groups[group])
                {
                    sb.Append('\n').Append(line);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds the lines of t and of the active objects under it (not shrunk to nothing) to their groups; relative is the
        /// path from the group's object to t, empty when t is that object (its name is used then).
        /// </summary>
        private static void Describe(Transform t, GameObject group, string relative,
            List<GameObject> order, Dictionary<GameObject, List<string>> groups)
        {
            if (NGUITools.Find<UIPanel>(t) != null)
            {
                group = t.gameObject;
                relative = "";
            }
            string name = relative.Length == 0 ? t.name : relative;
            foreach (UILabel label in t.GetComponents<UILabel>())
            {
                if (label.enabled)
                {
                    AddLine(group, "  label " + name + ": " + label.text.Replace("\n", "\\n"), order, groups);
                }
            }
            foreach (UIButton button in t.GetComponents<UIButton>())
            {
                AddLine(group, "  button " + name + (button.isEnabled ? "" : " (disabled)"), order, groups);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.gameObject.activeSelf && child.localScale != Vector3.zero)
                {
                    string childPath = relative.Length == 0 ? child.name : relative + "/" + child.name;
                    Describe(child, group, childPath, order, groups);
                }
            }
        }

        private static void AddLine(GameObject group, string line,
            List<GameObject> order, Dictionary<GameObject, List<string>> groups)
        {
            List<string> lines;
            if (!groups.TryGetValue(group, out lines))
            {
                lines = new List<string>();
                groups.Add(group, lines);
                order.Add(group);
            }
            lines.Add(line);
        }
    }
}
