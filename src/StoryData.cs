/// <summary>
/// A text the map's story bird says: for area tips BlockStage is the map area (from 1), for
/// blocker tips the stage of the blocker.
/// </summary>
public class StoryData
{
    public int BlockStage { get; set; }

    public string Content { get; set; }
}
