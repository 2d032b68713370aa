/// <summary>
/// Colour of a piece, and the keys that collect targets count. None to Purple are the six piece
/// colours (values below 7 are ordinary colours); PaintBrush to Diamond stay below 15 because
/// GamePool.CanNotExchangeSpecial is indexed by them; Rune1 to Rune6 follow Nut in the order of the
/// colours, so a rune's key is its colour plus Nut (see GameUtil.FindCollectColor).
/// </summary>
public enum TBlockColor
{
    None = 0,
    Red = 1,
    Yellow = 2,
    White = 3,
    Blue = 4,
    Pink = 5,
    Purple = 6,
    PaintBrush = 7,
    ExWhirl = 8,
    PowerUp = 9,
    Star = 10,
    Diamond = 11,
    Bomb = 12,
    ColorBomb = 13,
    LineBomb = 14,
    SquareBomb = 15,
    XBomb = 16,
    WenXiang = 17,
    Flower = 18,
    Gift = 19,
    Nut = 20,
    Rune1 = 21,
    Rune2 = 22,
    Rune3 = 23,
    Rune4 = 24,
    Rune5 = 25,
    Rune6 = 26,
    Count
}
