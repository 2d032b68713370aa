/*
 * Plain data for stage layout: a per-cell block description, portals linking two positions, and a
 * list of colors for one cell.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class StageBlock {
    public TSpecialBlock Special;
    public TBlockColor BlockColor;
    public int TimeCountDown;
    public PowerDownEnum PowerDown;
    public GridFlag Grid;
    public int Hp;
}

public class Portal {
    public Position from;
    public Position to;
    public int flag;

    [JsonIgnore]
    public bool bStoped;

    [JsonIgnore]
    public bool bProcessed;

    /// <summary>
    /// Both ends are marked unavailable before anything assigns them.
    /// </summary>
    public Portal() {
        this.from.MakeItUnAvailable();
        this.to.MakeItUnAvailable();
        this.bProcessed = false;
    }

    /// <summary>
    /// Only from, to and flag are copied; bStoped and bProcessed keep their default false.
    /// </summary>
    public Portal(Portal p)
    {
        this.from = p.from;
        this.to = p.to;
        this.flag = p.flag;
    }
}

public class StageBlockMulti {
    public List<TBlockColor> colors = new List<TBlockColor>();
}
