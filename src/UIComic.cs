/*
 * Plays the introduction comic as a Spine animation and then moves the player into the loading of
 * stage 1. OnShow restarts the animation on track 0 and preloads several game UI prefabs; either
 * the animation's Complete event or the skip button calls Finish. Spine events inside the
 * animation play the sound named by each event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class UIComic : UIWindow
{
    SkeletonAnimation m_animation;
    public override void OnCreate()
    {
        base.OnCreate();

        m_animation = GetChildComponent<SkeletonAnimation>("ComitAnimation");
        m_animation.state.Complete += OnFinish;
        m_animation.state.Event += OnSound;

        AddChildComponentMouseClick("BtSkip", OnSkipBtn);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_animation.enabled = true;
        // Resetting the pose and clearing track 0 makes each showing start the intro from its
        // first frame.
        m_animation.Skeleton.SetToSetupPose();
        m_animation.state.ClearTrack(0);
        m_animation.state.SetAnimation(0, "introduce", false);

        //直接进行临时加载
        ResourceManager.Singleton.BuffUIPrefab("UIGameEndAnim");
        ResourceManager.Singleton.BuffUIPrefab("UIGameBottom");
        ResourceManager.Singleton.BuffUIPrefab("UIBloomingTime");
        ResourceManager.Singleton.BuffUIPrefab("UIGameProgress");
        ResourceManager.Singleton.BuffUIPrefab("UIStageTarget");
        
        GlobalVars.Ads.HideBanner();
    }

    void OnSound(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        // The event's name is passed straight to AudioController as the sound name.
        string eventName = e.Data.name;
        
        AudioController.Play(eventName);
    }

    void OnFinish(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        Finish();
    }

    private void OnSkipBtn()
    {
        GGManager.Log("UIComic OnSkipBtn");        
        if (GameEnviroment.Instance.EnableGA)
        {
            // The stage number is appended with no separator, e.g. stage 1 gives "FTUE:Skip
            // Comic1".
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("FTUE:Skip Comic" + LocalUser.Current.CurStageNum);

        }
        Finish();
    }

    void Finish()
    {
        // Finish marks the comic step done and fades the music over one second; the loading
        // callback closes the popup, destroys this window, sets stage 1 and switches to stage
        // loading.
        m_animation.gameObject.SetActive(false);
        GlobalVars.InvokeStarterStep(StarterStep.FinishComic);
        AudioController.StopMusic(1f);
        UILoading.ShowLoading(() =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            UIWindowManager.Singleton.DestroyWindow(this);
            Match3Application.Singleton.EnterLoading();
            HudManager.Instance.HideAllItem();
            HeartManager.EnterStage();
            GlobalVars.CurStageNum = 1;
            LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();
            BaseApplication.BaseSingleton.ChangeStateNextFrame((int)BaseApplication.GameFlowState.StageLoading);
            GlobalVars.EnterGame();
        });
        // The flow is set to normal play after the loading screen is requested.
        GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    IEnumerator WaitConfigLoading(string id, string url)
    {
        // Polls every half second; the check needs more than 3 seconds, so a download that never
        // finishes ends at the poll near 3.5 seconds. On timeout the finished flag is forced true,
        // and the same stage 1 entry as in Finish follows.
        float startTime = 0;
        startTime = Time.realtimeSinceStartup;
        while (!GlobalVars.DownloadConfigFinished)
        {
            if (Time.realtimeSinceStartup - startTime > 3)
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Wait download config timeout");

                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Downloading Config Not Finished");
                //设计一个任务 下载配置超时
                if (GameEnviroment.Instance.EnableTD)
                {
                    TDGAMission.OnBegin("下載配置文件超時");
                    TDGAMission.OnCompleted("下載配置文件超時");
                }
                Debug.Log("Waiting DownloadConfig TimeOut!");
                GlobalVars.DownloadConfigFinished = true;
                break;
            }
            Debug.Log("************** wait configdownloading");
            yield return new WaitForSeconds(0.5f);
        }
        //wait for download config

        HudManager.Instance.HideAllItem();
        HeartManager.EnterStage();
        GlobalVars.CurStageNum = 1;
        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();
        BaseApplication.BaseSingleton.ChangeStateNextFrame((int)BaseApplication.GameFlowState.StageLoading);
        GlobalVars.EnterGame();
    }
}
