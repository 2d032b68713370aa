// Stands in for NGUI: the tweens (UITweener, TweenPosition/Scale/Alpha/Rotation/Color), AnimationOrTween.Direction and TypewriterEffect.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Forward = 1,
    }
}

/// <summary>
/// Moves a value from `from` to `to` over duration seconds (real time when ignoreTimeScale is set,
/// else game time), after delay seconds, through animationCurve. Forward runs the factor from 0 to
/// 1, Reverse from 1 to 0. Style Once stops at the end, disables itself and runs onFinished; Loop
/// starts over; PingPong turns round.
/// A bare UITweener (a placeholder's) runs and finishes without moving a property.
/// </summary>
public class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private AnimationOrTween.Direction m_direction = AnimationOrTween.Direction.Forward;
    private float m_factor;
    private bool m_started;
    private float m_delayLeft;
    private float m_realTime;

    public AnimationOrTween.Direction direction
    {
        get { return m_direction; }
        set { m_direction = value; }
    }

    /// <summary>
    /// The value of the curve at the current factor: 0 is `from`, 1 is `to`.
    /// </summary>
    protected float CurveValue
    {
        get { return animationCurve != null ? animationCurve.Evaluate(m_factor) : m_factor; }
    }

    /// <summary>
    /// Gets the tweener of type T on the object (adding one when missing) and starts it forward
    /// from the beginning over the given duration.
    /// </summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.duration = duration;
        tween.m_direction = AnimationOrTween.Direction.Forward;
        tween.m_factor = 0f;
        tween.m_started = false;
        tween.enabled = true;
        return tween;
    }

    public void Play(bool forward)
    {
        m_direction = forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>
    /// Puts the tween at the start of its direction (0 forward, 1 reverse) and waits out the delay
    /// again.
    /// </summary>
    public void ResetToBeginning()
    {
        m_started = false;
        Sample(m_direction == AnimationOrTween.Direction.Reverse ? 1f : 0f, false);
    }

    /// <summary>
    /// Puts the tween at that factor (0 to 1) and its target at the matching value.
    /// </summary>
    public virtual void Sample(float factor, bool isFinished)
    {
        m_factor = Math.Max(0f, Math.Min(1f, factor));
    }

    void OnEnable()
    {
        m_realTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float now = Time.realtimeSinceStartup;
        float delta = ignoreTimeScale ? now - m_realTime : Time.deltaTime;
        m_realTime = now;
        if (!m_started)
        {
            m_started = true;
            m_delayLeft = delay;
        }
        if (m_delayLeft > 0f)
        {
            m_delayLeft -= delta;
            if (m_delayLeft >= 0f)
            {
                return;
            }
            delta = -m_delayLeft;
        }

        float step = duration > 0f ? delta / duration : 1f;
        float factor = m_factor + (m_direction == AnimationOrTween.Direction.Forward ? step : -step);
        if (style == Style.Loop)
        {
            if (factor > 1f)
            {
                factor -= (float)Math.Floor(factor);
            }
            else if (factor < 0f)
            {
                factor += (float)Math.Ceiling(-factor);
            }
        }
        else if (style == Style.PingPong)
        {
            if (factor > 1f)
            {
                factor = 2f - factor;
                m_direction = AnimationOrTween.Direction.Reverse;
            }
            else if (factor < 0f)
            {
                factor = -factor;
                m_direction = AnimationOrTween.Direction.Forward;
            }
        }
        else if (m_direction == AnimationOrTween.Direction.Forward ? factor >= 1f : factor <= 0f)
        {
            Sample(factor, true);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(factor, false);
    }
}

/// <summary>
/// Tweens the local position, or the world position when worldSpace is set. An end the game has
/// not set is where the object is at the first sample.
/// </summary>
public class TweenPosition : UITweener
{
    public bool worldSpace;

    private Vector3? m_from;
    private Vector3? m_to;

    public Vector3 from
    {
        get { return m_from ?? Value; }
        set { m_from = value; }
    }

    public Vector3 to
    {
        get { return m_to ?? Value; }
        set { m_to = value; }
    }

    private Vector3 Value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace)
            {
                transform.position = value;
            }
            else
            {
                transform.localPosition = value;
            }
        }
    }

    public override void Sample(float factor, bool isFinished)
    {
        base.Sample(factor, isFinished);
        m_from = from;
        m_to = to;
        Value = m_from.Value + (m_to.Value - m_from.Value) * CurveValue;
    }
}

/// <summary>
/// Tweens the local scale. An end the game has not set is the scale at the first sample.
/// </summary>
public class TweenScale : UITweener
{
    private Vector3? m_from;
    private Vector3? m_to;

    public Vector3 from
    {
        get { return m_from ?? transform.localScale; }
        set { m_from = value; }
    }

    public Vector3 to
    {
        get { return m_to ?? transform.localScale; }
        set { m_to = value; }
    }

    public override void Sample(float factor, bool isFinished)
    {
        base.Sample(factor, isFinished);
        m_from = from;
        m_to = to;
        transform.localScale = m_from.Value + (m_to.Value - m_from.Value) * CurveValue;
    }
}

/// <summary>
/// Tweens the local rotation through Euler angles. An end the game has not set is the rotation at
/// the first sample.
/// </summary>
public class TweenRotation : UITweener
{
    private Vector3? m_from;
    private Vector3? m_to;

    public Vector3 from
    {
        get { return m_from ?? transform.localEulerAngles; }
        set { m_from = value; }
    }

    public Vector3 to
    {
        get { return m_to ?? transform.localEulerAngles; }
        set { m_to = value; }
    }

    public override void Sample(float factor, bool isFinished)
    {
        base.Sample(factor, isFinished);
        m_from = from;
        m_to = to;
        Vector3 angles = m_from.Value + (m_to.Value - m_from.Value) * CurveValue;
        transform.localRotation = Quaternion.Euler(angles.x, angles.y, angles.z);
    }
}

/// <summary>
/// Tweens the alpha of the widget or panel on the object. An end the game has not set is the
/// alpha at the first sample.
/// </summary>
public class TweenAlpha : UITweener
{
    private float? m_from;
    private float? m_to;

    public float from
    {
        get { return m_from ?? Value; }
        set { m_from = value; }
    }

    public float to
    {
        get { return m_to ?? Value; }
        set { m_to = value; }
    }

    private float Value
    {
        get
        {
            UIRect rect = NGUITools.Find<UIRect>(this);
            return rect != null ? rect.alpha : 1f;
        }
    }

    public override void Sample(float factor, bool isFinished)
    {
        base.Sample(factor, isFinished);
        m_from = from;
        m_to = to;
        UIRect rect = NGUITools.Find<UIRect>(this);
        if (rect != null)
        {
            rect.alpha = m_from.Value + (m_to.Value - m_from.Value) * CurveValue;
        }
    }
}

/// <summary>
/// Tweens the colour of the widget on the object between colours set in the editor; the game sets
/// none, so it runs as a bare UITweener and leaves the colour as it is.
/// </summary>
public class TweenColor : UITweener
{
}

/// <summary>
/// Types the text of the label on the object, charsPerSecond characters a second, from
/// ResetToBeginning on; runs onFinished once the whole text shows.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private UILabel m_label;
    private string m_fullText;
    private float m_shown;

    /// <summary>
    /// Starts typing the label's current text from its first character.
    /// </summary>
    public void ResetToBeginning()
    {
        m_label = GetComponent<UILabel>();
        if (m_label == null)
        {
            return;
        }
        m_fullText = m_label.text;
        m_shown = 0f;
        m_label.text = "";
    }

    void Update()
    {
        if (m_fullText == null)
        {
            return;
        }
        m_shown += charsPerSecond * Time.deltaTime;
        if (m_shown >= m_fullText.Length)
        {
            m_label.text = m_fullText;
            m_fullText = null;
            EventDelegate.Execute(onFinished);
            return;
        }
        m_label.text = m_fullText.Substring(0, (int)m_shown);
    }
}
