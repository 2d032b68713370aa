/*
 * Top-of-screen in-game HUD that shows the remaining moves, a score bar with three star markers, a
 * pre-game item button and a level comment button. OnChangeProgress adds to a target score, and
 * OnUpdate eases the shown score toward that target each frame, fills the bar relative to the
 * third star threshold and flies a star effect whenever a threshold is crossed. Reset must run for
 * each level: it places the star markers along the bar, decides whether the pre-game button
 * appears, and schedules its hint animation from per-stage failure counts. Those counts sit in
 * m_levelFail, which is loaded once in OnCreate and saved to DB by RefreshFailTime and
 * OnPreGameClicked.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;
using Spine.Unity;

public class UIGameProgress : UIWindow, IGameProgress
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    private NumberDrawer m_moveStep;
    private NumberDrawer m_scoreDrawer;
    private UISprite m_scoreProgress;
    /// <summary>
    /// One sprite per star, indexed 0 to 2 in the same order as the StarScore thresholds.
    /// </summary>
    private UISprite[] m_starsSprites = new UISprite[3];
    /// <summary>
    /// Fly-to-star tweens, one per star, filled by LoadStarEffect; a null entry makes OnUpdate skip
    /// the flight for that star.
    /// </summary>
    public TweenPosition[] m_getStarEffect = new TweenPosition[3];
    private UnityEngine.Animation m_stepChangeAnim;
    private UnityEngine.Animation m_scoreChangeAnim;

    /// <summary>
    /// m_currentScore is the eased value on screen; m_targetScore is the real total built up by
    /// OnChangeProgress.
    /// </summary>
    private int m_currentScore = 0;
    private int m_targetScore = 0;
    private TweenAlpha m_stepEffect;
    private SkeletonAnimation m_left5StepAnim;
    private UIButton m_debugBtn;
    private UIButton m_preGameItemBtn;
    private UIButton m_levelCommentBtn;
    private TweenPosition m_preGameItemBtnAnim;
    private UnityEngine.Animation m_preGameItemBtnHintAnim;
    /// <summary>
    /// Step count from the previous OnChangeStep; the five-moves warning needs exactly a 6-to-5
    /// change, so it does not replay on later steps.
    /// </summary>
    private int m_lastStep = 0;
    /// <summary>
    /// Makes CheckLevelComment act once per Reset.
    /// </summary>
    private bool m_hasCheckedLevelComment = false;

    private readonly string LEVEL_FAIL_TIME_KEY = "LevelFailTimeForPreGameHint";
    /// <summary>
    /// Failure count per stage number, stored under LEVEL_FAIL_TIME_KEY as flat pairs.
    /// </summary>
    private Dictionary<int, int> m_levelFail = new Dictionary<int, int>();

    public override void OnCreate()
    {
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_scoreProgress = GetChildComponent<UISprite>("ScoreProgress");

        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<UnityEngine.Animation>();
		m_scoreChangeAnim = m_scoreDrawer.GetComponent<UnityEngine.Animation>();

		m_stepEffect = GetChildComponent<TweenAlpha>("StepMask");
        m_stepEffect.gameObject.SetActive(false);
        m_debugBtn = GetChildComponent<UIButton>("EditorBtn");
        m_left5StepAnim = GetChildComponent<SkeletonAnimation>("Left5StepAnim");
        m_preGameItemBtn = GetChildComponent<UIButton>("PreGameItemBtn");
        m_preGameItemBtnAnim = m_preGameItemBtn.GetComponent<TweenPosition>();
        m_preGameItemBtnHintAnim = GetChildComponent<UnityEngine.Animation>("PreGame");
        m_levelCommentBtn = GetChildComponent<UIButton>("LevelCommentBtn");
        // The Spine animation hides its own object when a track completes, through
        // Left5StepAnimEnd.
        m_left5StepAnim.state.Complete += Left5StepAnimEnd;

        AddChildComponentMouseClick("PreGameItemBtn", OnPreGameClicked);
        AddChildComponentMouseClick("LevelCommentBtn", OnLevelCommentClicked);
        AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);

		for (int i = 0; i < 3; i++)
        {
            m_starsSprites[i] = GetChildComponent<UISprite>("Star" + (i + 1));
        }

        LoadStarEffect();
        LoadFailTimeData();

        m_preGameItemBtnHintAnim.enabled = false;
        // StopHintAnim only acts while "pregameitembtn" is playing, so this just makes sure the
        // looping hint is reset.
        StopHintAnim();

        // Shifts the window root 20 units down from where it was laid out.
        mUIObject.transform.localPosition -= new Vector3(0, 20f);
    }

    public override void OnShow()
    {
        base.OnShow();
        // The warning animation starts hidden on every show; only OnChangeStep turns it on.
        m_left5StepAnim.gameObject.SetActive(false);
        if (GlobalVars.DeveloperMode)
        {
            m_debugBtn.gameObject.SetActive(true);
        }
        else
        {
            m_debugBtn.gameObject.SetActive(false);
        }

        RefreshLevelCommentBtnState();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        int iLastScore = m_currentScore;
        // Eases the shown score toward the target by a fraction of the gap each frame; the int
        // cast truncates, so a small gap closes by at least one point per frame.
        int nextScore = (int)Mathf.Lerp(m_currentScore, m_targetScore, Time.deltaTime * 5f);
        // Forces one point of progress when truncation leaves the value stuck, in either
        // direction: current 100, target 102, deltaTime 0.016 gives Lerp 100.16, cast to 100, so
        // this step makes it 101.
        if (nextScore == m_currentScore && m_currentScore != m_targetScore)
            nextScore += Math.Sign(m_targetScore - m_currentScore);
        m_currentScore = nextScore;
        if (iLastScore != m_currentScore)
        {
            // The bar is full at the third star threshold, e.g. 1500 of 3000 fills it halfway.
            m_scoreProgress.fillAmount = (float)m_currentScore / (float)GlobalVars.CurStageData.StarScore[2];

            for (int i = 0; i < 3; ++i)
            {
                // Copied per iteration because the delayed lambda below would otherwise capture
                // the shared loop variable and see its final value.
                int startCount = i;
                // A star fires only when this frame moves the score from below its threshold to at
                // or above it: with thresholds 1000, 2000, 3000, going from 1950 to 2010 triggers
                // only index 1.
                if (iLastScore < GlobalVars.CurStageData.StarScore[i] && m_currentScore >= GlobalVars.CurStageData.StarScore[i])
                {
                    var sprite = m_starsSprites[i];
                    var getStartEffect = m_getStarEffect[i];

                    // do get star effect
                    if (getStartEffect == null)
                        continue;

                    getStartEffect.to = UIToolkits.GetUIObjectScreenPos(m_starsSprites[i].transform, CurCamera);
                    // The tween starts at the board position of the last scoring event, with y
                    // negated and z set to -1, and ends at the star's screen position.
                    getStartEffect.from = new Vector3(GameLogic.Singleton.GetXPos(GameLogic.Singleton.LastGetProgressPos),
                      -GameLogic.Singleton.GetYPos(GameLogic.Singleton.LastGetProgressPos), -1);
                    getStartEffect.gameObject.SetActive(true);
                    getStartEffect.ResetToBeginning();
                    getStartEffect.PlayForward();
                    getStartEffect.GetComponent<TweenScale>().ResetToBeginning();
                    getStartEffect.GetComponent<TweenScale>().PlayForward();

                    // After one second the star is lit: its numbered sound plays, the sprite
                    // switches, any child particles play and the flying effect is hidden.
                    Timer.AddDelayFunc(1.0f, () =>
                    {
                        AudioController.Play("ScoreGetStar" + (startCount + 1));
                        sprite.spriteName = "GameStar";
                        ParticleSystem ps=sprite.GetComponentInChildren<ParticleSystem>();
                        if(ps!=null)
                            ps.Play();
                        getStartEffect.gameObject.SetActive(false);
                    });
                }
            }
        }
    }

    public void Reset()
    {
        m_lastStep = 0;
        m_currentScore = 0;
        m_targetScore = 0;
        m_scoreProgress.fillAmount = 0;

        // The numeric score is only visible in developer mode; players see the bar alone.
        if (GlobalVars.DeveloperMode)
            m_scoreDrawer.gameObject.SetActive(true);
        else
            m_scoreDrawer.gameObject.SetActive(false);

        // Markers are only placed when the top threshold is positive, since it is the divisor.
        // With bar start -100, width 300 and thresholds 1000, 2000, 4000, the stars land at -25,
        // 50 and 200.
        if (GlobalVars.CurStageData.StarScore[2] > 0)
        {
            var ScoreProgressBg = GetChildComponent<Transform>("ScoreProgressBg");
            float ProgressX = ScoreProgressBg.localPosition.x + m_scoreProgress.transform.localPosition.x;
            float Width = m_scoreProgress.width;

            for (int i = 0; i < 3; ++i)
            {
                // Every star goes back to the unlit sprite for the new level.
                m_starsSprites[i].spriteName = "GameStart1";
                m_starsSprites[i].transform.parent.LocalPositionX(ProgressX + GlobalVars.CurStageData.StarScore[i] / (float)GlobalVars.CurStageData.StarScore[2] * Width);
            }
        }

        int[] levelArray = new int[]{
            GameUserItemManager.Instance.GetItem(PurchasedItem.ItemPreGame_PlusStep).ItemData.UnLockStage,
            GameUserItemManager.Instance.GetItem(PurchasedItem.ItemPreGame_AddEatColor).ItemData.UnLockStage,
            GameUserItemManager.Instance.GetItem(PurchasedItem.ItemPreGame_AddBomb).ItemData.UnLockStage
        };

        // The button unlocks with the earliest of the three pre-game items; an unlock stage of 10
        // shows it once 9 stages are finished.
        int minLevel = levelArray[0];

        for (int i = 0; i < levelArray.Length; i++)
        {
            if (minLevel > levelArray[i])
            {
                minLevel = levelArray[i];
            }
        }

        m_preGameItemBtn.gameObject.SetActive(LocalUser.Current.FinishedStageCount >= minLevel - 1);

        if (m_preGameItemBtn.gameObject.activeSelf)
        {
            m_preGameItemBtn.isEnabled = true;
            // Clears the hide callback that OnChangeStep may have set on the reverse play, so this
            // slide-in does not deactivate the button when it ends.
            m_preGameItemBtnAnim.onFinished.Clear();
            m_preGameItemBtnAnim.ResetToBeginning();
            m_preGameItemBtnAnim.PlayForward();
        }

        UIPreGameItem.Reset();

        m_preGameItemBtnHintAnim.enabled = false;

        // A stage failed at least PreGameItemHintLevelFailTime times gets the looping hint; any
        // other stage gets a single play. Both start one second later.
        bool levelFail = m_levelFail.ContainsKey(GlobalVars.CurStageNum) && (m_levelFail[GlobalVars.CurStageNum] >= CustomConfig.PreGameItemHintLevelFailTime);

        if (levelFail)
        {
            Timer.AddDelayFunc(1.0f, () =>
            {
                m_preGameItemBtnHintAnim.enabled = true;
                m_preGameItemBtnHintAnim.Play("pregameitembtn");
            });
        }
        else
        {
            Timer.AddDelayFunc(1.0f, () =>
            {
                m_preGameItemBtnHintAnim.enabled = true;
                m_preGameItemBtnHintAnim.Rewind();
                m_preGameItemBtnHintAnim.Play("pregameitembtn_onece");
            });
        }

        // Lets CheckLevelComment run again for this level; the comment button stays hidden until a
        // comment has been shown.
        m_hasCheckedLevelComment = false;
        m_levelCommentBtn.gameObject.SetActive(false);
    }

    public void CheckLevelComment()
    {
        if (m_hasCheckedLevelComment)
            return;

        m_hasCheckedLevelComment = true;

        // Needs a successful cloud login and open comments; with UseLevelCommmet set, the comment
        // is shown automatically as a non-user press. If login succeeded but UseLevelCommmet is
        // off, nothing changes.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && LevelCommentManager.Singleton.CheckCommentOpen())
        {
            if (GlobalVars.UseLevelCommmet)
            {
                _OnLevelCommentClicked(false);
            }
        }
        else
        {
            m_levelCommentBtn.gameObject.SetActive(false);
        }
    }

    void LoadStarEffect()
    {
        // Runs only while the first slot is empty: it finds "GetStarEffect" beside the cap block
        // and clones it twice as siblings with the same local position and scale.
        if (m_getStarEffect[0] == null)
        {
            var tmp = CapBlock.m_capInstance.parent.FindChild("GetStarEffect").gameObject;
            if (tmp == null)
                return;
            // load 3 gameobject
            m_getStarEffect[0] = tmp.GetComponent<TweenPosition>();
            m_getStarEffect[0].gameObject.SetActive(false);
            for (int i = 1; i < 3; ++i)
            {
                var newObj = GameObject.Instantiate(m_getStarEffect[0].gameObject) as GameObject;
                m_getStarEffect[i] = newObj.GetComponent<TweenPosition>();
                m_getStarEffect[i].gameObject.SetActive(false);
                m_getStarEffect[i].transform.parent = m_getStarEffect[0].transform.parent;
                m_getStarEffect[i].transform.localPosition = m_getStarEffect[0].transform.localPosition;
                m_getStarEffect[i].transform.localScale = m_getStarEffect[0].transform.localScale;
            }
        }
    }
    public Transform GetMoveStepTrans()
    {
        return m_moveStep.transform;
    }

    public void OnChangeProgress(int progress)
    {
        // Only the target moves here; OnUpdate catches the display up over the next frames.
        m_targetScore = progress+ m_targetScore;
        if (GlobalVars.DeveloperMode)
        {
            m_scoreDrawer.SetNumber(m_targetScore, 0.1f);
			m_scoreChangeAnim.Play();
        }
    }

    public void OnChangeStep(int curStep)
    {
        // The warning plays only on the 6-to-5 change outside show time. The skeleton is reset,
        // its track cleared and Update called so the clip starts from its first frame, and the
        // bottom window shows its tip.
        if (curStep <= 5 && !GameLogic.Singleton.IsShowTime && m_lastStep == 6 && curStep == 5)
        {
            m_left5StepAnim.gameObject.SetActive(true);

            m_left5StepAnim.Skeleton.SetToSetupPose();

            m_left5StepAnim.state.ClearTrack(0);
            m_left5StepAnim.state.SetAnimation(0, "board3", false);
            m_left5StepAnim.Update();

            UIGameBottom Window = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();

            Window.ShowTip();
        }

        // Once the pre-game items have no steps left, the button is disabled and slides back; the
        // deactivation waits for that tween to finish.
        if (m_preGameItemBtn.gameObject.activeSelf && m_preGameItemBtn.isEnabled && UIPreGameItem.RestStep() <= 0)
        {
            m_preGameItemBtn.isEnabled = false;
            m_preGameItemBtnAnim.PlayReverse();
            EventDelegate.Set(m_preGameItemBtnAnim.onFinished, ()=>
              {
                m_preGameItemBtn.gameObject.SetActive(false);
              });
        }

        m_moveStep.SetNumberRapid(curStep);
        m_stepChangeAnim.Play();
        // Kept for the next 6-to-5 check.
        m_lastStep = curStep;
    }

    void Left5StepAnimEnd(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        m_left5StepAnim.gameObject.SetActive(false);


    }

    public Transform GetScoreProgressBg()
    {
        return GetChildComponent<Transform>("ScoreProgressBg");
    }

    void OnEditStageClicked()
    {
        // Opens the stage editor and switches the game into edit mode before reactivating blocks.
        UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
        GlobalVars.EditStageMode = true;
        GameLogic.Singleton.SetBlockActive();
    }
    public UIWindow GetUIWindow()
    {
        return this;
    }

    private void OnPreGameClicked()
    {
        // Ignored while the bottom bar's item is shown.
        if (UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().IsItemShown)
        {
            return;
        }

        if (m_levelFail.ContainsKey(GlobalVars.CurStageNum))
        {
            // The count drops to 0 rather than being removed, so a later loss counts again from
            // one.
            m_levelFail[GlobalVars.CurStageNum] = 0;
        }

        SaveFailTimeData();
        StopHintAnim();
        GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPreGameItem>());
        BirzzleHudManager.StatisticsBtnClick("OnPreGameItemBtnClick");
    }

    public void RefreshFailTime(bool isWin)
    {
        // A win removes the stage's entry and saves only if one existed; a loss creates or
        // increments it and always saves. Two losses followed by a third, with a threshold of 3,
        // make the next Reset loop the hint.
        if (isWin)
        {
            if (m_levelFail.ContainsKey(GlobalVars.CurStageNum))
            {
                m_levelFail.Remove(GlobalVars.CurStageNum);
                SaveFailTimeData();
            }
        }
        else
        {
            if (m_levelFail.ContainsKey(GlobalVars.CurStageNum))
            {
                m_levelFail[GlobalVars.CurStageNum]++;
            }
            else
            {
                m_levelFail[GlobalVars.CurStageNum] = 1;
            }

            SaveFailTimeData();
        }
    }

    private void SaveFailTimeData()
    {
        // Flattened as stage, count, stage, count: {5: 2, 12: 1} becomes [5, 2, 12, 1], in
        // dictionary enumeration order.
        int[] sendData = new int[m_levelFail.Count * 2];
        int index = 0;

        foreach (KeyValuePair<int, int> kv in m_levelFail)
        {
            sendData[index] = kv.Key;
            sendData[index + 1] = kv.Value;
            index += 2;
        }

        DB.SetIntArray(LEVEL_FAIL_TIME_KEY, sendData);
    }

    private void LoadFailTimeData()
    {
        if (DB.HasKey(LEVEL_FAIL_TIME_KEY))
        {
            int[] loadData = DB.GetIntArray(LEVEL_FAIL_TIME_KEY);

            // Reads back the pairs written by SaveFailTimeData; a repeated stage keeps its last
            // count.
            for (int i = 0; i < loadData.Length; i += 2)
            {
                m_levelFail[loadData[i]] = loadData[i + 1];
            }
        }
    }

    private void StopHintAnim()
    {
        // When the loop is playing, it is rewound to time 0 and sampled before stopping, so the
        // button rests in its first pose rather than mid-animation.
        if (!m_preGameItemBtnHintAnim.IsPlaying("pregameitembtn"))
        {
            return;
        }

        m_preGameItemBtnHintAnim["pregameitembtn"].time = 0;
        m_preGameItemBtnHintAnim.Sample();
        m_preGameItemBtnHintAnim.Stop();
    }

    public void PlayAddStepAnim(string spriteName, Action cb)
    {
        PlayAddStepAnim(spriteName, cb, this.mUIObject.transform, GetMoveStepTrans(), CurCamera);
    }

	/// <summary>
	/// Shared with the challenge HUD. A start particle plays on fatherTrans, and 0.8 seconds later
	/// a sprite flies from the screen centre (y negated) toward the target's screen position. It
	/// waits a random 0.2 to 0.4 seconds before the attraction starts, and on arrival it runs cb
	/// and plays a particle on toTrans.
	/// </summary>
	public static void PlayAddStepAnim(string spriteName, Action cb, Transform fatherTrans, Transform toTrans, Camera CurCamera)
	{
		Vector2 center = new Vector2(BaseApplication.BaseSingleton.Width / 2, -BaseApplication.BaseSingleton.Height / 2);
		FlyEffectManager.Singleton.AddPartileWithScale("addmovestepbegin", null, 0, BaseApplication.BaseSingleton.Height / 2,
		                                               fatherTrans, 0,1,Vector3.one);	

		Timer.AddDelayFunc(0.8f, () =>
		                   {
			// step fly to movestep
			Vector2 toPos = UIToolkits.GetUIObjectScreenPos(toTrans, CurCamera);
			Vector2 fromPos = center;

			var fa = new FlyAttractor();
			fa.attractor = toPos;
			fa.attractorAcc = 600f;
			fa.gravity = 200f;
			fa.startTime = Time.realtimeSinceStartup;
			fa.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f);
			fa.startSpeed = new Vector2 (-100, -200);
			
			FlyEffectManager.Singleton.AddFlyEffectOnSingleUIWithAttractor(fa, spriteName, fromPos,
			                                                               () =>
			                                                               {
				// 步数加1
				cb();
				FlyEffectManager.Singleton.AddPartileWithScale("addmovestep", null, 0, 0, toTrans, 0,1,Vector3.one);
			}, 1f);
		});
	}

    void OnLevelCommentClicked()
    {
        // Shown as a user press, then the click is sent to each analytics service that is enabled.
        _OnLevelCommentClicked(true);

        if(GameEnviroment.Instance.EnableTD)
        {
            TDGAMission.OnBegin("LevelCommentBtnClickInGame");
        }

        if(GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent ("LevelCommentBtnClickInGame");
        }
    }

    void _OnLevelCommentClicked(bool isUserPress)
    {
        // The button is hidden first; it only comes back through the callback given to ShowCommon,
        // so a null result, a timeout or a non-normal app flow leaves it hidden.
        m_levelCommentBtn.gameObject.SetActive(false);
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
			{
				LevelCommentManager.Singleton.GetLevelComment(GlobalVars.CurStageNum, (CloudCommentData data) =>
				  {
					  if (data != null)
					  {
						  UILevelCommentShow.ShowCommon(data, () =>
						    {
							    m_levelCommentBtn.gameObject.SetActive(true);
								});
					  }
				  }, () =>
				  {
					  // Timeout path: a short notice is shown instead of the comment.
					  InGameNoticeManager.Instance.AddNotice(Localization.Get("ServerTimeOut"), 1.5f);
				  });
			}
    }

    public void RefreshLevelCommentBtnState()
    {
        // Hidden buttons are left alone; a visible one is enabled exactly when UseLevelCommmet is
        // set.
        if (m_levelCommentBtn.gameObject.activeSelf)
        {
            m_levelCommentBtn.isEnabled = GlobalVars.UseLevelCommmet;
        }
    }
}
