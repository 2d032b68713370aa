/*
 * Failure window whose title reflects GameLogic's fail reason and whose give-up button ends the
 * game through EndGameCannotResort. When UIStageTarget is visible the end is delayed by 0.8
 * seconds and the button is disabled meanwhile, so repeated clicks cannot queue more calls.
 */
using UnityEngine;

public class UIGameEndSpecial : UIWindow
{
    private UILabel m_title;
    private UIButton m_giveUpBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("GiveUpBtn", OnEndGameClicked);
        m_title = GetChildComponent<UILabel>("Title");
        m_giveUpBtn = GetChildComponent<UIButton>("GiveUpBtn");
    }

    public override void OnShow()
    {
        base.OnShow();
        // Re-enabled on every show because a click while UIStageTarget is visible leaves it
        // disabled.
        m_giveUpBtn.isEnabled = true;
        var failReson = GameLogic.Singleton.GetFailReason();
        // Fail reasons other than these two leave the title text as it was last set.
        switch (failReson) 
        { 
            case TGameFailReason.CanNotResort:
                m_title.text = Localization.Get("UICanNotRestore");
                break;

            case TGameFailReason.ScoreNotEnough:
                m_title.text = Localization.Get("UINotEnoughScore");
                break;
        }
    }

    void OnEndGameClicked()
    {
        var stageTarget = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        if (stageTarget.Visible)
        {
            m_giveUpBtn.isEnabled = false;
            Timer.AddDelayFunc(0.8f, () =>
            {
                GameLogic.Singleton.EndGameCannotResort();
            });
        }
        else
        {
            GameLogic.Singleton.EndGameCannotResort();
        }
    }
}
