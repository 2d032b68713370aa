/// <summary>
/// A pet the player owns: its table row, its level and, during a challenge, the power it has
/// charged from blocks of its colour.
/// </summary>
public class PetObj
{
    public PetObj(PetData data, int petLevel)
    {
        petData = data;
        level = petLevel;
    }

    public PetData petData;
    public int level;
    /// <summary>
    /// Raised by the board for each block of the pet's colour it clears; reset when the pet's
    /// item is used and when the pets are loaded or unloaded for a challenge.
    /// </summary>
    public int collectPower;
}
