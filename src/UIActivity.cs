/*
 * Runs the activity window: a strip of tab buttons, one per opened activity, each switching the
 * board shown beneath to a shared daily-level board, a shared lucky-draw board or an image board
 * cloned for that activity. OnCreate finds the template objects and takes the opened-activity list
 * once; OnShow rebuilds the tabs, reselects the last board and refreshes every level row;
 * OnHideEffectPlayOver destroys cloned boards and resets the selection state. The arrays
 * m_openedActivity, m_activityBoardInited, m_boards and m_btnItems share one index per tab. Boards
 * are built on first selection, and m_isItemFlying blocks closing and level-row clicks while
 * reward items fly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIActivity : UIWindow
{
    private Transform m_btnItem;
    /// <summary>
    /// Board shown for each tab slot, either the shared level or lucky-draw board or a board cloned
    /// in InitCommonBoard; sized in InitList to at least three.
    /// </summary>
    private Transform[] m_boards;
    private List<Transform> m_btnItems = new List<Transform>();
    /// <summary>
    /// Rows of the daily level board, one per day; row 0 comes from the scene and the rest are
    /// cloned in InitLevelBoard.
    /// </summary>
    private Transform[] m_levelItems = new Transform[ActivityManager.MAX_LEVEL];
    private UIButton[] m_luckyDrawGiftBtns;
    private Transform m_luckyDrawGiftTrans;
    private Transform m_board;
    private Transform m_levelBoard;
    private Transform m_luckyDrawBoard;
    private UISprite m_activityArrow;
    /// <summary>
    /// True from a successful reward claim until FlyRewardsEnd runs; while set, the cancel, restart
    /// and get buttons do nothing.
    /// </summary>
    private bool m_isItemFlying;
    /// <summary>
    /// Label that OnUpdate rewrites once a second; set by RefreshLevelItem for a row whose level
    /// can still be played today, otherwise null.
    /// </summary>
    private UILabel m_currentTimeCountDown;
    private Animation anim;
    private UIButton m_luckyDrawBtn;
	private UIButton m_luckyDrawGoldBtn;
    private float m_timeDelta;

	private bool m_isFtue;

    /// <summary>
    /// Whether the board for each opened activity has been built; cleared in OnHideEffectPlayOver
    /// only for cloned boards, which are destroyed there.
    /// </summary>
    private bool[] m_activityBoardInited;
    /// <summary>
    /// Snapshot taken once in OnCreate, so activities opened later are not seen by this window
    /// instance.
    /// </summary>
    private List<ActivityManager.Activity> m_openedActivity;
    // Use this for initialization
    public override void OnCreate()
    {
        base.OnCreate();
		// The shared boards start hidden; ChangeBoard activates only the one that is selected.
		anim = GetChildComponent<Animation>("Anim");
        m_btnItem = mUIObject.transform.FindChild("Body/ActivityList/ActivityBtn");
        m_activityArrow = m_btnItem.transform.parent.FindChild<UISprite>("Arrow");
        m_levelBoard = GetChildComponent<Transform>("LevelBoard");
        m_luckyDrawBoard = GetChildComponent<Transform>("LuckyDrawBoard");
        m_levelBoard.gameObject.SetActive(false);
        m_luckyDrawBoard.gameObject.SetActive(false);
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Closing is ignored mid-flight so FlyRewardsEnd can still clear the flag on a live
            // window.
            if (m_isItemFlying)
            {
                return;
            }
			LoginState.Instance.ClosePopUpWindow(true, false);
        });
        m_board = mUIObject.transform.FindChild("Body/Boards/Board");
        // The init flags are sized to this count, not to the padded count used for m_boards.
        m_openedActivity = ActivityManager.Singleton.GetOpenedActivitiesData();
        m_activityBoardInited = new bool[m_openedActivity.Count];
    }

    public override void OnShow()
    {
        // refresh time count data
        ActivityManager.Singleton.CheckLuckyDrawActivityDate();
        InitList();

        // m_currentBoard starts at 0, so the first show selects the first tab; later shows reopen
        // the tab last chosen.
        ChangeBoard(m_currentBoard);

		FtueProgress progress = FtueManager.Instance.CurrentFtue;
		// Remembered here and read on hide, when the stage-info popup is queued for the map
		// tutorial.
		m_isFtue = progress!=null && progress.ftueType==FtueType.Map && !progress.finished;

		// The animation object is hidden, then after 0.3 seconds rewound and played from its
		// start.
		anim.gameObject.SetActive(false);
		Timer.AddDelayFunc (0.3f, () => {
			anim.gameObject.SetActive (true);
            anim.Rewind();
			anim.Play();
        });
        // Cleared before the rows are refreshed so only a row still in the playable state arms the
        // countdown again.
        m_currentTimeCountDown = null;
        for (int i = 0; i < m_levelItems.Length; ++i)
        {
            RefreshLevelItem(m_levelItems[i], i);
        }
        m_isItemFlying = false;
        base.OnShow();
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        // The activity start check runs only when the finished stage count exactly equals the
        // configured unlock stage.
        if(LocalUser.Current.FinishedStageCount == CapsConfig.Instance.OpenActivityStageNum)
        {
            UILogin.CheckActivityStart();
        }
		if(m_isFtue)
		{
			// The next stage to play is the one after the last finished stage, e.g. 12 finished
			// gives stage 13.
			GlobalVars.CurStageNum = LocalUser.Current.FinishedStageCount + 1;
			GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
		}
        // Starts at 1, so slot 0 keeps its reference.
        for (int i = 1; i < m_boards.Length;++i )
        {
            if (m_boards[i] != null)
            {
                // Shared boards are only hidden and keep their built state; cloned common boards
                // are destroyed and their flags cleared so the next selection clones them again.
                if(m_boards[i] == m_levelBoard || m_boards[i] == m_luckyDrawBoard)
                {
                    m_boards[i].gameObject.SetActive(false);
                }
                else
                {
                    m_activityBoardInited[i] = false;
                    Object.Destroy(m_boards[i].gameObject);
                }
            }
            m_boards[i] = null;
        }
        if(m_luckyDrawGiftTrans != null)
        {
            m_luckyDrawGiftTrans.gameObject.SetActive(false);
        }
        // -1 means no gift popup is open.
        m_currentShowLuckyDrawGift = -1;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_currentTimeCountDown != null)
        {
            m_timeDelta += Time.deltaTime;
            // Once more than a second has passed the label is refreshed and only whole seconds are
            // removed, e.g. 1.25 refreshes and leaves 0.25.
            if (m_timeDelta > 1.0f)
            {
                m_currentTimeCountDown.text = ActivityManager.Singleton.GetLevelTimeRest();
                int v = (int)m_timeDelta;
                m_timeDelta -= v;
            }
        }
    }

    /// <summary>
    /// Index of the selected tab; kept across hide and show.
    /// </summary>
    private int m_currentBoard;

    private void InitList()
    {
        // init btn list
        int count = m_openedActivity.Count;
        // at least 3 items
        if (count < 3)
        {
            // With fewer than three activities the strip is padded with empty slots, e.g. one
            // activity gives three buttons, two of them showing only EmptyImg.
            count = 3;
        }
        m_boards = new Transform[count];
        // Slot 0 starts as the level board; ChangeBoard reassigns slots as they are chosen.
        m_boards[0] = GetChildComponent<Transform>("LevelBoard");

        for (int i = 0; i < count;++i )
        {
            InitBtnListItem(i);
        }
        // Pooled buttons left from an earlier, longer list are hidden rather than destroyed.
        for (int i = count; i < m_btnItems.Count; ++i)
        {
            m_btnItems[i].gameObject.SetActive(false);
        }
    }

    private Transform GetBtnTrans(int index)
    {
        // Grows the pool by cloning the template until the index exists; clones are named from 1,
        // so index 0 becomes ActivityBtn1.
        while (m_btnItems.Count <= index)
        {
            int cur = m_btnItems.Count;
            GameObject obj = (GameObject)Object.Instantiate(m_btnItem.gameObject);
            obj.transform.parent = m_btnItem.parent;
            obj.transform.localScale = Vector3.one;
            obj.name = "ActivityBtn" + (cur + 1);
            m_btnItems.Add(obj.transform);
        }
        return m_btnItems[index];
    }

    private void InitBtnListItem(int index)
    {
        Transform trans = GetBtnTrans(index);
        UIButton btn = trans.GetComponent<UIButton>();
        UISprite sprite = trans.FindChild<UISprite>("BtnSprite");
        UITexture netTexture = trans.FindChild<UITexture>("BtnTexture");
		UISprite emptySprite = trans.FindChild<UISprite> ("EmptyImg");

        trans.gameObject.SetActive(true);
        // Tabs are spaced 130 units to the right of the template, e.g. index 2 sits at template x
        // + 260.
        trans.localPosition = new Vector3(m_btnItem.localPosition.x + 130 * index, 0);
        netTexture.gameObject.SetActive(true);
        sprite.gameObject.SetActive(true);
		emptySprite.gameObject.SetActive (true);
        btn.defaultColor = Color.white;
        // Padding slots keep only EmptyImg and get no click handler.
        if (index >= m_openedActivity.Count)
        {
            netTexture.gameObject.SetActive(false);
            sprite.gameObject.SetActive(false);
            return;
        }
        var data = m_openedActivity[index];

        if(data.iconType == ActivityManager.IconType.SPRITE)
        {
            netTexture.gameObject.SetActive(false);
			emptySprite.gameObject.SetActive (false);
            sprite.spriteName = data.iconPath;
            btn.tweenTarget = sprite.gameObject;
        }
        else
        {
            btn.tweenTarget = netTexture.gameObject;
            sprite.gameObject.SetActive(false);
            netTexture.gameObject.SetActive(false);
            NetResourceManager.Singleton.LoadNetImage(netTexture, data.iconPath, () =>
                {
                    netTexture.gameObject.SetActive(true);
					emptySprite.gameObject.SetActive (false);
                });
        }

        UIToolkits.AddChildComponentMouseClick(btn.gameObject, () =>
            {
                // Guards against clicks on padding slots, which have no activity data.
                if (index < m_openedActivity.Count)
                {
                    ChangeBoard(index);
                }
            });
        // A closed activity's tab is both shown disabled and stops reacting.
        btn.isEnabled = data.isOpen;
        btn.enabled = data.isOpen;
    }


    private void ChangeBoard(int board)
    {
        if (board < 0 || board >= m_boards.Length)
        {
            return;
        }
        // The level activity always uses the one shared level board, whose rows are built only on
        // first selection.
        if (m_openedActivity[board].type == ActivityManager.ActivityType.LEVEL)
        {
            m_boards[board] = m_levelBoard;
            if (!m_activityBoardInited[board])
            {
                InitLevelBoard();
                m_activityBoardInited[board] = true;
            }
        }
        else if (m_openedActivity[board].type == ActivityManager.ActivityType.LUCKY_DRAW
            && !ActivityManager.Singleton.IsTimeActivityPreshow(m_openedActivity[board].id))
        {
            m_boards[board] = m_luckyDrawBoard;
            // Unlike the other boards, the lucky-draw board is filled again on every selection so
            // its dates and counts are current.
            InitLuckyDrawBoard(m_openedActivity[board].id);
            if (!m_activityBoardInited[board])
            {
                m_activityBoardInited[board] = true;
            }
        }
        else
        {
            // init common board
            if (!m_activityBoardInited[board])
            {
                InitCommonBoard(board);
                m_activityBoardInited[board] = true;
            }
        }

        // hide other boards
        for (int i = 0; i < m_boards.Length; ++i)
        {
            if (m_boards[i] != null)
            {
                m_boards[i].gameObject.SetActive(false);
            }
        }
        // show this board
        m_boards[board].gameObject.SetActive(true);
        // The arrow sits under the selected tab, which is drawn at full scale while the others
        // shrink to 0.8.
        m_activityArrow.transform.LocalPositionX(m_btnItems[board].localPosition.x);

        for (int i = 0; i < m_btnItems.Count;++i )
        {
            if (i == board)
            {
                m_btnItems[i].localScale = Vector3.one;
            }
            else
            {
                m_btnItems[i].localScale = Vector3.one * 0.8f;
            }
        }

        m_currentBoard = board;

        // Selecting a tab clears its new state, and the badges are recomputed straight after.
        ActivityManager.Singleton.SetActivityNotNew(m_openedActivity[board].id);
        RefreshActivityNewState();
    }

    private void InitLevelBoard()
    {
        m_levelItems[0] = mUIObject.transform.FindChild("Body/LevelBoard/List/ActivityLevelItem1");
        for (int i = 0; i < ActivityManager.MAX_LEVEL; ++i)
        {
            // Copied because a for-loop variable is shared by all closures; without the copy every
            // button would use the final value of i.
            int index = i;
            if (i != 0)
            {
                GameObject obj = (GameObject)Object.Instantiate(m_levelItems[0].gameObject);
                obj.transform.parent = m_levelItems[0].parent;
                // Each cloned row sits 75 units below the one before, e.g. row 3 at row 0's y
                // minus 225.
                obj.transform.localPosition = new Vector3(0, m_levelItems[0].localPosition.y - 75 * i);
                obj.transform.localScale = Vector3.one;
                obj.name = "ActivityLevelItem" + (i + 1);
                m_levelItems[i] = obj.transform;
            }
            UIToolkits.AddChildComponentMouseClick(m_levelItems[i], "RestartBtn", () =>
                {
                    OnRestartClick(index);
                });
            UIToolkits.AddChildComponentMouseClick(m_levelItems[i], "GetBtn", () =>
                {
                    OnGetClick(index);
                });
        }
    }

    private void InitLuckyDrawBoard(int id)
    {
        var data = ActivityManager.Singleton.GetActivityData(id);
        UILabel timeLabel = m_luckyDrawBoard.FindChild<UILabel>("DateTxt");
        string str = Localization.Get("UIActivityLuckyDrawHint");
        var start = data.timeParam.startDate;
        var end = data.timeParam.endDate;
        var timeData = ActivityManager.Singleton.GetLuckyDrawGiftData();
        // Fills the hint with start month and day, end month and day, and the thresholds of the
        // three gifts, so the gift data needs at least three entries.
        str = string.Format(str, start.Month, start.Day, end.Month, end.Day, timeData[0].time, timeData[1].time, timeData[2].time);
        timeLabel.text = str;
        m_luckyDrawGiftBtns = new UIButton[3];
        m_luckyDrawGiftTrans = m_luckyDrawBoard.FindChild("GiftTrans");
        // Any open gift popup is closed whenever the board is filled.
        m_luckyDrawGiftTrans.gameObject.SetActive(false);
        m_currentShowLuckyDrawGift = -1;
        for (int i = 0; i < 3; ++i )
        {
            m_luckyDrawGiftBtns[i] = m_luckyDrawBoard.FindChild<UIButton>("Gift" + (i + 1));
            // Copied so each gift button's closure keeps its own index.
            int index = i;
            UIToolkits.AddChildComponentMouseClick(m_luckyDrawGiftBtns[i].gameObject, () =>
                {
                    OnGiftBtnClick(index);
                });
        }
        m_luckyDrawBtn = m_luckyDrawBoard.FindChild<UIButton>("LuckyDrawBtn");
        // The free and gold draw buttons share one handler; which of them is visible is decided in
        // RefreshLukyDrawBoard.
        UIToolkits.AddChildComponentMouseClick(m_luckyDrawBtn.gameObject, OnLuckyDrawBtn);
		m_luckyDrawGoldBtn = m_luckyDrawBoard.FindChild<UIButton> ("LuckyDrawGoldBtn");
		UIToolkits.AddChildComponentMouseClick (m_luckyDrawGoldBtn.gameObject, OnLuckyDrawBtn);
        RefreshLukyDrawBoard();
    }

    private void InitCommonBoard(int index)
    {
        // The clone is placed over the template and named from 1, e.g. index 0 becomes Board1.
        GameObject obj = (GameObject)Object.Instantiate(m_board.gameObject);
        obj.transform.parent = m_board.parent;
        obj.transform.localPosition = m_board.transform.localPosition;
        obj.transform.localScale = Vector3.one;
        obj.name = "Board" + (index + 1);
        m_boards[index] = obj.transform;

        // show image
        var data = m_openedActivity[index];

        string path = data.imgPath;
        if(ActivityManager.Singleton.IsTimeActivityPreshow(data.id))
        {
            // While an activity is in preshow, its preshow image replaces the normal one.
            path = data.preshowParam.preshowImgPath;
        }

        UITexture tex = m_boards[index].FindChild<UITexture>("Texture");
        // The prefix picks the source and is stripped before loading, e.g. "local:img/a.png" loads
        // img/a.png from streaming assets; a path with neither prefix loads nothing.
        if(path.StartsWith("net:"))
        {
            NetResourceManager.Singleton.LoadNetImage(tex, path.Substring(4, path.Length - 4), null);
        }
        if (path.StartsWith("local:"))
        {
            // The coroutine runs on BaseApplication.BaseSingleton rather than on this window.
            BaseApplication.BaseSingleton.StartCoroutine(LoadImage(tex, path.Substring(6, path.Length - 6)));
        }
    }

    IEnumerator LoadImage(UITexture tex, string path)
    {
        string url = Match3Application.GetStreamingAssetsPath() + "/" + path;
        WWW www = new WWW(url);
        // Waits for the request to finish before the texture is read, then disposes the request.
        yield return www;
        tex.mainTexture = www.texture;
        www.Dispose();
        yield return 0;
    }

    private void RefreshLevelItem(Transform trans, int index)
    {
        UILabel label = trans.FindChild<UILabel>("DayTxt");
        Transform open = trans.FindChild("Open");
        Transform notOpen = trans.FindChild("NotOpen");
        UISprite sprite = trans.FindChild<UISprite>("BG");
        UISprite restartMaskSprite = trans.FindChild<UISprite>("RestartMaskImg");
        // The restart mask is hidden on each refresh and shown again only in the restart state.
        restartMaskSprite.gameObject.SetActive(false);

        label.text = string.Format(Localization.Get("TextSignDay"), (index + 1));
        int day = index + 1;
        int currentDay = ActivityManager.Singleton.GetLevelCurrentDay();
        var data = ActivityManager.Singleton.GetLevelData(index + 1);
        // Days up to the current day show their open content, e.g. with current day 3 the row for
        // index 4 is day 5 and shows NotOpen.
        if(day <= currentDay)
        {
            open.gameObject.SetActive(true);
            notOpen.gameObject.SetActive(false);
            UIButton restartBtn = open.FindChild<UIButton>("RestartBtn");
            UIButton getButton = open.FindChild<UIButton>("GetBtn");
            UISprite finishImg = open.FindChild<UISprite>("FinishImg");
            UILabel restTime = open.FindChild<UILabel>("RestTime");
            Transform rewardTrans = open.FindChild("Reward");

            restartBtn.gameObject.SetActive(false);
            getButton.gameObject.SetActive(false);
            finishImg.gameObject.SetActive(false);
            restTime.gameObject.SetActive(false);
            rewardTrans.gameObject.SetActive(!data.hasGot);
            rewardTrans.localScale = Vector3.one;

            // States are tested in order: claimed, claimable, still playable today, otherwise
            // missed and restartable for gold.
            if (data.hasGot)
            {
                finishImg.gameObject.SetActive(true);
                sprite.spriteName = "ActivityBgPassed";
            }
            else if (ActivityManager.Singleton.CanGetRewardByDay(day))
            {
                getButton.gameObject.SetActive(true);
                sprite.spriteName = "ActivityBgActive";
                // The reward icons shrink while the get button is shown beside them.
                rewardTrans.localScale = new Vector3(0.8f, 0.8f);
            }
            else if (ActivityManager.Singleton.IsLevelAvailabelByDay(day))
            {
                restTime.gameObject.SetActive(true);
                restTime.text = ActivityManager.Singleton.GetLevelTimeRest();
                // If more than one row reaches this branch, the last one refreshed owns the
                // countdown.
                m_currentTimeCountDown = restTime;
                m_timeDelta = 0;
                sprite.spriteName = "ActivityBgActive";
            }
            else
            {
                restartBtn.gameObject.SetActive(true);
                restartMaskSprite.gameObject.SetActive(true);
                NumberDrawer drawer = restartBtn.transform.FindChild<NumberDrawer>("RestartGoldNum");
                drawer.SetNumberRapid(data.restartGold);
                sprite.spriteName = "ActivityBgNotOpen";
            }

            UISprite rewardSprite1 = open.FindChild<UISprite>("Reward/Reward1");
            UISprite rewardSprite2 = open.FindChild<UISprite>("Reward/Reward2");
            RefreshReward(rewardSprite1, data.rewards.Items, 0);
            RefreshReward(rewardSprite2, data.rewards.Items, 1);

            UILabel desLabel = open.FindChild<UILabel>("DesTxt");
            // The description key ends in the day number, e.g. LevelActivityDes2 for index 1.
            desLabel.text = Localization.Get("LevelActivityDes" + day);
        }
        else
        {
            open.gameObject.SetActive(false);
            notOpen.gameObject.SetActive(true);
            sprite.spriteName = "ActivityBgNotOpen";
        }
    }

    private void RefreshReward(UISprite sprite, List<GameRewards.RewardValue> rewards, int index)
    {
        // An index past the end hides the sprite; this method never reactivates it, so
        // OnGiftBtnClick activates its items itself.
        if (rewards.Count > index)
        {
            if (rewards[index].Type == GameRewardType.Gold)
            {
                sprite.spriteName = "Coin";
            }
			else if(rewards[index].Type == GameRewardType.PetPoint)
			{
				sprite.spriteName = "BigPetPoint";
			}
			else
			{
				// Other rewards use their item id as the sprite name.
				sprite.spriteName = rewards[index].ItemId.ToString ();
			}
            Transform limitImg = sprite.transform.FindChild("LimitTimeImg");
            if (limitImg != null)
            {
                // The limit badge shows only for rewards with a positive time limit.
                limitImg.gameObject.SetActive(rewards[index].TimeLimit > 0);
            }
            UILabel countLabel = sprite.transform.FindChild<UILabel>("CountLabel");
            if (countLabel != null)
            {
                countLabel.text = "x" + rewards[index].Value.ToString();
            }
        }
        else
        {
            sprite.gameObject.SetActive(false);
        }
    }

    private int m_currentShowLuckyDrawGift;

    public void RefreshLukyDrawBoard()
    {
        UISprite bgSprite = m_luckyDrawBoard.FindChild<UISprite>("ProgressImg");
        UILabel progressLabel = m_luckyDrawBoard.FindChild<UILabel>("ProgressTxt");
        int total = ActivityManager.Singleton.GetLuckyDrawTotalProgress();
        int currentProgress = ActivityManager.Singleton.LuckyDrawTimes;
        // The bar is capped at full, e.g. 7 of 10 fills 0.7 and 12 of 10 fills 1, while the label
        // still shows 12/10.
        bgSprite.fillAmount = currentProgress <= total ? (float)currentProgress / (float)total : 1;
        progressLabel.text = string.Format("{0}/{1}", currentProgress, total);
        for (int i = 0; i < 3; ++i )
        {
            Transform getImg = m_luckyDrawGiftBtns[i].transform.FindChild("GetImg");
            // GetImg marks claimed gifts, and the rotation and position tweens run only on gifts
            // that can be claimed now.
            getImg.gameObject.SetActive(ActivityManager.Singleton.IsLukyDrawGiftGet(i));
            TweenRotation tr = m_luckyDrawGiftBtns[i].GetComponent<TweenRotation>();
            TweenPosition tp = m_luckyDrawGiftBtns[i].GetComponent<TweenPosition>();
            bool canGet = ActivityManager.Singleton.CanGetLuckyDrawGift(i);
            tr.enabled = canGet;
            tp.enabled = canGet;
        }
        UILabel luckyDrawChanceLabel = m_luckyDrawBoard.FindChild<UILabel>("ChanceTxt");
        luckyDrawChanceLabel.text = ActivityManager.Singleton.LuckyDrawFreeChance.ToString();
        UILabel helpCountLabel = m_luckyDrawBoard.FindChild<UILabel>("AskFriendTxt");
        helpCountLabel.text = string.Format(Localization.Get("UIActivityLuckyDrawFriend"), ActivityManager.Singleton.LuckyDrawFriendHelpCount);
		// A free chance shows the free button and its count; otherwise the gold button shows the
		// cost for the next paid draw.
		if (ActivityManager.Singleton.LuckyDrawFreeChance > 0) {
			m_luckyDrawBtn.gameObject.SetActive (true);
			m_luckyDrawGoldBtn.gameObject.SetActive (false);
			luckyDrawChanceLabel.gameObject.SetActive(true);
		} else {
			m_luckyDrawBtn.gameObject.SetActive (false);
			m_luckyDrawGoldBtn.gameObject.SetActive (true);
			luckyDrawChanceLabel.gameObject.SetActive(false);
			NumberDrawer drawer = m_luckyDrawGoldBtn.transform.FindChild<NumberDrawer> ("Gold");
			int paidTimes = ActivityManager.Singleton.LukyDrawPayedTimes;
			// The price is indexed by draws already paid and stays at the last entry after that,
			// e.g. with three prices and five paid draws it uses the third.
			if (paidTimes < CustomConfig.LukyDrawGold.Length) {
				drawer.SetNumberRapid (CustomConfig.LukyDrawGold [paidTimes]);
			} else {
				drawer.SetNumberRapid (CustomConfig.LukyDrawGold [CustomConfig.LukyDrawGold.Length - 1]);
			}
			UILabel discountLabel = m_luckyDrawGoldBtn.transform.FindChild<UILabel> ("DiscountTxt");
			// Discounts come from a comma-separated localized string; the label shows only while
			// the paid count still has an entry.
			string[] discounts = Localization.Get ("UIActivityLuckyDrawDiscount").Split (new string[]{ "," }, System.StringSplitOptions.RemoveEmptyEntries);
			if (paidTimes < discounts.Length) {
				discountLabel.gameObject.SetActive (true);
				discountLabel.text = discounts [paidTimes];
			} else {
				discountLabel.gameObject.SetActive (false);
			}
		}
    }

    public void RefreshActivityNewState()
    {
        for(int i = 0; i < m_openedActivity.Count;++i)
        {
            // Assumes m_btnItems has an entry for every opened activity, which InitList ensures.
            Transform newImgTran = m_btnItems[i].transform.FindChild("NewImg");
            newImgTran.gameObject.SetActive(ActivityManager.Singleton.IsNewActivity(m_openedActivity[i].id));
            if (!newImgTran.gameObject.activeSelf)
            {
                UILabel timeCountLabel = m_btnItems[i].transform.FindChild<UILabel>("TimeCount");
                // When the new badge is hidden, a lucky-draw tab shows its free chance count
                // instead, if there is any.
                timeCountLabel.gameObject.SetActive(m_openedActivity[i].type == ActivityManager.ActivityType.LUCKY_DRAW && ActivityManager.Singleton.LuckyDrawFreeChance > 0);
                if(timeCountLabel.gameObject.activeSelf)
                {
                    timeCountLabel.text = ActivityManager.Singleton.LuckyDrawFreeChance.ToString();
                }
            }
        }
    }

    private void OnRestartClick(int index)
    {
        if (m_isItemFlying)
        {
            return;
        }
        // Row indices are zero-based while the manager counts days from 1; the row is redrawn only
        // when the restart succeeds.
        if (ActivityManager.Singleton.LevelRestart(index + 1))
        {
            RefreshLevelItem(m_levelItems[index], index);
        }
    }

    private void OnGetClick(int index)
    {
        if (m_isItemFlying)
        {
            return;
        }
        // The reward group is the start point of the fly animation, and FlyRewardsEnd is called
        // when it ends.
        Transform from = m_levelItems[index].FindChild("Open/Reward");
        if (ActivityManager.Singleton.GetLevelReward(index + 1, from,FlyRewardsEnd))
        {
            // The flag is set before the row is redrawn, and only when the claim succeeds.
            m_isItemFlying = true;
            RefreshLevelItem(m_levelItems[index], index);
        }
    }

    private void OnGiftBtnClick(int index)
    {
        // Clicking the gift whose popup is open closes it.
        if(index == m_currentShowLuckyDrawGift)
        {
            m_luckyDrawGiftTrans.gameObject.SetActive(false);
            m_currentShowLuckyDrawGift = -1;
            return;
        }
        // A claimable gift opens the claim window and refreshes the board instead of the popup.
        if(ActivityManager.Singleton.CanGetLuckyDrawGift(index))
        {
            RefreshLukyDrawBoard();
            UIActivityDrawGift.Show(index);
            return;
        }
        m_currentShowLuckyDrawGift = index;
        m_luckyDrawGiftTrans.gameObject.SetActive(true);
        // The popup is moved over the clicked gift and lists up to three of its rewards with the
        // draw count needed.
        m_luckyDrawGiftTrans.LocalPositionX(m_luckyDrawGiftBtns[index].transform.localPosition.x);
        var timeData = ActivityManager.Singleton.GetLuckyDrawGiftData();
        var data = timeData[index];
        var rewards = data.rewards.Items;

        for (int i = 0; i < 3; ++i)
        {
            UISprite sprite = m_luckyDrawGiftTrans.FindChild<UISprite>("Item" + (i + 1));
            if (i < rewards.Count)
            {
                sprite.gameObject.SetActive(true);
                RefreshReward(sprite, rewards, i);
            }
            else
            {
                sprite.gameObject.SetActive(false);
            }
        }
        UILabel timeLabel = m_luckyDrawGiftTrans.FindChild<UILabel>("TimeTxt");
        timeLabel.text = string.Format(Localization.Get("UIActivityLuckyDrawGift"), data.time);
    }

    private void OnLuckyDrawBtn()
    {
        // When the draw fails, the coin store tab opens, with the cart type set first.
        if(ActivityManager.Singleton.LuckyDraw())
        {
            UIWindowManager.Singleton.GetUIWindow<UIActivityDraw>().ShowWindow();
        }
		else
		{
			PaymentManager.GetInstance().CartType = "UIActivity";
			LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
		}
    }

    private void FlyRewardsEnd()
    {
        // Called when the reward fly animation ends; re-enables close and level-row clicks.
        m_isItemFlying = false;
    }
}
