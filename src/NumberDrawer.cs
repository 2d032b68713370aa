using UnityEngine;

/// <summary>
/// Shows a number on its object's label: at once, as a count ("x5"), or rolling from the number
/// shown to a new one over a given time.
/// </summary>
public class NumberDrawer : MonoBehaviour
{
    private UILabel m_label;
    private int m_number;
    private bool m_rolling;
    private int m_rollFrom;
    private int m_rollTo;
    private float m_rollStartTime;
    private float m_rollDuration;

    private UILabel Label
    {
        get
        {
            if (m_label == null)
            {
                m_label = GetComponent<UILabel>();
                if (m_label == null)
                {
                    m_label = gameObject.AddComponent<UILabel>();
                }
            }
            return m_label;
        }
    }

    public void SetNumberRapid(int number)
    {
        m_rolling = false;
        Draw(number);
    }

    /// <summary>
    /// Rolls from the number shown to number over duration seconds; 0 shows it at once. Asking
    /// again for the number it is rolling to lets the roll go on (the HUD asks every frame).
    /// </summary>
    public void SetNumber(int number, float duration = 0.5f)
    {
        if (duration <= 0f || number == m_number)
        {
            SetNumberRapid(number);
            return;
        }
        if (m_rolling && number == m_rollTo)
        {
            return;
        }
        m_rolling = true;
        m_rollFrom = m_number;
        m_rollTo = number;
        m_rollStartTime = Timer.GetSysTimeSinceStartUp();
        m_rollDuration = duration;
    }

    /// <summary>
    /// Shows number as a count, e.g. "x5".
    /// </summary>
    public void SetNumberX(int number)
    {
        m_rolling = false;
        m_number = number;
        Label.text = UIDrawer.Singleton.GetCountText(number);
    }

    private void Update()
    {
        if (!m_rolling)
        {
            return;
        }
        float progress = (Timer.GetSysTimeSinceStartUp() - m_rollStartTime) / m_rollDuration;
        if (progress >= 1f)
        {
            m_rolling = false;
            Draw(m_rollTo);
        }
        else
        {
            Draw(m_rollFrom + (int)((m_rollTo - m_rollFrom) * progress));
        }
    }

    private void Draw(int number)
    {
        m_number = number;
        Label.text = UIDrawer.Singleton.GetNumberText(number);
    }
}
