// Stands in for NGUI: EventDelegate, the callback lists behind onClick, onChange and onFinished.
using System.Collections.Generic;

/// <summary>
/// One callback in an NGUI event list (a button's onClick, an input's onChange, a tween's
/// onFinished).
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private Callback m_callback;

    public EventDelegate(Callback callback)
    {
        m_callback = callback;
    }

    public void Execute()
    {
        if (m_callback != null)
        {
            m_callback();
        }
    }

    /// <summary>
    /// Replaces every callback in the list with this one.
    /// </summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    /// <summary>
    /// Calls every callback of the list as it is now. A callback may clear the list or set new
    /// ones: those run at the next event, not in this one.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        EventDelegate[] current = list.ToArray();
        for (int i = 0; i < current.Length; i++)
        {
            current[i].Execute();
        }
    }
}
