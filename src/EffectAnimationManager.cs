using System;
using UnityEngine;

/// <summary>
/// Holder of the effect animations that fly effects play: created with FlyEffectManager, it puts
/// the "EffectAnimations" start object into the scene once, the way FlyEffectManager puts its
/// curve holder there.
/// </summary>
public class EffectAnimationManager
{
    private static EffectAnimationManager s_singleton;
    private GameObject m_animationRoot;

    /// <summary>
    /// Only one instance may exist.
    /// </summary>
    public EffectAnimationManager()
    {
        if (s_singleton != null)
        {
            throw new Exception();
        }
        s_singleton = this;
        m_animationRoot = UnityEngine.Object.Instantiate(Resources.Load("StartObjects/EffectAnimations")) as GameObject;
        if (m_animationRoot != null)
        {
            m_animationRoot.name = "EffectAnimations";
        }
    }
}
