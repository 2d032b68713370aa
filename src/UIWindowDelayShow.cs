using UnityEngine;

/// <summary>
/// A popup whose main board pops in: while the window fades in, the board set with SetShowEffect
/// grows from half its size to its full size, and it shrinks the same way on a faded hide.
/// </summary>
public class UIWindowDelayShow : UIWindow
{
    private const float StartScale = 0.5f;

    private Transform m_effectTrans;
    private Vector3 m_effectScale;

    public void SetShowEffect(Transform effectTrans)
    {
        m_effectTrans = effectTrans;
        m_effectScale = effectTrans.localScale;
    }

    protected override void PlayEffect(float shown)
    {
        base.PlayEffect(shown);
        if (m_effectTrans != null)
        {
            m_effectTrans.localScale = m_effectScale * (StartScale + (1f - StartScale) * shown);
        }
    }
}
