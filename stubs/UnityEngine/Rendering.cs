// Stands in for the Unity engine: Camera, renderers, Material, textures and WWW (nothing is drawn).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera looking along +z, showing one world unit per screen pixel around its
    /// position (the middle of the screen).
    /// </summary>
    public class Camera : Behaviour
    {
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            return new Vector3(local.x + Screen.width / 2f, local.y + Screen.height / 2f, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = transform.position + new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, 0f);
            return new Ray(origin, new Vector3(0f, 0f, 1f));
        }
    }

    public class Texture : Object
    {
    }

    /// <summary>An image kept as its encoded bytes.</summary>
    public class Texture2D : Texture
    {
        private int m_width;
        private int m_height;
        private byte[] m_data;

        public Texture2D(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        public bool LoadImage(byte[] data)
        {
            m_data = data;
            return data != null && data.Length > 0;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material m_material;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material
        {
            get { return m_material ?? (m_material = new Material()); }
        }

        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    /// <summary>
    /// Fetches a URL: http(s) through System.Net.Http, in the background (a coroutine yielding it
    /// waits); a file (file://, jar:file://...!/assets/ = StreamingAssets) read at once.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_http = new HttpClient();

        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private readonly Task<byte[]> m_load;

        public WWW(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                m_load = s_http.GetByteArrayAsync(url, m_cancel.Token);
            }
            else
            {
                string path = url.Replace("jar:file://", string.Empty).Replace("file://", string.Empty).Replace("!/assets", "/StreamingAssets");
                m_load = Task.FromResult(File.Exists(path) ? File.ReadAllBytes(path) : null);
            }
        }

        public override bool keepWaiting
        {
            get { return !m_load.IsCompleted; }
        }

        /// <summary>The image fetched; null if the fetch failed.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] data = m_load.IsCompletedSuccessfully ? m_load.Result : null;
                if (data == null)
                {
                    return null;
                }
                Texture2D image = new Texture2D(2, 2);
                image.LoadImage(data);
                return image;
            }
        }

        /// <summary>Stops a fetch still running.</summary>
        public void Dispose()
        {
            m_cancel.Cancel();
        }
    }
}
