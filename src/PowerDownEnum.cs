/// <summary>
/// What covers or fills a cell besides its piece. The stones are drawn as "Stone{n}HP{hp}" from
/// Quilt to Bird3, so those two name the ends of the stone range (values 1 to 6, see
/// GameHead.SetBossSkillImage); nests are 10 to 15 and dirt 16 to 21, each range in order so the
/// code can count along it.
/// </summary>
public enum PowerDownEnum
{
    None = 0,
    Quilt = 1,
    Stone1 = 1,
    Stone2 = 2,
    Stone3 = 3,
    Stone4 = 4,
    Stone5 = 5,
    Stone6 = 6,
    Bird3 = 6,
    /// <summary>Locks the piece under it; matching the piece breaks the cage instead.</summary>
    Cage = 7,
    CageDouble = 8,
    /// <summary>A cell of a big grid (StageData.BigGridsMap), broken as a whole.</summary>
    BigBlock = 9,
    Nest = 10,
    Nest_2 = 11,
    Nest_3 = 12,
    Nest_4 = 13,
    Nest_5 = 14,
    Nest_6 = 15,
    DirtBlock1 = 16,
    DirtBlock2 = 17,
    DirtBlock3 = 18,
    DirtBlock4 = 19,
    DirtBlock5 = 20,
    DirtBlock6 = 21,
    /// <summary>Spreads to a neighbouring piece after a move that broke no cream or chocolate.</summary>
    Cream1 = 22,
    Chocolate1 = 23,
    Chocolate2 = 24,
    /// <summary>Broken by eats next to it; collected as TBlockColor.Flower.</summary>
    Flower = 25,
    /// <summary>A ring of colours over a piece; each colour goes when a piece of it is eaten there.</summary>
    MultiColor = 26,
    /// <summary>Cream factory: cannot be broken, spreads cream.</summary>
    MushroomCreator = 27,
    /// <summary>Chocolate factory: cannot be broken, spreads chocolate.</summary>
    MushroomCreator2 = 28,
    /// <summary>Only named by a boss skill (StageBoss.UsePowerDown): turns pieces into time bombs.</summary>
    TimeBomb = 29,
}
