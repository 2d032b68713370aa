// Stands in for BestHTTP: the HTTP manager's settings and the update object that pumps requests.
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        /// <summary>Whether new requests keep their connection open.</summary>
        public static bool KeepAliveDefaultValue { get; set; }
    }

    /// <summary>The scene object that drives HTTP requests each frame; CheckInstance makes it once.</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator s_instance;

        public static void CheckInstance()
        {
            if (s_instance != null)
            {
                return;
            }
            GameObject holder = new GameObject("HTTP Update Delegator");
            s_instance = holder.AddComponent<HTTPUpdateDelegator>();
            Debug.Log("BestHTTP: update delegator created");
        }
    }
}
