/*
 * Registry that stores each added Transform's local position and returns an integer handle, so
 * callers can move the object far off-screen and later put it back where it was when added.
 * Handles freed by Remove are recycled, newest first.
 */
using UnityEngine;
using System.Collections.Generic;

class ScreenObjects
{
    class Data
    {
        public Vector3 originPos;
        public Transform trans;
    }

    private static ScreenObjects instance;

    private ScreenObjects()
    {

    }

    List<Data> m_datas = new List<Data>();
    List<int> m_emptyIndex = new List<int>();

    public static ScreenObjects Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ScreenObjects();
            }
            return instance;
        }
        private set
        {
        }
    }

    public int Add(Transform trans)
    {
        Data d = new Data();
        d.originPos = trans.localPosition;
        d.trans = trans;
        if (m_emptyIndex.Count > 0)
        {
            // Reuses the most recently freed slot: after removing 2 and then 5, the next Add
            // returns 5.
            int i = m_emptyIndex[m_emptyIndex.Count - 1];
            m_datas[i] = d;
            m_emptyIndex.RemoveAt(m_emptyIndex.Count - 1);
            return i;
        }
        else
        {
            m_datas.Add(d);
        }

        return m_datas.Count - 1;
    }

    public void Remove(int index)
    {
        if (index >= 0 && index < m_datas.Count)
        {
            m_datas[index] = null;
            m_emptyIndex.Add(index);
        }
    }

    public void MoveIn(int index)
    {
        // Only the range is checked; a removed slot holds null, so the handle must still be live.
        if (index >= 0 && index < m_datas.Count)
        {
            m_datas[index].trans.localPosition = m_datas[index].originPos;
        }
    }

    public void MoveOut(int index)
    {
        if (index >= 0 && index < m_datas.Count)
        {
            m_datas[index].trans.localPosition = new Vector3(100000, 100000);
        }
    }
}
