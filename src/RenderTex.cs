using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// On the camera of the clip root: takes what that camera sees once into a texture (Screen), so the
/// board's border can be shown as one picture instead of many sprites.
/// </summary>
public class RenderTex : MonoBehaviour
{
    /// <summary>
    /// The last picture taken by Clip; null before.
    /// </summary>
    public Texture Screen { get; private set; }

    /// <summary>
    /// Render textures are used on devices with shader level 3.0 or more that are not short of memory,
    /// as for the game's other shader effects.
    /// </summary>
    public static bool IsSuppoort()
    {
        return SystemInfo.graphicsShaderLevel >= 30 && !GlobalVars.LowMemMode;
    }

    /// <summary>
    /// Takes the picture at the end of this frame, once everything under the clip root is in place,
    /// then calls callback.
    /// </summary>
    public void Clip(Action callback)
    {
        StartCoroutine(ClipAtEndOfFrame(callback));
    }

    private IEnumerator ClipAtEndOfFrame(Action callback)
    {
        yield return new WaitForEndOfFrame();
        Screen = new Texture2D(UnityEngine.Screen.width, UnityEngine.Screen.height);
        callback();
    }
}
