public enum CollectState
{
    /// <summary>Queued on a normal stage until a shown target is done.</summary>
    WaitToCollect,
    /// <summary>Queued in the challenge head.</summary>
    WaitCollecting,
    /// <summary>Shown, and counting eaten pieces.</summary>
    Collecting,
    Collected,
}
