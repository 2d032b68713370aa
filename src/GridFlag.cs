using System;

/// <summary>
/// Bits of a cell in StageData.GridData; a cell with no bit set is not part of the board
/// (GridType.EMPTY).
/// </summary>
[Flags]
public enum GridFlag
{
    None = 0,
    /// <summary>The cell is part of the board.</summary>
    Grid = 1,
    /// <summary>The cell holds pieces.</summary>
    GenerateCap = 2,
    /// <summary>Something fills the cell, so it holds no piece.</summary>
    NotGenerateCap = 4,
    Jelly = 8,
    JellyDouble = 16,
}
