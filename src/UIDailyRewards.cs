/*
 * Shows a seven-day sign-in board and lets the player claim the current day's reward. OnCreate
 * clones the first day board into seven positioned boards, wires the OK and Close buttons, and
 * parses the "DailyRewards" text file into m_dailyRewards, indexed by day minus one. OnShow calls
 * Refresh, which asks LocalUser.Current.CanGetDailyReward for the day counter and marks each board
 * as claimed, current or upcoming. Claiming flies the reward from that day's board, stores the
 * claimed day and date in DB, uploads user data and locks both buttons until the window closes.
 * After the hide effect, the stage info window may be queued.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDailyRewards : UIWindow
{
    /// <summary>
    /// One parsed line of the rewards file: the 1-based day number and its rewards. The window only
    /// draws and reports Items[0].
    /// </summary>
    private struct RewardData
    {
        public int day;
        public GameRewards Rewards;
    }

    private UILabel m_okBtnLabel;
    private UIButton m_okBtn;
    private UIButton m_closeBtn;
    private UISprite m_bg;
    /// <summary>
    /// Both arrays have one slot per day of the seven-day cycle, and slot i is day i+1. The size 7
    /// matches the modulo used in the click handler and in Refresh.
    /// </summary>
    private RewardData[] m_dailyRewards = new RewardData[7];
    private Transform[] m_dailyRewardsTrans = new Transform[7];

    /// <summary>
    /// Callers outside this class set this flag. OnHideEffectPlayOver reads it once, clears it and
    /// may then queue the stage info window.
    /// </summary>
    public static bool isPopStageInfo;

    public UIDailyRewards()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        m_bg = GetChildComponent<UISprite>("BG1");

        // "DayBoard1" is the template. Boards 2 to 7 are clones of it under the same parent, each
        // placed at the local position of the matching "DayBoardTag2" to "DayBoardTag7" marker.
        m_dailyRewardsTrans[0] = GetChildComponent<Transform>("DayBoard1");
        for (int i = 1; i < 7; i++)
        {
            GameObject obj = Instantiate<GameObject>(m_dailyRewardsTrans[0].gameObject);
            obj.transform.parent = m_dailyRewardsTrans[0].parent;

            Transform tag = GetChildComponent<Transform>("DayBoardTag" + (i + 1));

            obj.transform.localPosition = tag.localPosition;
            obj.transform.localScale = Vector3.one;
            obj.name = "DayBoard" + (i + 1);
            m_dailyRewardsTrans[i] = obj.transform;

            // The seventh board (i == 6) gets a wider BoardImg: 140 + 110 = 250 units.
            if(i == 6)
            {
                UISprite sprite = obj.transform.FindChild<UISprite>("BoardImg");
                sprite.width = 140 + 110;
            }
        }

        m_okBtnLabel = GetChildComponent<UILabel>("OKText");
        AddChildComponentMouseClick("OKBtn", delegate()
        {
            // With no network and offline mode off, claiming is blocked. The notice shows for 1.5
            // seconds and the window stays open.
            if(Application.internetReachability == NetworkReachability.NotReachable && !GameEnviroment.Instance.OffLineMode)
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);

                return;
            }

            int day = 0;
            bool canGetReward = LocalUser.Current.CanGetDailyReward(out day);

            // The day counter is wrapped into the seven-slot cycle, so day 9 gives index 2, the
            // third board. Refresh wraps the same way, so the highlighted board and the paid
            // reward match.
            int index = day % 7;
            if (canGetReward)
            {
                HudManager.Instance.SubmitRewards("DailyRewards", "Day" + (index + 1));
                // The reward flies from the claimed board. Its completion callback closes the
                // pop-up, and for Language.kr it also calls FlyDailyRewardBtn on the HUD manager
                // cast to BirzzleHudManager.
                HudManager.Instance.PlayFlyRewards(m_dailyRewards[index].Rewards, m_dailyRewardsTrans[index], delegate()
                    {
                        if (Language.kr == GameEnviroment.Instance.CurLanguage)
                        {
                            ((BirzzleHudManager)HudManager.Instance).FlyDailyRewardBtn();
                        }
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                    }, 0.6f);

                // Only the first reward item is reported to TDGAVirtualCurrency, and only when it
                // is gold and EnableTD is set.
                GameRewards.RewardValue reward = m_dailyRewards[index].Rewards.Items[0];
                if (reward.Type == GameRewardType.Gold && GameEnviroment.Instance.EnableTD)
                {
                    TDGAVirtualCurrency.OnReward(reward.Value.ToInt(), "DailyRewards");
                }

                // The raw, unwrapped day is stored and saved to DB, not the 0–6 index.
                LocalUser.Current.DailyRewardedDay = day;
                GGManager.Log("领取每日奖励");
                GGManager.showAD(5);

                DB.SetInt("DailyRewardedDay", LocalUser.Current.DailyRewardedDay);

                System.DateTime today = GameEnviroment.Instance.OffLineMode ? GlobalVars.TimeNow : GlobalVars.ServerTime;
                // The claim date is packed as a YYMMDD integer: two-digit year Y, month M and day
                // D give Y*10000 + M*100 + D. Local time is used in offline mode and server time
                // otherwise.
                LocalUser.Current.DailyGetRewardDay = today.Year % 100 * 10000 + today.Month * 100 + today.Day;
                DB.SetInt("DailyGetRewardDay", LocalUser.Current.DailyGetRewardDay);
                CloudLoginManager.Instance.UploadUserData();
                // Both buttons stay disabled while the fly animation runs, so a second claim can't
                // start. OnShow re-enables them.
                m_okBtn.isEnabled = false;
                m_closeBtn.isEnabled = false;
            }
            else
            {
                // When nothing can be claimed, Refresh labels the button UIBtnOK, and pressing it
                // just closes the window.
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
            }
        });
        AddChildComponentMouseClick("CloseBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        });


        // File format: lines starting with "//" and empty lines are skipped. Other lines are split
        // on tabs and spaces; the first field is the 1-based day and the second is the reward
        // string for CapsConfig.TranslateStrToRewards. A day outside 1..7 indexes past the array,
        // and a line with one field has no textValues[1]; both throw.
        string rewardsStr = ResourceManager.Singleton.LoadTextFile("DailyRewards");
        if (rewardsStr != string.Empty)
        {
            System.IO.StringReader reader = new System.IO.StringReader(rewardsStr);
            string text = reader.ReadLine();
            while (text != null)
            {
                if (text.StartsWith("//"))
                {
                    text = reader.ReadLine();
                    continue;
                }
                else if (string.IsNullOrEmpty(text))
                {
                    text = reader.ReadLine();
                    continue;
                }

                string[] textValues = text.Split(new string[] { "\t", " " }, System.StringSplitOptions.RemoveEmptyEntries);
                if (textValues.Length > 0)
                {
                    RewardData rData;
                    int day = System.Convert.ToInt32(textValues[0]);
                    rData.day = day;
                    rData.Rewards = CapsConfig.TranslateStrToRewards(textValues[1]);
                    // If two lines give the same day, the later line overwrites the earlier one.
                    m_dailyRewards[day - 1] = rData;

                }

                text = reader.ReadLine();
            }
            reader.Close();
        }
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();

        // For Language.kr the window is destroyed once its hide effect ends; other languages skip
        // this call.
        if (Language.kr == GameEnviroment.Instance.CurLanguage)
        {
            UIWindowManager.Singleton.DestroyWindow(this);
        }

        if (isPopStageInfo)
        {
            isPopStageInfo = false;
            // The stage info window is queued only while unfinished stages remain. It shows the
            // first unfinished stage, so 12 finished stages selects stage 13.
            if (LocalUser.Current.FinishedStageCount < CapsConfig.TotalStageCount)
            {
                GlobalVars.CurStageNum = LocalUser.Current.FinishedStageCount + 1;
                GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            }
        }
    }

    /// <summary>
    /// Sets alpha on each UIWidget that UIToolkits.FindComponents collects under trans. Refresh
    /// uses 0.5 to dim claimed days and 1 for the others.
    /// </summary>
    private void SetRewardsAlpha(Transform trans, float alpha)
    {
        List<UIWidget> widgets = new List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans, widgets);
        for (int i = 0; i < widgets.Count; i++)
        {
            widgets[i].alpha = alpha;
        }
    }

    /// <summary>
    /// Fills one board from a reward value. Gold and pet points use a fixed atlas icon with the
    /// count at x 19. Items use the icon named by GameEnum.GetPurchasedItemName, show RewardBG and
    /// place the count at x 35. Any other type leaves the icon unchanged. LimitTimeImg shows only
    /// when TimeLimit is positive.
    /// </summary>
    public void RefreshReward(Transform trans, GameRewards.RewardValue rewardvalue)
    {
        NumberDrawer label = UIToolkits.FindComponent<NumberDrawer>(trans, "CountLabel");
        UniIcon icon = UIToolkits.FindComponent<UniIcon>(trans, "RewardIcon");

        UISprite reward_bg = trans.FindChild<UISprite>("RewardBG");
        if (reward_bg != null)
        {
            reward_bg.gameObject.SetActive(false);
        }

        if (rewardvalue.Type == GameRewardType.Gold)
        {
            icon.SetIcon("UIBoard:Coin");
            if (label != null)
            {
                label.LocalPositionX(19);
            }
        }
        if (rewardvalue.Type == GameRewardType.PetPoint)
        {
            icon.SetIcon("UIBoard:BigPetPointPet");
            if (label != null)
            {
                label.LocalPositionX(19);
            }
        }
        if (rewardvalue.Type == GameRewardType.Item)
        {
            icon.SetIcon("UISingle:" + GameEnum.GetPurchasedItemName(rewardvalue.ItemId));
            if (reward_bg != null)
            {
                reward_bg.gameObject.SetActive(true);
            }
            if (label != null)
            {
                label.LocalPositionX(35);
            }
        }
        if (label != null)
        {
            label.SetNumberX(rewardvalue.Value);
        }
        trans.FindChild("RewardBoard/LimitTimeImg").gameObject.SetActive(rewardvalue.TimeLimit > 0);
    }

    /// <summary>
    /// Compares each board with the wrapped day. Earlier boards are checked and dimmed; later ones
    /// are full, unchecked and show DayTxt. The current board shows Selected if a reward is
    /// claimable, or is checked and dimmed if not. Example: wrapped day 3 with a reward pending
    /// gives boards 1–3 checked, board 4 selected and 5–7 plain.
    /// </summary>
    private void Refresh()
    {
        int day = 0;
        bool hasReward = LocalUser.Current.CanGetDailyReward(out day);

        day %= 7;
        for (int i = 0; i < 7; i++)
        {
            RefreshReward(m_dailyRewardsTrans[i], m_dailyRewards[i].Rewards.Items[0]);
            UILabel label = UIToolkits.FindComponent<UILabel>(m_dailyRewardsTrans[i], "DayTxt");
            UILabel label1 = UIToolkits.FindComponent<UILabel>(m_dailyRewardsTrans[i], "DayTxtPassed");
            // TextSignDay is a format string whose one placeholder takes the 1-based day.
            // DayTxtPassed gets the same text and is the label shown on past and current boards.
            label.text = string.Format(Localization.Get("TextSignDay"), i + 1);
            label1.text = label.text;

            UISprite select = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Selected");
            Transform award = UIToolkits.FindComponent<Transform>(m_dailyRewardsTrans[i], "RewardBoard");
            if (i < day)
            {
                UISprite check = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                check.gameObject.SetActive(true);
                SetRewardsAlpha(award, 0.5f);
                select.gameObject.SetActive(false);
                label.gameObject.SetActive(false);
                label1.gameObject.SetActive(true);
            }
            else if (i == day)
            {
                if (hasReward)
                {
                    UISprite check = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                    check.gameObject.SetActive(false);
                    SetRewardsAlpha(award, 1);
                    select.gameObject.SetActive(true);
                    label.gameObject.SetActive(false);
                    label1.gameObject.SetActive(true);
                }
                else
                {
                    UISprite check = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                    check.gameObject.SetActive(true);
                    SetRewardsAlpha(award, 0.5f);
                    select.gameObject.SetActive(false);
                    label.gameObject.SetActive(false);
                    label1.gameObject.SetActive(true);
                }

            }
            else if (i > day)
            {
                UISprite check = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                check.gameObject.SetActive(false);
                SetRewardsAlpha(award, 1);
                select.gameObject.SetActive(false);
                label.gameObject.SetActive(true);
                label1.gameObject.SetActive(false);
            }
        }

        // UIBtnSign when a reward is claimable, UIBtnOK otherwise, matching the two branches of
        // the OK click handler.
        if (hasReward)
        {
            m_okBtnLabel.text = Localization.Get("UIBtnSign");
        }
        else
        {
            m_okBtnLabel.text = Localization.Get("UIBtnOK");
        }
    }

    /// <summary>
    /// Refresh runs on every show, so the board reflects the day counter at the moment the window
    /// opens.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        Refresh();
        m_okBtn.isEnabled = true;
        m_closeBtn.isEnabled = true;
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
