/*
 * End-of-game dialog offering five free moves. Accepting plays the add-step animation and, when it
 * finishes, adds the steps, updates the end screen and closes the popup. Refusing ends the game.
 */
using UnityEngine;

public class UIFreeAddStep : UIWindow
{
    private Transform m_dialog;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_dialog = GetChildComponent<Transform>("DialogBoard");
        AddChildComponentMouseClick("RefuseBtn", OnRefuse);
        AddChildComponentMouseClick("AceptBtn", OnAcept);
    }

    void OnAcept()
    {
        // Hidden so the animation shows; OnShow activates it again.
        m_dialog.gameObject.SetActive(false);
        CameraEffectManager.Singleton.EndBlurRapid();
        GameHead.Instance.Progress.PlayAddStepAnim("ItemAfterGame_PlusStep", () => {
            GameLogic.Singleton.AddStep(5);
            // UI更新
            UIGameEnd.UpdateAfterAdd5Step();

            GameState.Instance.ClosePopUpWindow(true, false);
        });
        if(GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GameLogic:AcceptFreeSteps in Level" + GlobalVars.CurStageNum);
        }
    }

    void OnRefuse()
    {
        UIGameEnd.OnEndGameClicked();
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GameLogic:RefuseFreeSteps in Level" + GlobalVars.CurStageNum);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_dialog.gameObject.SetActive(true);

        // Showing the offer records NoMoreMove as the hard score.
        LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);
    }
}
