/// <summary>
/// Kind of stage; the value also numbers the background, the border sprites and the map icon.
/// </summary>
public enum StageType
{
    /// <summary>Collect targets; with no target, reach the first star score.</summary>
    Normal = 0,
    /// <summary>Bring the boss's health to zero.</summary>
    Boss = 1,
    /// <summary>Free the fish hidden under jelly and blockers.</summary>
    Fish = 2,
    /// <summary>Bring the fruit down to the bottom of the board.</summary>
    Gift = 3,
    Colour = 4,
    STAGETYPE_EXTRA = 5,
}
