/// <summary>
/// Pay indexes of the payment items the code asks for by name (the item ids of Initor.InitPayment
/// and the config tables). Coin packs are named after their price in yuan; the *_Quit VIP offers
/// are the ones shown when the player wants to quit and lie in one range, 3001 to 3004.
/// </summary>
public enum PayIndex
{
    Pay_Coin6 = 1,
    Pay_Coin12 = 2,
    Pay_Coin15 = 3,
    Pay_Coin30 = 4,
    Pay_Coin60 = 5,
    Pay_Coin120 = 6,
    Pay_Buy5Heart = 8,
    Pay_BuyFullHeart = 9,
    Pay_VIP8 = 13,
    Pay_Coin10 = 14,
    Pay_VIP10 = 15,
    Pay_VIP15 = 16,
    Pay_VIP20 = 25,
    Pay_PopPack14 = 1014,
    Pay_PopPack15 = 1015,
    Pay_PopPack16 = 1016,
    Pay_PopPack17 = 1017,
    Pay_PopPack18 = 1018,
    Pay_VIP8_Quit = 3001,
    Pay_VIP20_Quit = 3004,
}
