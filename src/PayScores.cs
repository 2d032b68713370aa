/// <summary>
/// Rows of the "PayScores" table (CapsConfig.PayScoresMap). The events (OpenMall ... Buy) change
/// LocalUser.PayScore by their value; MiserScore, PayTrendScore and NormalScore are the levels the
/// score is compared with. The number indexes LocalUser.PayScoresCountArray.
/// </summary>
public enum PayScores
{
    OpenMall,
    CloseMallIn2Sec,
    ClickGiftInStore,
    TryToBuy,
    Buy,
    NoHeartQuit,
    WatchGiftVideo,
    MiserScore,
    PayTrendScore,
    NormalScore,
}
