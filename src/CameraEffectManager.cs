using System;
using UnityEngine;

/// <summary>
/// Screen effects: the dark colour mask laid over the game area while a menu or window blurs it
/// (map taps are ignored meanwhile), and the sphere and shock-wave shader effects.
/// </summary>
public class CameraEffectManager
{
    private const float MaskAlpha = 0.6f;
    private const float FadeTime = 0.3f;
    private const float ShaderEffectTime = 1f;

    private UISprite m_colorMask;
    private bool m_blured;

    /// <summary>
    /// Camera of the 3D map; shader effects on the map play in front of it.
    /// </summary>
    public Camera m_map3DCamera;

    /// <summary>
    /// Only one instance may exist.
    /// </summary>
    public CameraEffectManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }
    }

    public static CameraEffectManager Singleton { get; private set; }

    public bool Blured
    {
        get { return m_blured; }
    }

    /// <summary>
    /// The full-screen sprite used as mask; it stays hidden until a blur asks for it.
    /// </summary>
    public void SetColorMask(UISprite mask)
    {
        m_colorMask = mask;
        if (m_colorMask != null)
        {
            m_colorMask.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Blurs or clears the game area. The mask fades in (when withMask) or out over 0.3 s, or at
    /// once when rapid.
    /// </summary>
    public void BlurGameArea(bool blur, bool rapid, bool withMask)
    {
        m_blured = blur;
        if (m_colorMask == null)
        {
            return;
        }
        if (blur && withMask)
        {
            m_colorMask.gameObject.SetActive(true);
            FadeMask(rapid ? 0f : FadeTime, 0f, MaskAlpha);
        }
        else if (!blur && m_colorMask.gameObject.activeSelf)
        {
            FadeMask(rapid ? 0f : FadeTime, MaskAlpha, 0f);
        }
    }

    public void EndBlurRapid()
    {
        BlurGameArea(false, true, false);
    }

    public void AddShpereEffect(int x, int y)
    {
        AddShaderEffect("Effects/ShpereEffect", x, y);
    }

    public void AddShockWavesEffect(int x, int y)
    {
        AddShaderEffect("Effects/ShockWaves", x, y);
    }

    private void FadeMask(float duration, float from, float to)
    {
        if (duration <= 0f)
        {
            m_colorMask.alpha = to;
            m_colorMask.gameObject.SetActive(to > 0f);
            return;
        }
        TweenAlpha tween = UITweener.Begin<TweenAlpha>(m_colorMask.gameObject, duration);
        tween.from = from;
        tween.to = to;
        EventDelegate.Set(tween.onFinished, () =>
        {
            // A blur asked for during the fade-out keeps the mask.
            if (!m_blured)
            {
                m_colorMask.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Plays the effect at the screen point in front of the camera of the current screen (the map
    /// or the game area) and removes it when it has played.
    /// </summary>
    private void AddShaderEffect(string prefab, int x, int y)
    {
        GameObject effect = UnityEngine.Object.Instantiate(Resources.Load(prefab)) as GameObject;
        if (effect == null)
        {
            return;
        }
        Transform cameraTrans = null;
        if (GlobalVars.CurAppFlow == TAppFlow.Map && m_map3DCamera != null)
        {
            cameraTrans = m_map3DCamera.transform;
        }
        else if (GlobalVars.cameraGame != null)
        {
            cameraTrans = GlobalVars.cameraGame.transform;
        }
        effect.transform.parent = cameraTrans;
        effect.transform.localPosition = new Vector3(x, y, 0);
        effect.SetActive(true);
        Timer.AddDelayFunc(ShaderEffectTime, () =>
        {
            UnityEngine.Object.Destroy(effect);
        });
    }
}
