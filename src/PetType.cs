/// <summary>
/// Active pets charge from blocks of their colour in a challenge and then give their item;
/// passive ones work by their level alone, PassiveInCampaign ones in normal stages.
/// </summary>
public enum PetType
{
    PetType_Active,
    PetType_Passive,
    PetType_PassiveInCampaign,
}
