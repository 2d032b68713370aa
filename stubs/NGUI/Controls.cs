// Stands in for NGUI: the controls (UIButtonColor, UIButton, UIToggle, UIInput, UIProgressBar, UIEventListener).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints its target widget (tweenTarget, by default its own object) by state: defaultColor when
/// normal, disabledColor when disabled.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Disabled,
    }

    public GameObject tweenTarget;
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    private Color m_defaultColor;
    private bool m_hasDefaultColor;
    private bool m_isEnabled = true;
    private State m_state = State.Normal;

    /// <summary>
    /// The colour of the target in the normal state; unless set, the target's own colour.
    /// </summary>
    public Color defaultColor
    {
        get
        {
            if (!m_hasDefaultColor)
            {
                UIWidget widget = TargetWidget();
                m_defaultColor = widget != null ? widget.color : Color.white;
                m_hasDefaultColor = true;
            }
            return m_defaultColor;
        }
        set
        {
            m_defaultColor = value;
            m_hasDefaultColor = true;
            SetState(m_state, true);
        }
    }

    /// <summary>
    /// Whether the control takes clicks: the behaviour is enabled and the control is not switched
    /// off. Switching it off greys the target.
    /// </summary>
    public bool isEnabled
    {
        get { return enabled && m_isEnabled; }
        set
        {
            m_isEnabled = value;
            SetState(value ? State.Normal : State.Disabled, true);
        }
    }

    /// <summary>
    /// Tints the target for the state; the colour changes at once whether or not immediate is set.
    /// </summary>
    public void SetState(State state, bool immediate)
    {
        Color normal = defaultColor;
        m_state = state;
        UIWidget widget = TargetWidget();
        if (widget != null)
        {
            widget.color = state == State.Disabled ? disabledColor : normal;
        }
    }

    protected GameObject Target
    {
        get { return tweenTarget != null ? tweenTarget : gameObject; }
    }

    private UIWidget TargetWidget()
    {
        return NGUITools.Find<UIWidget>(Target.transform);
    }
}

/// <summary>
/// A clickable button. A click runs onClick with current set to the button; normalSprite is the
/// sprite its target shows.
/// </summary>
public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public bool pixelSnap;

    private string m_normalSprite;

    /// <summary>
    /// The button whose onClick is running, else null.
    /// </summary>
    public static UIButton current { get; private set; }

    public string normalSprite
    {
        get
        {
            if (m_normalSprite == null)
            {
                UISprite sprite = Target.GetComponent<UISprite>();
                if (sprite != null)
                {
                    m_normalSprite = sprite.spriteName;
                }
            }
            return m_normalSprite;
        }
        set
        {
            m_normalSprite = value;
            UISprite sprite = Target.GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.spriteName = value;
                if (pixelSnap)
                {
                    sprite.MakePixelPerfect();
                }
            }
        }
    }

    /// <summary>
    /// Runs onClick with current set to this button.
    /// </summary>
    internal void RunOnClick()
    {
        UIButton previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = previous;
        }
    }
}

/// <summary>
/// A check box: a click flips its value.
/// </summary>
public class UIToggle : MonoBehaviour
{
    public bool value;

    void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}

/// <summary>
/// A text field. Setting its value (the player typing) runs onChange when the text changes; a
/// characterLimit above 0 cuts longer text.
/// </summary>
public class UIInput : MonoBehaviour
{
    public int characterLimit;
    public bool isSelected;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string m_value = "";

    public string value
    {
        get { return m_value; }
        set
        {
            string text = value ?? "";
            if (characterLimit > 0 && text.Length > characterLimit)
            {
                text = text.Substring(0, characterLimit);
            }
            if (text != m_value)
            {
                m_value = text;
                EventDelegate.Execute(onChange);
            }
        }
    }
}

/// <summary>
/// A bar filled from 0 to 1.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
    private float m_value;

    public float value
    {
        get { return m_value; }
        set { m_value = Math.Max(0f, Math.Min(1f, value)); }
    }
}

/// <summary>
/// Per-object click callback: a click on the object runs onClick (see Player.Click).
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;
}
