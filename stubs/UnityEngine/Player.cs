// Stands in for the Unity engine's player loop: runs frames over the scene, finds objects by path, resets for tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Player
    {
        /// <summary>Every live GameObject, scene and prefab alike, in the order they were made.</summary>
        internal static readonly List<GameObject> s_objects = new List<GameObject>();

        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        internal static readonly List<Object> s_pendingDestroy = new List<Object>();

        /// <summary>Frames run so far.</summary>
        internal static int FrameCount;

        /// <summary>The object the last tap pointed at; Physics.Raycast hits its collider.</summary>
        public static GameObject LastTapped { get; set; }

        /// <summary>
        /// Runs an input's handlers as the engine does: an exception in them is logged and play goes on.
        /// </summary>
        internal static void Deliver(Action handlers)
        {
            try
            {
                handlers();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>The live scene objects that have no parent (loaded prefabs are no part of the scene).</summary>
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                foreach (GameObject go in s_objects.ToArray())
                {
                    if (!go.m_destroyed && go.transform.parent == null && !go.m_asset)
                    {
                        yield return go;
                    }
                }
            }
        }

        /// <summary>Every live scene object, each root followed by what is under it, depth first.</summary>
        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in Roots)
            {
                AddTree(root.transform, all);
            }
            return all;
        }

        private static void AddTree(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform child in t.m_children)
            {
                AddTree(child, all);
            }
        }

        /// <summary>
        /// Runs one frame over the behaviours of the scene that are enabled on active objects: Time moves
        /// one step; Start (for those that haven't had it), FixedUpdate, Update; coroutines waiting on
        /// null, seconds, another coroutine or a load; LateUpdate; coroutines waiting on the end of the
        /// frame; then the Destroy calls of the frame take effect (OnDisable, OnDestroy).
        /// </summary>
        public static void Frame()
        {
            FrameCount++;
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects())
            {
                foreach (Component component in go.m_components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.m_live)
                    {
                        live.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour.m_live && !behaviour.m_startCalled)
                {
                    behaviour.m_startCalled = true;
                    behaviour.Call("Start");
                }
            }
            Run(live, "FixedUpdate");
            Run(live, "Update");
            RunCoroutines(false);
            Run(live, "LateUpdate");
            RunCoroutines(true);
            Object[] pending = s_pendingDestroy.ToArray();
            s_pendingDestroy.Clear();
            foreach (Object obj in pending)
            {
                obj.DestroyNow();
            }
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        private static void Run(List<MonoBehaviour> live, string method)
        {
            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour.m_live && behaviour.m_startCalled)
                {
                    behaviour.Call(method);
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_done && coroutine.Ready(endOfFrame))
                {
                    coroutine.Step();
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        /// <summary>
        /// The active scene object whose path ("Root/A/B") is pathSuffix or ends with "/" + pathSuffix;
        /// of several, the one made last (a window just opened, a copy just made). Null if none.
        /// </summary>
        public static GameObject FindActive(string pathSuffix)
        {
            for (int i = s_objects.Count - 1; i >= 0; i--)
            {
                GameObject go = s_objects[i];
                if (go.activeInHierarchy && go.InScene)
                {
                    string path = PathOf(go);
                    if (path == pathSuffix || path.EndsWith("/" + pathSuffix))
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The player closes the game: every active behaviour gets OnApplicationQuit, as the engine
        /// sends it before the process ends.
        /// </summary>
        public static void Quit()
        {
            foreach (GameObject go in SceneObjects())
            {
                Deliver(() => go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver));
            }
        }

        /// <summary>
        /// The player leaves the game (paused) or comes back to it: every active behaviour gets
        /// OnApplicationPause with that value, as the engine sends it.
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (GameObject go in SceneObjects())
            {
                Deliver(() => go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver));
            }
        }

        /// <summary>The names from the root down to the object, joined by '/'.</summary>
        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// For tests: drops every object (scene and loaded prefabs) without callbacks, clears the
        /// coroutines and pending destroys, sets Time back to 0, reseeds Random and reloads PlayerPrefs
        /// from the current persistentDataPath.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component component in go.m_components)
                {
                    component.m_destroyed = true;
                }
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            Resources.Reset();
            FrameCount = 0;
            Random.Reset();
            PlayerPrefs.Load();
            LastTapped = null;
        }
    }
}
