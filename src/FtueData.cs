/// <summary>
/// One tutorial step, a row of the "Ftue" table: the stage it belongs to, its kind, the window it
/// is shown over (empty for the map or the board), the object it points at, its text key, and
/// whether the camera goes back to open the stage when the steps end.
/// </summary>
public class FtueData
{
    public int stage;
    public FtueManager.FtueType type;
    public string window;
    public string target;
    public string text;
    public bool camMoveBackOpenStage;
}
