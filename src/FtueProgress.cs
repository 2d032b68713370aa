using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The tutorial of one kind for the stage the player is on: the highest available stage for the
/// map, the stage being played otherwise. A stage's tutorial is done once
/// LocalUser.StageFTUEFinished has reached it.
/// </summary>
public class FtueProgress
{
    private List<FtueData> m_steps;

    public FtueProgress(FtueManager.FtueType type, List<FtueData> steps)
    {
        ftueType = type;
        m_steps = steps;
    }

    public FtueManager.FtueType ftueType { get; private set; }

    /// <summary>
    /// True when the current stage has no step left to show.
    /// </summary>
    public bool finished
    {
        get { return GetStageSteps().Count == 0; }
    }

    /// <summary>
    /// Steps of the current stage shown on the map or the board itself, in table order.
    /// </summary>
    public List<FtueData> GetArrivedFtue()
    {
        return GetStageSteps().Where(p => string.IsNullOrEmpty(p.window)).ToList();
    }

    /// <summary>
    /// Steps of the current stage shown over the given window, from the given step on.
    /// </summary>
    public List<FtueData> GetWindowFtue(string windowName, int fromStep)
    {
        return GetStageSteps().Where(p => p.window == windowName).Skip(fromStep).ToList();
    }

    private int CurrentStage
    {
        get
        {
            if (ftueType == FtueManager.FtueType.Map)
            {
                return LocalUser.Current.StageAvailableCount;
            }
            return GlobalVars.CurStageNum;
        }
    }

    private List<FtueData> GetStageSteps()
    {
        int stage = CurrentStage;
        if (LocalUser.Current.StageFTUEFinished >= stage)
        {
            return new List<FtueData>();
        }
        return m_steps.Where(p => p.stage == stage).ToList();
    }
}
