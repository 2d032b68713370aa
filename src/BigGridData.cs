using UnityEngine;

/// <summary>
/// A blocker that covers several cells (PowerDownEnum.BigBlock), drawn from one resource from its
/// top-left cell, Anchor. It breaks as a whole once it has taken Strenth hits.
/// </summary>
public class BigGridData
{
    public Position Anchor;
    /// <summary>Resource path of the sprite object.</summary>
    public string SpriteName;
    /// <summary>Cells covered: x columns by y rows.</summary>
    public Vector2 SpriteSize;
    /// <summary>Hits left.</summary>
    public int Strenth;
}
