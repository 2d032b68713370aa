/// <summary>
/// Lazily created singleton that builds the string forms of block animation states, block colors
/// and seven bomb names once, so lookups return cached strings instead of allocating through
/// ToString or concatenation on each call. Color names are lowercased, state names keep their enum
/// casing, and bomb names run from "bomb0" to "bomb6".
/// </summary>
public class GameEnumHelper
{
    private static GameEnumHelper instance;
    private string[] m_blockAnimStateStrs = new string[(int)BlockAnimState.Count];
    private string[] m_blockColorsStrs = new string[(int)TBlockColor.Count];
    private string[] m_bombStrs = new string[7];
    private GameEnumHelper()
    {
        for (BlockAnimState a = BlockAnimState.Still; a < BlockAnimState.Count; ++a)
        {
            m_blockAnimStateStrs[(int)a] = a.ToString();
        }

        for (TBlockColor color = TBlockColor.None; color < TBlockColor.Count; ++color)
        {
            m_blockColorsStrs[(int)color] = color.ToString().ToLower();
        }
        
        for (int i = 0; i < m_bombStrs.Length; ++i)
        {
            m_bombStrs[i] = "bomb" + i;
        }
    }

    public static GameEnumHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameEnumHelper();
            }
            return instance;
        }
    }

    /// <summary>
    /// The value is cast straight to an index, so it must lie between Still and one below Count.
    /// </summary>
    public string GetBlockAnimStateStr(BlockAnimState state)
    {
        return m_blockAnimStateStrs[(int)state];
    }

    public string GetBlockColorStr(TBlockColor color)
    {
        return m_blockColorsStrs[(int)color];
    }

    public string GetBombStr(int index)
    {
        return m_bombStrs[index];
    }
}
