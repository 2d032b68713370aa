/*
 * Popup shown when the player has no eggs left. It offers buying eggs through the get-item window,
 * cancelling, or collecting eggs by jumping to the first stage that still has an uncollected egg.
 * The collect path first closes popups; from the challenge screen it then goes back to the map
 * behind a loading screen and queues the stage info. PopStageInfo reads StageEggState as two
 * entries per stage.
 */
using UnityEngine;

public class UINoMoreEgg : UIWindow
{
    private UIButton m_collectBtn;

    public override void OnCreate()
    {
        base.OnCreate();

        m_collectBtn = this.GetChildComponent<UIButton>("CollectBtn");

        AddChildComponentMouseClick("BuyBtn", OnBuyClicked);
        AddChildComponentMouseClick("CollectBtn", OnCollectClicked);
        AddChildComponentMouseClick("CancelBtn", OnCancleClick);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Collecting stays enabled only while the finished stage count differs from the total
        // stage count.
        m_collectBtn.isEnabled = LocalUser.Current.FinishedStageCount != CapsConfig.TotalStageCount;
    }

    void OnBuyClicked()
    {
        // UsingItem is set before UIGetItem is popped so that window knows the egg item is the one
        // being bought.
        GlobalVars.UsingItem = PurchasedItem.Item_Egg;
        var window = UIWindowManager.Singleton.GetUIWindow<UIGetItem>();
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(window);
    }
    void OnCollectClicked()
    {
        // Two popups are closed one after the other before the collect flow continues.
        LoginState.Instance.ClosePopUpWindow(true, false);
        LoginState.Instance.ClosePopUpWindow(true, false);

        // From the challenge screen, a loading screen runs first. After a 0.3 second delay, the
        // stage info is queued, the challenge list is hidden, the app returns to the map, the HUD
        // is reset and loading is hidden. ShowMapObj itself runs at once, not inside the callback.
        if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen)
        {
            UILoading.ShowLoading(() =>
            {
                Timer.AddDelayFunc(0.3f, () =>
                {
                    PopStageInfo();
                    UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().HideWindow(true);
                    GlobalVars.BackToMap();
                    HudManager.Instance.SetShowItem(true, true, true, false, true, true, true);
                    UILoading.HideLoading();

                });
            }, 0f);

            MapController.Instance.ShowMapObj();
            return;
        }

        PopStageInfo();
    }

    private void PopStageInfo()
    {
        var arr = LocalUser.Current.StageEggState;
        // Stage i uses entries 2i and 2i+1. For example, i = 2 checks indices 4 and 5; if either
        // is 0, CurStageNum becomes 3 and the loop stops. If no stage matches, nothing is shown.
        for (int i = 0; i < CapsConfig.TotalStageCount; ++i)
        {
            if (arr[i * 2] == 0 || arr[i * 2 + 1] == 0)
            {
                GlobalVars.CurStageNum = i + 1;
                // On the challenge screen the map is not up yet, so the stage info window is
                // queued to pop when the map shows; elsewhere it pops at once.
                if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen)
                {
                    GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
                }
                else
                {
                    LoginState.Instance.PopUpStageInfo();
                }
                break;
            }
        }
    }
    void OnCancleClick()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    public static void Show(int num)
    {
        UINoMoreEgg window = UIWindowManager.Singleton.GetUIWindow<UINoMoreEgg>();
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(window);
    }

}
