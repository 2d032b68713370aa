public enum TGameFailReason
{
    None,
    StepLimit,
    TimeBombIsBombed,
    StepLimitAndTimeBombIsBombed,
    /// <summary>No move is left and the pieces cannot be shuffled into one.</summary>
    CanNotResort,
    /// <summary>A stage without targets ended below its first star score.</summary>
    ScoreNotEnough,
    QuitBySelf,
}
