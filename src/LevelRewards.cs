/// <summary>
/// A reward shown on the map at a stage (read by MapController from the "LevelRewards" table).
/// </summary>
public class LevelRewards
{
    public string spriteName;

    /// <summary>
    /// Text key of the description.
    /// </summary>
    public string describe;

    public GameRewards rewards;
}
