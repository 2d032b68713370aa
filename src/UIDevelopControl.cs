/*
 * Developer panel whose buttons rewrite player progress, currencies and settings directly. Each
 * handler reads its own UIInput, converts it with ToInt and writes to LocalUser.Current,
 * GlobalVars, DB or a manager singleton. Several handlers then close the pop-up through
 * LoginState. The FtueOpen button flips GlobalVars.UseFTUE, OnShow sets that button's sprite from
 * the flag, and OnHide starts the map FTUE when it is on. ClearDataBtn asks for confirmation,
 * clears the cloud user, wipes DB and quits.
 */
using System;
using UnityEngine;

public class UIDevelopControl : UIWindow
{
    // Methods
    public UIDevelopControl()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.m_adTrans = base.GetChildComponent<Transform>("AdPanel");
        base.AddChildComponentMouseClick("CancelBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        // Both inputs must be non-empty. The player is set to have finished every stage before the
        // typed one, with the typed stars capped at 3. Example: stage 10 with 5 stars gives index
        // 9, FinishedStageCount 9 and StageAvailableCount 10; stages 1–9 get 3 stars and later
        // stages 0.
        base.AddChildComponentMouseClick("OKBtn4", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("StageTxt1");
            UIInput input2 = base.GetChildComponent<UIInput>("StarNum");
            if (!string.IsNullOrEmpty(input.value))
            {
                if (!string.IsNullOrEmpty(input2.value))
                {
                    int newstar = Math.Min(3, input2.value.ToInt());
                    int index = input.value.ToInt() - 1;
                    // Typing stage 13 or lower (index <= 12) resets GuideRewardLevel to 0.
                    if (index <= 12)
                    {
                        DB.SetInt("GuideRewardLevel", 0);
                    }

                    // The finished count is capped at TotalStageCount. When every stage is
                    // finished, the available count equals the total instead of pointing past the
                    // last stage.
                    LocalUser.Current.FinishedStageCount = Math.Min(CapsConfig.TotalStageCount, index);
                    if (LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
                    {
                        LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount;
                    }
                    else
                    {
                        LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
                    }
                    // index is reused here to hold the stage the map moves to after saving.
                    index = LocalUser.Current.StageAvailableCount;
                    for (int i = 0; i < CapsConfig.TotalStageCount; i++)
                    {
                        if (i < LocalUser.Current.FinishedStageCount)
                        {
                            // Each finished stage gets the same fixed score and the chosen star
                            // count.
                            LocalUser.Current.StageScores[i] = 0x1869f;
                            LocalUser.Current.StageStars[i] = newstar;
                        }
                        else
                        {
                            LocalUser.Current.StageStars[i] = 0;
                            LocalUser.Current.StageStars[i] = 0;
                        }
                    }
                    // The FTUE counts as finished up to the new finished count.
                    LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;

                    DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
                    DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
                    DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
                    DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
                    GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
                    // The cloud user's customer data is cleared before the rewritten progress is
                    // uploaded.
                    CloudLoginManager.Instance.CurrentUser.ClearCustomerData(false);
                    CloudLoginManager.Instance.UploadUserData(null, null);
                    
                    // The map switches to the area holding the available stage before moving to
                    // that stage.
                    int indexMap = MapController.Instance.GetMapAreaIndex(index);
                    ArchivementManager.Instance.RefreshArchivement();
                    MapController.Instance.ChangeMapArea(indexMap, true);
                    MapController.Instance.MoveToStage(index, null);
                    input.value = string.Empty;
                    LoginState.Instance.ClosePopUpWindow(true, false);
                }
            }
        });

        // Jumps to a map area of 40 stages. The typed area is clamped to 1..TotalStageCount/40,
        // then the map moves to the area's first stage; area 3 gives stage (3-1)*40+1 = 81.
        base.AddChildComponentMouseClick("OKBtn1", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("StageTxt");
            if (!string.IsNullOrEmpty(input.value))
            {
                int idx = input.value.ToInt();
                if (idx <= 1)
                    idx = 1;

                int num2 = CapsConfig.TotalStageCount / 40;
                if (num2 < idx)
                    idx = num2;

                MapController.Instance.ChangeMapArea(idx - 1, true);
                MapController.Instance.MoveToStage((idx - 1) * 40 + 1, null);
            }
        });
        // Adds the typed number of coins through PaymentManager, then clears the input.
        base.AddChildComponentMouseClick("OKBtn2", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("GoldTxt");
            if (!string.IsNullOrEmpty(input.value))
            {
                PaymentManager.GetInstance().AddCoins(input.value.ToInt(), true);
                input.value = string.Empty;
            }
        });
        base.AddChildComponentMouseClick("OKBtn3", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("PetPointTxt");
            if (!string.IsNullOrEmpty(input.value))
            {
                PetManager.Singleton.AddPetPoint(input.value.ToInt());
                input.value = string.Empty;
            }
        });
        base.AddChildComponentMouseClick("OKBtn5", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("HardScoreTxt");
            if (!string.IsNullOrEmpty(input.value))
            {
                // HardScore is held as an int on the user but written to DB with SetFloat.
                LocalUser.Current.HardScore = input.value.ToInt();
                DB.SetFloat("HardScore", LocalUser.Current.HardScore);
                PetManager.Singleton.AddPetPoint(input.value.ToInt());
                input.value = string.Empty;
            }
        });
        base.AddChildComponentMouseClick("OKBtn6", delegate
        {
            UIInput input = base.GetChildComponent<UIInput>("AdSpaceTxt");
            if (!string.IsNullOrEmpty(input.value))
            {
                // Sets the full-screen ad interval in GlobalVars only; this handler writes nothing
                // to DB for it.
                GlobalVars.ShowFullScreenADInterval = input.value.ToInt();
                PetManager.Singleton.AddPetPoint(input.value.ToInt());
                input.value = string.Empty;
            }
        });

        // Selects ABTest group 0 with Normal stage mode, saves ABTest and reloads the current
        // stage into GlobalVars.CurStageData.
        base.AddChildComponentMouseClick("TestABtn", delegate
        {
            GlobalVars.ABTest = 0;
            DB.SetInt("ABTest", GlobalVars.ABTest);
            GlobalVars.StageMode = EditStageLoadMode.Normal;
            GlobalVars.CurStageData = StageData.LoadStageData(GlobalVars.CurStageNum);
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // Selects ABTest group 1 with TestB stage mode, saves ABTest and loads the current stage's
        // data before closing.
        base.AddChildComponentMouseClick("TestBBtn", delegate
        {
            GlobalVars.ABTest = 1;
            GlobalVars.StageMode = EditStageLoadMode.TestB;
            DB.SetInt("ABTest", GlobalVars.ABTest);
            StageData.LoadStageData(GlobalVars.CurStageNum);
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // Toggles GlobalVars.UseFTUE and shows the new state through the button sprite. OnHide
        // acts on the flag.
        base.AddChildComponentMouseClick("FtueOpen", delegate
        {
            GlobalVars.UseFTUE = !GlobalVars.UseFTUE;
            if (GlobalVars.UseFTUE)
            {
                UIButton btnFtueOpen = GetChildComponent<UIButton>("FtueOpen");
                if (btnFtueOpen != null)
                {
                    btnFtueOpen.normalSprite = "BtnCheck";
                }
            }
            else
            {
                UIButton btnFtueOpen = GetChildComponent<UIButton>("FtueOpen");
                if (btnFtueOpen != null)
                {
                    btnFtueOpen.normalSprite = "BtnCheckDisable";
                }
            }
        });
        // The typed number is passed as the new goal to MissionManager.ChangeMission.
        AddChildComponentMouseClick("OKBtn7", delegate
        {
            UIInput input = this.GetChildComponent<UIInput>("MissionTxt");
            int missionGoal = input.value.ToInt();
            MissionManager.Instance.ChangeMission(missionGoal);
        });

        // The first callback only closes the panel. The second clears the cloud user; only in its
        // completion callback are all local DB keys deleted, saved and the application quit.
        base.AddChildComponentMouseClick("ClearDataBtn", delegate
        {
            UIMessageBox.ShowConfirm("clear your server progress?", true, delegate
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
            }, delegate
            {
                CloudStore.Instance.CurrentUser.Clear(() =>
                {
                    DB.DeleteAll();
                    DB.Save();
                    Application.Quit();
                }, null);
            }, "Cancel", "OK", "UIMessageTitle");
        });
    }

    /// <summary>
    /// Shows the current UseFTUE state on FtueOpen with the Radio_Open or Radio_Close sprite.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.UseFTUE)
        {
            UIButton btnFtueOpen = GetChildComponent<UIButton>("FtueOpen");
            if (btnFtueOpen != null)
            {
                btnFtueOpen.normalSprite = "Radio_Open";
            }
        }
        else
        {
            UIButton btnFtueOpen = GetChildComponent<UIButton>("FtueOpen");
            if (btnFtueOpen != null)
            {
                btnFtueOpen.normalSprite = "Radio_Close";
            }
        }
    }

    /// <summary>
    /// Hiding the panel while UseFTUE is on starts the map FTUE.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        if (GlobalVars.UseFTUE)
        {
            MapController.Instance.StartMapFtue();
        }
    }

    /// <summary>
    /// Holds the AdPanel transform found in OnCreate.
    /// </summary>
    private Transform m_adTrans;
    private TelviDor.AdPlatform m_currentAdPlatform;
}
