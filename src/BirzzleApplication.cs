/*
 * Match-3 application that runs a staged start-up and holds back per-frame work until loading
 * ends. Init puts a loading panel, with a tip that changes from run to run, under the NGUI root
 * before the base initialisation runs. OnLoadingSteps then handles numbered steps that load
 * configs, enums and tutorial data in a fixed order. Frame updates are skipped until
 * m_bLoadingFinished is set. After that, fixed updates also tick the tutorial window while it
 * exists. Pause stops music, and resume restarts the track that matches the current app flow.
 */
using System;
using UnityEngine;

public class BirzzleApplication : Match3Application
{
    public Action WpOnceInit;

    public Action DisplayAdvertisement;

    public Action<string, Action> OnGetVerify;
    public BirzzleApplication()
    {
    }

    protected override void DoFixedUpdate()
    {
        // Until loading ends, neither the base fixed update nor the tutorial tick runs.
        if (!this.m_bLoadingFinished)
        {
            return;
        }

        base.DoFixedUpdate();
        // The window is looked up by name first, so FtueUpdate is only called when a UIFTUE window
        // exists.
        if (UIWindowManager.Singleton.GetUIWindow("UIFTUE") != null)
        {
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().FtueUpdate();
        }
    }

    protected override void DoUpdate()
    {
        if (!this.m_bLoadingFinished)
        {
            return;
        }

        base.DoUpdate();
    }

    public override bool CheckLoadingFinished()
    {
        // Completion comes from the static FtueManager check, not from a flag kept in this class.
        return FtueManager.IsLoadingFinished();
    }

    public override void OnLoadingSteps(int step)
    {
        // Base step handling runs before the step-specific loads below, and steps outside 1 to 6
        // add nothing here.
        base.OnLoadingSteps(step);
        if (step == 1)
        {
            new BirzzleNotificationManager();
            CapsConfig.Instance.LoadHardScores();
        }
        else if (step == 2)
        {
            EnumHelper.LoadEnum(typeof(UIGameHeadBoss.BossAnimState));
            EnumHelper.LoadEnum(typeof(UIGameHeadFish.CatAnimState));
            EnumHelper.LoadEnum(typeof(UIGameHeadFruit.BearAnimState));
            GameEnum.Init();
        }
        else if (step == 3)
        {
            CapsConfig.Instance.LoadLevelMap();
        }
        else if (step == 4)
        {
            CapsConfig.Instance.LoadVIPRewardsMap();
            CapsConfig.Instance.LoadPayScores();
        }
        else if (step == 5)
        {
            // FtueManager has to be constructed in step 5 because step 6 reaches it through
            // FtueManager.Instance.
            new FtueManager();
        }
        else if (step == 6)
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }

    }

    public override void EnterLoading()
    {

        base.EnterLoading();
        new BirzzleHudManager();
    }

    public override void OnApplicationPause(bool bPause)
    {
        // Pause events that arrive before initialisation finishes are ignored entirely, including
        // the base handling.
        if (!GlobalVars.InitFinished)
        {
            return;
        }
        base.OnApplicationPause(bPause);
        if (bPause)
        {
            if (GlobalVars.UseMusic)
            {
                AudioController.StopMusic();
            }
        }
        else
        {
            if (GlobalVars.UseMusic)
            {
                // On resume the challenge screen plays ChallengeUI, the three game modes let
                // GameLogic pick its music when it exists, and every other flow plays MapMusic.
                if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen)
                {
                    AudioController.PlayMusic("ChallengeUI");
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    if (GameLogic.Singleton != null) { GameLogic.Singleton.PlayMusic(); }
                }
                else
                {
                    AudioController.PlayMusic("MapMusic");
                }
            }
        }
    }
    public override void Init()
    {
        var uiroot = GameObject.Find("NGUIRootUI");
        string prefabname = "LoadingPanel";
        var uiGameObject = Instantiate(Resources.Load("UIPerfab/" + prefabname)) as GameObject;
        // Local position and scale are reset after parenting so the panel sits at the root's
        // origin at unit scale.
        uiGameObject.transform.parent = uiroot.transform;
        uiGameObject.transform.localPosition = Vector3.zero;
        uiGameObject.transform.localScale = Vector3.one;
        uiGameObject.name = prefabname;
        base.Init();

        UILabel messageLabel = UIToolkits.FindComponent<UILabel>(uiGameObject.transform, "Information");
        UILabel tipDescription = UIToolkits.FindComponent<UILabel>(uiGameObject.transform, "TipText");
        if (tipDescription != null)
        {
            tipDescription.gameObject.SetActive(true);
            // LoadingTimes counts Init runs that find the tip label. With a stored 0 the tip is
            // FirstTimeTip1, then FirstTimeTip2 and FirstTimeTip3. From the fourth run on it is a
            // random SingleTip1 to SingleTip6, because the upper bound 7 of Range is exclusive.
            int times = PlayerPrefs.GetInt("LoadingTimes", 0);
            if (times < 3)
            {
                tipDescription.text = (Localization.Get("LoadingHint") + Localization.Get("FirstTimeTip" + (times + 1)));
            }
            else
            {
                tipDescription.text = (Localization.Get("LoadingHint") + Localization.Get("SingleTip" + UnityEngine.Random.Range(1, 7)));
            }
            UIToolkits.FindComponent<UISprite>(uiGameObject.transform, "TipsBg").gameObject.SetActive(true);
            times++;
            PlayerPrefs.SetInt("LoadingTimes", times);
            tipDescription.gameObject.SetActive(true);
        }

        if (messageLabel != null)
        {
            messageLabel.gameObject.SetActive(false);
        }
        // The SDK quit flag is set only on Android, and only when the named metadata string is
        // present and non-empty.
        if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(GameEnviroment.Instance.GetMetaStringAndroid("LandeTro_Use_SDKEXIT")))
        {
            GameEnviroment.Instance.UseSDKQuit = true;
        }



        // All three start-stage item slots are cleared to None on every Init.
        for (int i = 0; i < 3; i++)
        {
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
    }

}
