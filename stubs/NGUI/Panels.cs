// Stands in for NGUI: UIPanel (clipping and draw order), UIScrollView and UIDragScrollView.
using UnityEngine;

/// <summary>
/// Groups the widgets below it. A clipped panel shows only its clip region (baseClipRegion: centre
/// x, y and size z, w), moved by clipOffset. Each frame it rebuilds the widgets marked as changed,
/// unless disableUpdate is set.
/// </summary>
public class UIPanel : UIRect
{
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;
    public bool disableUpdate;
    public int sortingOrder;

    /// <summary>
    /// The size of the clip region, or of the screen for a panel that does not clip.
    /// </summary>
    public Vector2 GetViewSize()
    {
        if (baseClipRegion.z > 0f && baseClipRegion.w > 0f)
        {
            return new Vector2(baseClipRegion.z, baseClipRegion.w);
        }
        return new Vector2(Screen.width, Screen.height);
    }

    void LateUpdate()
    {
        if (disableUpdate)
        {
            return;
        }
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
        {
            widget.m_changed = false;
        }
    }
}

/// <summary>
/// A panel whose content the player drags. It keeps where it started, and ResetPosition moves it
/// back there.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    private Vector3 m_startPosition;
    private Vector2 m_startClipOffset;

    void Awake()
    {
        m_startPosition = transform.localPosition;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            m_startClipOffset = panel.clipOffset;
        }
    }

    public void ResetPosition()
    {
        transform.localPosition = m_startPosition;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.clipOffset = m_startClipOffset;
        }
    }
}

/// <summary>
/// Put on an item inside a scroll view: dragging the item drags that scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
