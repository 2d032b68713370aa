/// <summary>
/// The goal of the stage, shown as it starts: the stage, its kind of goal and its steps. The stage
/// waits while it is up; it goes away by itself after a moment or on a tap.
/// </summary>
public class UIStageTarget : UIWindow
{
    private const float ShowTime = 2f;

    private UILabel m_stageText;
    private UILabel m_targetText;
    private UILabel m_stepText;
    private int m_showCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_stageText = GetChildComponent<UILabel>("StageText");
        m_targetText = GetChildComponent<UILabel>("TargetText");
        m_stepText = GetChildComponent<UILabel>("StepText");
        AddChildComponentMouseClick("Mask", () => HideWindow(true));
    }

    public override void OnShow()
    {
        base.OnShow();
        StageData stage = GameLogic.Singleton.PlayingStageData;
        m_stageText.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        m_targetText.text = Localization.Get("StageTarget" + stage.GetStageType());
        m_stepText.gameObject.SetActive(stage.StepLimit > 0);
        m_stepText.text = stage.StepLimit.ToString();
        GameLogic.Singleton.PauseGame();
        m_showCount++;
        int showCount = m_showCount;
        Timer.AddDelayFunc(ShowTime, () =>
        {
            if (m_showCount == showCount)
            {
                HideWindow(true);
            }
        });
    }

    public override void OnHide()
    {
        base.OnHide();
        GameLogic.Singleton.ResumeGame(true);
    }
}
