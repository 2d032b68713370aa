/// <summary>
/// A row of the "Pet" table. Per-level lists are indexed by level - 1: exps (pet points) and golds
/// (eggs) are the cost of going up from that level, skill and skill2 the values the pet's skill
/// has at that level.
/// </summary>
public class PetData
{
    public PetEnum id;
    public string name;
    public PetType type;
    /// <summary>
    /// Colour an active pet charges from; the score pets get theirs from the score colour mapping.
    /// </summary>
    public TBlockColor collectColor;
    public int needPowerPoint;
    /// <summary>
    /// Stage that unlocks the pet when unlock is null.
    /// </summary>
    public int openStage;
    public int canUseInChallenge;
    /// <summary>
    /// Item a charged active pet gives, or None.
    /// </summary>
    public PurchasedItem item;
    public PetUnlock unlock;
    public int[] exps;
    public int[] golds;
    public int[] skill;
    public int[] skill2;
}
