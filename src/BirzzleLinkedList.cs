/*
 * Array-backed sequence that appends at the end and removes from either end, keeping live items in
 * data from firstIndex up to lastIndex. Removal only moves an index and clears the vacated slot.
 * Space freed before firstIndex is reclaimed only when an append reaches the end of the array.
 */
using UnityEngine;

class BirzzleLinkedList<T>
{
    const int BUF_SIZE = 100;
    T[] data;

    public BirzzleLinkedList()
    {
        data = new T[BUF_SIZE];
    }

    int firstIndex = 0;
    int lastIndex = 0;  // Last valid data's next one

    public int Count
    {
        get
        {
            return lastIndex - firstIndex;
        }
    }

    public T First
    {
        get
        {
            if (firstIndex == lastIndex)
            {
                return default(T);
            }
            else
            {
                return data[firstIndex];
            }
        }
    }

    public T Last
    {
        get
        {
            if (firstIndex == lastIndex)
            {
                return default(T);
            }
            else
            {
                return data[lastIndex - 1];
            }
        }
    }

    /// <summary>
    /// The index is relative to firstIndex, and an out-of-range index returns default(T) instead of
    /// throwing.
    /// </summary>
    public T this[int index]
    {
        get
        {
            if (index >= 0 && index < Count)
            {
                return data[firstIndex + index];
            }
            return default(T);
        }
    }

    public void AddLast(T t)
    {
        data[lastIndex] = t;
        ++lastIndex;
        // When an append fills the last slot with firstIndex 60, the 40 live items are under half
        // of 100, so they are only shifted down to slots 0 to 39. With firstIndex 30 there are 70
        // items, so the array first doubles to 200.
        if (lastIndex == data.Length)
        {
            if (Count < data.Length / 2)
            {
                ResetPointer();
            }
            else
            {
                Resize();
                ResetPointer();
            }
        }
    }

    public void RemoveFirst()
    {
        if (lastIndex != firstIndex)
        {
            data[firstIndex] = default(T);
            firstIndex++;
        }
    }

    public void RemoveLast()
    {
        if (lastIndex != firstIndex)
        {
            data[lastIndex - 1] = default(T);
            lastIndex--;
        }
    }

    void ResetPointer()
    {
        int count = Count;
        for (int i = 0; i < count; ++i)
        {
            data[i] = data[firstIndex + i];
        }

        // Clears the tail left behind by the shift so that no stale references stay in the array.
        for (int i = count; i < data.Length; ++i)
        {
            data[i] = default(T);
        }

        firstIndex = 0;
        lastIndex = count;
    }

    void Resize()
    {
        T[] newData = new T[data.Length * 2];
        for (int i = 0; i < data.Length; ++i)
        {
            newData[i] = data[i];
        }
        data = newData;
    }


    public void Clear()
    {
        while (Count > 0)
        {
            RemoveLast();
        }
    }
}
