/// <summary>
/// Seeded random numbers that repeat on every platform for the same seed (a linear congruential
/// generator), so a stage or a day's challenge plays out the same way each time.
/// </summary>
public class MyRandom
{
    private uint m_state;

    public MyRandom(int seed)
    {
        m_state = (uint)seed;
    }

    /// <summary>
    /// A number from min up to but not including max; min when the range is empty.
    /// </summary>
    public int Next(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        m_state = m_state * 1103515245u + 12345u;
        // The upper bits of the state vary the most, so those are the ones used.
        uint value = (m_state >> 16) & 0x7fff;
        return min + (int)(value % (uint)(max - min));
    }
}
