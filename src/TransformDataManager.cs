using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hangs a piece of data on a scene object, so a tap on that object can find what it stands for
/// (the map's friend heads carry their friend this way).
/// </summary>
public class TransformDataManager
{
    private static TransformDataManager s_instance;
    private Dictionary<Transform, object> m_datas = new Dictionary<Transform, object>();

    public static TransformDataManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new TransformDataManager();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// A later call for the same object replaces its data, so reused heads show the new friend.
    /// </summary>
    public void SetTransData(Transform trans, object data)
    {
        m_datas[trans] = data;
    }

    /// <summary>
    /// Gives the default (null for classes) when the object carries nothing or data of another
    /// type.
    /// </summary>
    public T GetTransData<T>(Transform trans)
    {
        object data;
        if (trans != null && m_datas.TryGetValue(trans, out data) && data is T)
        {
            return (T)data;
        }
        return default(T);
    }
}
