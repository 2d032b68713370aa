/// <summary>
/// Which set of stage files StageData.LoadStageData reads (GlobalVars.StageMode).
/// </summary>
public enum EditStageLoadMode
{
    Normal,
    /// <summary>The B variant of a stage ("Stages/StageB{n}") where one is shipped.</summary>
    TestB,
}
