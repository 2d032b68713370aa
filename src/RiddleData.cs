/// <summary>
/// A row of the "Riddle" table: the riddle's number, the map area it sits in, the stage that
/// opens it and the stage it plays.
/// </summary>
public class RiddleData
{
    public int level;
    public int mapIndex;
    public int openStage;
    public int stage;
}
