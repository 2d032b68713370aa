public enum BossState
{
    Normal,
    /// <summary>Took damage this step; the head puts it back to Normal after the hit animation.</summary>
    Hitting,
    /// <summary>Dizzy from a big hit: skips its next skill.</summary>
    Megrim,
    Dead,
}
