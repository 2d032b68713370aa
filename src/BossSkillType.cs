/// <summary>
/// What a boss does to the board every StageBoss.SkillStep steps, on StageBoss.SkillDmg pieces.
/// </summary>
public enum BossSkillType
{
    /// <summary>Turns the pieces into stones.</summary>
    PowerDown,
    /// <summary>Turns the pieces into time bombs.</summary>
    TimeBomb,
}
