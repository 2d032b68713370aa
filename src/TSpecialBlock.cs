/// <summary>
/// What a piece does besides its colour. The bomb specials sit between Bomb and XBomb (see
/// GameUtil.IsBombSpecial and GameUtil.RandBomb), and every value stays below 15 because
/// GamePool.CanNotExchangeSpecial is indexed by it.
/// </summary>
public enum TSpecialBlock
{
    /// <summary>A plain piece.</summary>
    Normal = 0,
    /// <summary>Eats the 3 x 3 cells around it; made by an L or T of five.</summary>
    Bomb = 1,
    /// <summary>Eats its whole row; made by four in a column.</summary>
    EatLineDir0 = 2,
    /// <summary>Eats its whole column; made by four in a row.</summary>
    EatLineDir1 = 3,
    /// <summary>Eats the 5 x 5 cells around it; made by a cross of six or more.</summary>
    SquareBomb = 4,
    /// <summary>Eats both diagonals through it.</summary>
    XBomb = 5,
    /// <summary>Colourless; eats every piece of the colour it is swapped with; made by five in a line.</summary>
    EatAColor = 6,
    /// <summary>A coloured piece with a countdown (CapBlock.Hp); the stage fails when it reaches 0.</summary>
    TimeBomb = 7,
    /// <summary>Fruit: cannot be matched, is collected when it reaches the bottom of its column.</summary>
    Gift = 8,
    /// <summary>Cannot be matched or moved; broken by eats next to it.</summary>
    Nut = 9,
    /// <summary>A coloured piece whose collect key is its rune.</summary>
    Rune = 10,
    RandomItemBox = 11,
    /// <summary>Cannot be matched; broken by eats next to it.</summary>
    WenXiang = 12,
}
