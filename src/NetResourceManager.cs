using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads pictures named by URL (activity icons, notice pictures) into NGUI textures, one at a
/// time, and keeps each picture once it has come in.
/// </summary>
public class NetResourceManager
{
    private static NetResourceManager s_singleton;

    private Dictionary<string, Texture> m_images = new Dictionary<string, Texture>();
    private int m_loadId;

    public static NetResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new NetResourceManager();
            }
            return s_singleton;
        }
    }

    public bool IsDownloading { get; private set; }

    /// <summary>
    /// Puts the picture on the texture and then calls onLoaded; a picture already downloaded is
    /// shown at once. A failed download leaves the texture as it was and does not call back.
    /// </summary>
    public void LoadNetImage(UITexture texture, string url, Action onLoaded)
    {
        Texture image;
        if (m_images.TryGetValue(url, out image))
        {
            texture.mainTexture = image;
            if (onLoaded != null)
            {
                onLoaded();
            }
            return;
        }
        m_loadId++;
        IsDownloading = true;
        BaseApplication.BaseSingleton.StartCoroutine(Download(m_loadId, texture, url, onLoaded));
    }

    /// <summary>
    /// The running download still finishes and is kept, but it no longer touches its texture or
    /// calls back.
    /// </summary>
    public void StopLoadNetImage()
    {
        m_loadId++;
        IsDownloading = false;
    }

    private IEnumerator Download(int loadId, UITexture texture, string url, Action onLoaded)
    {
        WWW www = new WWW(url);
        yield return www;

        Texture2D image = www.texture;
        www.Dispose();
        if (image != null)
        {
            m_images[url] = image;
        }
        else
        {
            Debug.LogWarning("NetResourceManager: could not download " + url);
        }

        if (loadId != m_loadId)
        {
            yield break;
        }
        IsDownloading = false;
        if (image != null && texture != null)
        {
            texture.mainTexture = image;
            if (onLoaded != null)
            {
                onLoaded();
            }
        }
    }
}
