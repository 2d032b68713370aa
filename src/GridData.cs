/// <summary>
/// Runtime state of one board cell beside its piece: the hits left on its power-down, and the big
/// grid covering it, if any.
/// </summary>
public class GridData
{
    /// <summary>Hits left on a stone, nest or flower in this cell.</summary>
    public int Life;

    public BigGridData bigGridData;

    /// <summary>Hits left as text, as the sprite names use it ("Stone1HP2").</summary>
    public string HP
    {
        get { return Life.ToString(); }
    }
}
