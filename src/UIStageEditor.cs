/// <summary>
/// The developers' stage editor over a stage in play: the stage waits while it is open, every
/// piece is shown at its cell, and the steps left can be changed.
/// </summary>
public class UIStageEditor : UIWindow
{
    private UILabel m_stageText;
    private UILabel m_stepText;

    public override void OnCreate()
    {
        base.OnCreate();
        m_stageText = GetChildComponent<UILabel>("StageText");
        m_stepText = GetChildComponent<UILabel>("StepText");
        AddChildComponentMouseClick("AddStepBtn", () => ChangeSteps(1));
        AddChildComponentMouseClick("MinusStepBtn", () => ChangeSteps(-1));
        AddChildComponentMouseClick("CloseBtn", () => HideWindow(true));
    }

    public override void OnShow()
    {
        base.OnShow();
        GameLogic.Singleton.PauseGame();
        m_stageText.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        m_stepText.text = GameLogic.Singleton.PlayingStageData.StepLimit.ToString();
    }

    public override void OnHide()
    {
        base.OnHide();
        GlobalVars.EditStageMode = false;
        GameLogic.Singleton.ResumeGame(true);
    }

    private void ChangeSteps(int change)
    {
        StageData stage = GameLogic.Singleton.PlayingStageData;
        if (stage.StepLimit + change < 1)
        {
            return;
        }
        stage.StepLimit += change;
        m_stepText.text = stage.StepLimit.ToString();
        GameHead.Instance.Progress.OnChangeStep(stage.StepLimit);
    }
}
