/*
 * A popup shows four map pages, each covering 60 stages split into three 20-stage segments. Each
 * segment shows the player's star total against CustomConfig.MapGuildRewardStars and lets the
 * player claim the segment's reward or jump to its first stage. OnCreate clones the "Map" child
 * into four pages 640 units apart and wraps each page in a nested Map that reports through the
 * OnReward and OnRewardInfo callbacks. OnShow refreshes every page and scrolls to the first page
 * with a claimable gift, or to the current map otherwise. Claim state lives in
 * LocalUser.Current.MapGuildRewardState at index page * 3 + segment, where 1 means claimed.
 */
using GameAnalyticsSDK.Wrapper;
using System;
using UnityEngine;

public class UIBlockerSelector : UIWindow
{
    /// <summary>
    /// Holds the view of one 60-stage page. Show recomputes the star totals per segment, and
    /// OnPointBtn relies on those totals being current.
    /// </summary>
    private class Map
    {
        private UISprite m_bg;
        private UILabel[] m_levels = new UILabel[3];
        private UIButton[] m_points = new UIButton[3];
        private UIButton m_leftBtn;
        private UIButton m_rightBtn;
        private UIButton[] m_pointInfos = new UIButton[3];

        public bool rewardAvailable = false;
        /// <summary>
        /// Star totals per segment, rebuilt by Show. OnPointBtn reads them, so Show must run first.
        /// </summary>
        private int[] stars;

        private int m_mapIndex = 0;
        private Action<Transform, int, int> m_rewardInfoCb;
        private Action<Transform, int> m_rewardCb;

        /// <summary>
        /// The left arrow is hidden on page 0 and the right arrow on page 3. The arrows navigate by
        /// calling LocateTo on the window instance held by UIWindowManager.
        /// </summary>
        public Map(Transform map, int mapIndex, Action<Transform, int> rewardCb, Action<Transform, int, int> rewardInfoCb)
        {
            m_rewardCb = rewardCb;
            m_rewardInfoCb = rewardInfoCb;
            m_mapIndex = mapIndex;
            m_bg = map.FindChild<UISprite>("Bg");
            m_leftBtn = map.FindComponent<UIButton>("LeftBtn");
            m_rightBtn = map.FindComponent<UIButton>("RightBtn");
            if (mapIndex == 0)
                m_leftBtn.gameObject.SetActive(false);
            else
                m_leftBtn.gameObject.SetActive(true);

            if (mapIndex == 3)
                m_rightBtn.gameObject.SetActive(false);
            else
                m_rightBtn.gameObject.SetActive(true);

            m_leftBtn.gameObject.AddChildComponentMouseClick(() =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>().LocateTo(mapIndex - 1);
            });
            m_rightBtn.gameObject.AddChildComponentMouseClick(() =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>().LocateTo(mapIndex + 1);
            });
            for (int i = 0; i < 3; i++)
            {
                m_levels[i] = map.FindChild<UILabel>("Ruler/Level" + (i + 1));
                m_points[i] = map.FindChild<UIButton>("Point" + (i + 1));
                m_pointInfos[i] = m_points[i].transform.FindChild<UIButton>("InfoBtn");

                // Hides a segment whose last stage lies past TotalStageCount. For example, with
                // 100 stages, page 1 segment 2 ends at 60 + 60 = 120, so it is hidden.
                if (m_mapIndex * 60 + (i + 1) * 20 > CapsConfig.TotalStageCount)
                {
                    m_points[i].gameObject.SetActive(false);
                }
                else
                {
                    // The index is copied so each lambda captures its own value. The loop variable
                    // i is one variable shared by all iterations and would be 3 by click time.
                    int index = i;
                    m_points[i].gameObject.AddChildComponentMouseClick(() =>
                    {
                        OnPointBtn(index);
                    });
                    m_pointInfos[i].gameObject.AddChildComponentMouseClick(() =>
                    {
                        OnPointInfoBtn(index);
                    });
                }
            }
        }

        public void Show()
        {
            // The first stage of the page, for example 121 for page 2.
            int baseStage = m_mapIndex * 60 + 1;

            stars = new int[3];
            for (int i = 0; i < 3; i++)
            {
                // Sums the segment's stars from the 0-based StageStars array, where stage j is
                // stored at j - 1. Page 0 segment 1 covers stages 21 to 40. The length check stops
                // at the last recorded stage.
                for (int j = baseStage + i * 20; j < baseStage + (i + 1) * 20 && j <= LocalUser.Current.StageStars.Length; j++)
                {
                    stars[i] += LocalUser.Current.StageStars[j - 1];
                }

                // The info button shows only while the segment's reward is unclaimed (state 0).
                m_pointInfos[i].gameObject.SetActive(LocalUser.Current.MapGuildRewardState[m_mapIndex * 3 + i] == 0);
            }

            m_bg.spriteName = "MapGuildStage" + (m_mapIndex + 1);
            m_bg.MakePixelPerfect();

            // Page 1 uses the Night sprite set and every other page uses Day.
            string period = m_mapIndex == 1 ? "Night" : "Day";
            string redColor = "ff551a";
            string greenColor = "9ef800";



            rewardAvailable = false;
            for (int i = 0; i < 3; i++)
            {
                // Label
                m_levels[i].text = string.Format("{0}-{1}", (baseStage + (i) * 20), baseStage + (i + 1) * 20 - 1);

                // Point
                UILabel text = m_points[i].transform.FindChild<UILabel>("Star");
                UISprite bg = m_points[i].transform.FindChild<UISprite>("BG");
                // The required stars come from a flat array indexed by page * 3 + segment.
                int needStar = CustomConfig.MapGuildRewardStars[m_mapIndex * 3 + i];
                string starColor = (stars[i] < needStar) ? redColor : greenColor;
                // NGUI color markup shows the current total in redColor or greenColor, depending
                // on whether it meets the requirement, followed by the requirement.
                text.text = string.Format("[{0}]{1}[-]/[DDCC00]{2}[-]", starColor, stars[i], needStar);

                if (LocalUser.Current.MapGuildRewardState[m_mapIndex * 3 + i] == 1)
                {
                    m_points[i].normalSprite = "MapGuildPoint" + period + (i + 1);
                }
                else
                {
                    // True once the player has finished at least the segment's first stage. Page 0
                    // segment 1, for example, needs more than 20 finished stages.
                    if (LocalUser.Current.FinishedStageCount > m_mapIndex * 60 + i * 20)
                    {
                        bg.spriteName = "MapGuildStarBar2";
                        m_points[i].normalSprite = "MapGuildGift" + period + (i + 1);
                    }
                    else
                    {
                        bg.spriteName = "MapGuildStarBarInvalid";
                        m_points[i].normalSprite = "MapGuildGift" + period + "Invalid";
                    }
                }

                // Gift
                m_points[i].transform.FindChild<UISprite>("Gift").MakePixelPerfect();
                Animation gift = m_points[i].transform.FindChild<Animation>("Gift");
                // This is the flat segment index, for example 5 for page 1 segment 2, whose first
                // stage is 5 * 20 + 1 = 101.
                int mapIndex = m_mapIndex * 3 + i;
                int baseStageNum = mapIndex * 20 + 1;
                // The gift animates only when three things hold: the stars meet the requirement,
                // the segment has been reached, and the reward is still unclaimed. This is the
                // same test OnPointBtn uses to claim.
                gift.enabled = (stars[i] >= needStar && baseStageNum <= LocalUser.Current.FinishedStageCount && LocalUser.Current.MapGuildRewardState[mapIndex] == 0);
                if (!rewardAvailable)
                {
                    // Once any segment animates, rewardAvailable stays true for the rest of the
                    // loop.
                    rewardAvailable = gift.enabled;
                }
            }
        }

        private void OnPointBtn(int index)
        {
            int mapIndex = m_mapIndex * 3 + index;
            int baseStageNum = mapIndex * 20 + 1;
            // An unreached segment only shows a notice. A reached segment either opens the claim
            // flow, when it is claimable, or closes the popup and moves the map to the segment's
            // first stage.
            if (baseStageNum <= LocalUser.Current.FinishedStageCount)
            {
                if (LocalUser.Current.MapGuildRewardState[mapIndex] == 0 && stars[index] >= CustomConfig.MapGuildRewardStars[mapIndex])
                {
                    m_rewardCb.Invoke(m_points[index].transform, mapIndex);
                }
                else
                {
                    LoginState.Instance.ClosePopUpWindow();
                    MapController.Instance.MoveToStage(baseStageNum);
                }
            }
            else
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("UIBlockerSelectorCantJump"));
            }
        }

        private void OnPointInfoBtn(int index)
        {
            // Passes the page and the segment separately. OnRewardInfo combines them back into the
            // flat index.
            this.m_rewardInfoCb.Invoke(m_points[index].transform, m_mapIndex, index);
        }
    }

    private Transform m_rewardBoard;
    private UISprite m_rewardBg;
    private Transform m_rewardItem;

    private Transform m_openRewardBoard;
    private Transform m_openGiftEffect;
    private Transform m_hand;
    private UIButton m_prizeBtn;
    /// <summary>
    /// Holds -1 until the first reward opens. The prize handler reads it at click time.
    /// </summary>
    private int m_rewardIndex = -1;
    /// <summary>
    /// Keeps the prize click handler from being added more than once.
    /// </summary>
    private bool m_prizeClickAdded = false;

    /// <summary>
    /// A pool of reward item views cloned from m_rewardItem and reused by every OnRewardInfo call.
    /// </summary>
    private System.Collections.Generic.List<Transform> m_rewards = new System.Collections.Generic.List<Transform>();
    private UIButton m_leftBtn;
    private UIButton m_rightBtn;
    private Map[] m_maps = new Map[4];
    /// <summary>
    /// The scroll x for each page, the negative of the 640 * i offset each page gets in OnCreate.
    /// </summary>
    private int[] m_mapAreaPos = new int[]{ 0, -640, -1280, -1920};
    private UIScrollView m_blockerView;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_openRewardBoard = GetChildComponent<Transform>("OpenRewardBoard");
        m_rewardBoard = GetChildComponent<Transform>("RewardBoard");
        m_rewardBg = m_rewardBoard.transform.FindChild<UISprite>("Relation/RewardBg");
        m_rewardItem = m_rewardBoard.transform.FindChild("Relation/Item");
        m_rewardItem.gameObject.SetActive(false);
        m_prizeBtn = m_openRewardBoard.FindChild<UIButton>("PrizeBtn");
        m_openGiftEffect = m_openRewardBoard.FindChild("OpenGift");
        m_hand = m_openRewardBoard.FindChild("Hand");
        m_blockerView = GetChildComponent<UIScrollView>("List");
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn");
        m_rightBtn = GetChildComponent<UIButton>("RightBtn");

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("RewardBg", () =>
        {
            if (m_rewardBoard.gameObject.activeSelf)
                m_rewardBoard.gameObject.SetActive(false);
        });

        Transform m = GetChildComponent<Transform>("Map");
        for (int i = 0; i < m_maps.Length; i++)
        {
            Transform t = m;
            if (i != 0)
            {
                // Page 0 uses the original object. The others are clones placed 640 units further
                // right under the same parent.
                GameObject go = GameObject.Instantiate(m.gameObject) as GameObject;
                go.transform.parent = m.parent;
                go.transform.localPosition = new Vector3(m.localPosition.x + 640 * i, m.localPosition.y);
                go.transform.localScale = Vector3.one;
                t = go.transform;
            }
            m_maps[i] = new Map(t, i, OnReward, OnRewardInfo);
        }
    }

    /// <summary>
    /// Applies the same claim test as Map.Show, without any UI, for page indexes 0 to 2. It returns
    /// true at the first claimable segment.
    /// </summary>
    public static bool Calc()
    {
        for (int i = 0; i < 3; i++)
        {
            int baseStage = i * 60 + 1;
            int[] stars = new int[3];
            for (int j = 0; j < 3; j++)
            {
                for (int k = baseStage + j * 20; k < baseStage + (j + 1) * 20 && k <= LocalUser.Current.StageStars.Length; k++)
                {
                    stars[j] += LocalUser.Current.StageStars[k - 1];
                }
            }
            for (int j = 0; j < 3; j++)
            {
                int needStar = CustomConfig.MapGuildRewardStars[i * 3 + j];
                int mapIndex = i * 3 + j;
                int baseStageNum = mapIndex * 20 + 1;
                if (stars[j] >= needStar && baseStageNum <= LocalUser.Current.FinishedStageCount && LocalUser.Current.MapGuildRewardState[mapIndex] == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void OnShow()
    {
        base.OnShow();

        // Resets the reward overlays every time the popup is shown, before the pages are
        // refreshed.
        m_hand.gameObject.SetActive(false);
        m_prizeBtn.gameObject.SetActive(true);
        m_openGiftEffect.gameObject.SetActive(false);
        m_openRewardBoard.gameObject.SetActive(false);
        m_rewardBoard.gameObject.SetActive(false);

        bool found = false;
        for (int i = 0; i < m_maps.Length; i++)
        {
            m_maps[i].Show();
            // The first page with a claimable gift is chosen, but the loop keeps going so every
            // page still gets Show.
            if (m_maps[i].rewardAvailable && !found)
            {
                LocateTo(i);
                found = true;
            }
        }
        if (!found)
            LocateTo(MapController.Instance.CurrentMapIndex);
    }

    public void LocateTo(int index)
    {
        // ResetPosition runs first. The clip offset is set to the opposite of the x position so
        // the panel's visible area follows the chosen page.
        m_blockerView.ResetPosition();
        m_blockerView.transform.LocalPositionX(m_mapAreaPos[index]);
        m_blockerView.transform.GetComponent<UIPanel>().clipOffset = new Vector2(-m_mapAreaPos[index], 0);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    private void OnReward(Transform relate, int reward_index)
    {
        m_openRewardBoard.gameObject.SetActive(true);
        m_hand.gameObject.SetActive(true);
        // The click handler is added the first time a reward opens and claims the latest opened
        // reward; the claim state is set to 1 and saved only inside the gift bag callback, after
        // the one-second delay.
        m_rewardIndex = reward_index;
        if (m_prizeClickAdded)
            return;
        m_prizeClickAdded = true;
        UIToolkits.AddChildComponentMouseClick(m_prizeBtn.gameObject, delegate()
        {
            // Copied before the delay, so a later change to m_rewardIndex cannot change which
            // reward this click claims.
            int index = m_rewardIndex;
            m_prizeBtn.gameObject.SetActive(false);
            m_openGiftEffect.gameObject.SetActive(true);
            m_hand.gameObject.SetActive(false);

            Timer.AddDelayFunc(1, delegate() {
                UIGetGiftBag.Pop(CustomConfig.MapGuildReward[index], delegate() {
                        LocalUser.Current.MapGuildRewardState[index] = 1;
                        DB.SetIntArray("MapGuildRewardState", LocalUser.Current.MapGuildRewardState);
                    }
                );
            });
        });
    }

    private void OnRewardInfo(Transform relate, int mapIndex, int index)
    {
        // The info board is placed at the world position of the point that was clicked.
        m_rewardBoard.transform.position = relate.position;
        m_rewardBoard.gameObject.SetActive(true);

        System.Collections.Generic.List<GameRewards.RewardValue> rewards = CustomConfig.MapGuildReward[mapIndex * 3 + index].Items;
        int i = 0;
        for (i = 0; i < rewards.Count; i++)
        {
            // The pool grows only when a reward list is longer than any list shown before. New
            // clones go under the template's parent.
            if (i >= m_rewards.Count)
            {
                GameObject go = GameObject.Instantiate(m_rewardItem.gameObject) as GameObject;
                go.transform.parent = m_rewardItem.transform.parent;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                m_rewards.Add(go.transform);
            }

            UISprite itemSprite = m_rewards[i].FindChild<UISprite>("Icon");
            Transform limitTimeImg = m_rewards[i].FindChild("LimitTimeImg");
            NumberDrawer countLabel = m_rewards[i].FindChild<NumberDrawer>("CountLabel");
            // Gold and PetPoint use fixed icons. Every other reward uses its ItemId as the sprite
            // name.
            switch (rewards[i].Type)
            {
                case GameRewardType.Gold:
                    itemSprite.spriteName = "Item_Coin";
                    break;
                case GameRewardType.PetPoint:
                    itemSprite.spriteName = "Item_Pet";
                    break;
                default:
                    itemSprite.spriteName = rewards[i].ItemId.ToString();
                    break;
            }
            limitTimeImg.gameObject.SetActive(rewards[i].TimeLimit > 0);
            countLabel.SetNumberRapid(rewards[i].Value);
            m_rewards[i].gameObject.SetActive(true);
        }
        // Pool items beyond the current reward count are hidden rather than destroyed.
        for (; i < m_rewards.Count; i++)
        {
            m_rewards[i].gameObject.SetActive(false);
        }

        // Up to three items go in one row, spaced 60 apart leftward, with the background 60 * n +
        // 10 wide. Two items, for example, give width 130. With more than three, the first four
        // are laid out in two rows of two on a 130 by 150 background.
        if (rewards.Count <= 3)
        {
            i = 0;
            for (; i < rewards.Count; i++)
            {
                m_rewards[i].transform.localPosition = new Vector3(m_rewardItem.transform.localPosition.x - i * 60, m_rewardItem.transform.localPosition.y);
            }
            m_rewardBg.width = 60 * rewards.Count + 10;
            m_rewardBg.height = 90;
        }
        else
        {
            m_rewardBg.width = 130;
            m_rewardBg.height = 150;
            i = 0;
            for (; i < 2; i++)
            {
                m_rewards[i].transform.localPosition = new Vector3(m_rewardItem.transform.localPosition.x - i * 60, m_rewardItem.transform.localPosition.y);
            }
            i = 2;
            for (; i < 4; i++)
            {
                m_rewards[i].transform.localPosition = new Vector3(m_rewardItem.transform.localPosition.x - (i - 2) * 60, m_rewardItem.transform.localPosition.y + 60);
            }
        }
    }
}
