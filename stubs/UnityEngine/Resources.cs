// Stands in for the Unity engine: Resources.Load (shipped data as TextAsset, else a blank placeholder prefab).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml" };

        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        /// <summary>
        /// The asset at path under Resources/: a TextAsset when Resources/path.(txt|json|bytes|csv|xml)
        /// is shipped beside the program; else a blank placeholder prefab named after the path's last
        /// part, no part of the scene (Instantiate puts a copy in it). Each path loads once.
        /// A view the game needs is shipped as Resources/path.prefab: one line a child, its path and
        /// then the names of the engine or NGUI components it carries ("StageButtons/Stage1 BoxCollider"),
        /// and "inactive" for a child the prefab keeps hidden; made in that order on the placeholder.
        /// "name=x,y,z" after a component sets that Vector3 of it ("TweenScale from=0,0,0 to=1,1,1").
        /// </summary>
        public static Object Load(string path)
        {
            Object asset;
            if (s_cache.TryGetValue(path, out asset) && asset != null)
            {
                return asset;
            }
            string name = path.Substring(path.LastIndexOf('/') + 1);
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string extension in s_textExtensions)
            {
                if (File.Exists(file + extension))
                {
                    asset = new TextAsset(File.ReadAllBytes(file + extension));
                    asset.name = name;
                    break;
                }
            }
            if (asset == null)
            {
                GameObject prefab = new GameObject(name, true, true);
                prefab.m_asset = true;
                if (File.Exists(file + ".prefab"))
                {
                    BuildView(prefab, File.ReadAllLines(file + ".prefab"));
                }
                asset = prefab;
            }
            s_cache[path] = asset;
            return asset;
        }

        private static void BuildView(GameObject prefab, string[] lines)
        {
            foreach (string line in lines)
            {
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("//"))
                {
                    continue;
                }
                GameObject child = prefab.transform.Find(parts[0]).gameObject;
                Component component = null;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (parts[i] == "inactive")
                    {
                        child.SetActive(false);
                        continue;
                    }
                    int equals = parts[i].IndexOf('=');
                    if (equals > 0)
                    {
                        float[] xyz = Array.ConvertAll(parts[i].Substring(equals + 1).Split(','), v => float.Parse(v, CultureInfo.InvariantCulture));
                        component.GetType().GetProperty(parts[i].Substring(0, equals)).SetValue(component, new Vector3(xyz[0], xyz[1], xyz[2]));
                        continue;
                    }
                    Type type = typeof(Resources).Assembly.GetType("UnityEngine." + parts[i]) ?? typeof(Resources).Assembly.GetType(parts[i], true);
                    component = child.AddComponent(type);
                }
            }
        }

        internal static void Reset()
        {
            s_cache.Clear();
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        /// <summary>The bytes read as UTF-8 (a byte order mark is dropped).</summary>
        public string text
        {
            get { return new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true).ReadToEnd(); }
        }
    }
}
