/// <summary>
/// Every item the player can own, buy or be rewarded. The number of an item is its index in
/// CapsConfig.GameItems and the number in its "ItemName"/"UnlockItem" text keys; its name is the
/// sprite name and the name used in the config tables.
/// </summary>
public enum PurchasedItem
{
    None,
    ItemInGame_Hammer,
    ItemInGame_Rainbow,
    ItemInGame_Exchange,
    ItemInGame_Resort,
    ItemInGame_TimeStoper,
    ItemInGame_ChocoStoper,
    ItemPreGame_PlusStep,
    ItemPreGame_AddEatColor,
    ItemPreGame_AddBomb,
    ItemPreGame_UnlockLevel,
    ItemAfterGame_PlusStep,
    ItemAfterGame_PlusStep10,
    ItemAfterGame_PlusStep20,
    ItemAfterGame_PlusBombTime,
    Item_AddOneHeart,
    Item_Add5Heart,
    Item_Hearts,
    Item_InfiniteHeart,
    Item_Challenge,
    Item_Egg,
    Item_PetPosition1,
    Item_PetPosition2,
    ItemDrawChance,
    ENUM_END,
}
