/*
 * Implements the popup windows of the tree feature: an intro panel, leaf rebirth and leaf
 * selection dialogs, and a watering flow made of a start dialog, a help panel, a timed tapping
 * mini-game and a result dialog. Each window binds its child widgets in OnCreate and fills them in
 * OnShow. The static Show helpers write the layer and leaf onto the single instance from
 * UIWindowManager before popping it up, so those fields are set before OnShow reads them. Watering
 * runs UITreeWatering, then UITreeWateringOperation, whose OnUpdate hands its bottle counts and
 * collected rewards to UITreeWateringResult, which turns them into a time reduction in
 * TreeManager. Paths that cost coins consume them first and fall back to a no-coin dialog or the
 * coin store when that fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UITreeIntro : UIWindow
{

    public UITreeIntro(): base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // GetComponentsInChildren with true also searches inactive children, so the first UILabel
        // in hierarchy order gets the title even if it starts hidden.
        mUIObject.GetComponentsInChildren<UILabel>(true)[0].text = "介绍";

        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow(true, false));
    }
}

public class UITreeRebirth : UIWindow
{
    /// <summary>
    /// Shows the fixed rebirth price, which is set once in OnCreate because it comes from
    /// CustomConfig and does not depend on the leaf.
    /// </summary>
    NumberDrawer m_goldCost;
    Transform[] m_rewardTrans = new Transform[2];

    /// <summary>
    /// Layer and leaf of the leaf being reborn; Show sets them before the popup so OnShow and
    /// OnRebirth read the right entry.
    /// </summary>
    int m_layer;
    int m_leaf;
    public UITreeRebirth(): base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_goldCost = this.GetChildComponent<NumberDrawer>("GoldCost");
        m_rewardTrans[0] = this.GetChildComponent<Transform>("RewardItem1");
        m_rewardTrans[1] = this.GetChildComponent<Transform>("RewardItem2");

        
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow(true, false));
        AddChildComponentMouseClick("RebirthBtn", OnRebirth);

        m_goldCost.SetNumberRapid(CustomConfig.TreeRebirthCost);
    }

    public override void OnShow()
    {
        base.OnShow();

        // TreeRewards is indexed by layer, then by leaf, and each entry is an array of reward ids;
        // only the first two ids fit into the two slots.
        var rewards = TreeManager.Singleton.TreeRewards[m_layer][m_leaf];
        for (int i = 0; i < rewards.Length && i < m_rewardTrans.Length; ++i)
        {
            m_rewardTrans[i].gameObject.SetActive(true);
            RefreshReward(i, rewards[i]);
        }

        // Hides the unused slots when a leaf has fewer rewards than there are slots. Slots that
        // are used are re-activated in the loop above.
        for (int i = rewards.Length; i < m_rewardTrans.Length; ++i)
        {
            m_rewardTrans[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opening the window through this method and not with PopUpWindow directly is what fills
    /// m_layer and m_leaf for OnShow.
    /// </summary>
    static public void Show(int layer, int leaf)
    {
        UITreeRebirth window = UIWindowManager.Singleton.GetUIWindow<UITreeRebirth>();
        window.m_layer = layer;
        window.m_leaf = leaf;
        LoginState.Instance.PopUpWindow(window);
    }

    /// <summary>
    /// The reward id is 1-based: id 3 reads TreeFunctions[2] and the localization key
    /// "TreeFunctionIntro3".
    /// </summary>
    void RefreshReward(int index, int reward)
    {
        UISprite iconItem = m_rewardTrans[index].FindChild<UISprite>("RewardIcon");
        UISprite iconFunction = m_rewardTrans[index].FindChild<UISprite>("FunctionIcon");
        UILabel intro = m_rewardTrans[index].FindChild<UILabel>("Intro");

        TreeManager.TreeFunction treeFunction = TreeManager.Singleton.TreeFunctions[reward - 1];
        
        SetFunctionIcon(iconItem, iconFunction, treeFunction);

        intro.text = Localization.Get("TreeFunctionIntro" + reward);
    }

    /// <summary>
    /// Item-type functions use the item sprite and every other type uses the function sprite;
    /// exactly one of the two sprites is left active.
    /// </summary>
    static public void SetFunctionIcon(UISprite iconItem, UISprite iconFunction, TreeManager.TreeFunction treeFunction)
    {
        if (treeFunction.type == TreeManager.TreeFunctionType.GetItem || treeFunction.type == TreeManager.TreeFunctionType.TimedItem)
        {
            iconItem.gameObject.SetActive(true);
            iconFunction.gameObject.SetActive(false);
            UITree.SetFunctionIcon(iconItem, treeFunction);
        }
        else
        {
            iconItem.gameObject.SetActive(false);
            iconFunction.gameObject.SetActive(true);
            // This branch passes the visible iconFunction to UITree.SetFunctionIcon.
            UITree.SetFunctionIcon(iconFunction, treeFunction);
        }
    }

    /// <summary>
    /// Coins are consumed before anything else, so the window closes and the leaf is reborn only
    /// after payment succeeds.
    /// </summary>
    void OnRebirth()
    {
        if (PaymentManager.GetInstance().ConsumeCoins(CustomConfig.TreeRebirthCost))
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            // The tree view is refreshed only when TreeManager reports that the rebirth took
            // effect; the coins have been spent either way.
            if (TreeManager.Singleton.RebirthLeaf(m_layer))
            {
                //刷新树界面
                UIWindowManager.Singleton.GetUIWindow<UITree>().Rebirth(m_layer, m_leaf);
            }

            // GA_RECORD: Tree消耗金币
            if (GameEnviroment.Instance.EnableGA)
            {
                // The analytics sink event records the same cost that ConsumeCoins deducted.
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", CustomConfig.TreeRebirthCost, "Tree", "Rebirth");
            }
        }
        else
        {
            // The popup is closed before showing the fallback so the no-coin dialog or store is
            // not stacked on top of this window.
            LoginState.Instance.ClosePopUpWindow(true, false);

            if(GameEnviroment.Instance.CurLanguage == Language.Afrikaans)
            {
                // OnRebirth is passed as the retry callback, so the whole payment path runs again
                // from the start.
                UINoMoreCoin.Show(CustomConfig.TreeRebirthCost, "TreeRebirth", OnRebirth);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }
}

public class UITreeSelectLeaf : UIWindow
{
    /// <summary>
    /// Same two-slot layout as the rebirth window; slots past the number of rewards are hidden in
    /// OnShow.
    /// </summary>
    Transform[] m_rewardTrans = new Transform[2];

    int m_layer;
    int m_leaf;
    /// <summary>
    /// Runs once the hide effect finishes after a successful selection; the close button clears it
    /// so closing without selecting never triggers it.
    /// </summary>
    System.Action m_callback;
    public UITreeSelectLeaf(): base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_rewardTrans[0] = this.GetChildComponent<Transform>("RewardItem1");
        m_rewardTrans[1] = this.GetChildComponent<Transform>("RewardItem2");


        AddChildComponentMouseClick("CloseBtn", () => { m_callback = null; LoginState.Instance.ClosePopUpWindow(true, false); });
        AddChildComponentMouseClick("SelectBtn", OnSelect);
    }

    public override void OnShow()
    {
        base.OnShow();

        var rewards = TreeManager.Singleton.TreeRewards[m_layer][m_leaf];
        for (int i = 0; i < rewards.Length && i < m_rewardTrans.Length; ++i)
        {
            m_rewardTrans[i].gameObject.SetActive(true);
            RefreshReward(i, rewards[i]);
        }

        for (int i = rewards.Length; i < m_rewardTrans.Length; ++i)
        {
            m_rewardTrans[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The callback runs here and not in OnSelect so the caller acts only after the closing
    /// animation ends, and it is cleared so a later hide does not repeat it.
    /// </summary>
    public override void  OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        if(m_callback != null)
        {
            m_callback();
        }
        m_callback = null;
    }
    static public void Show(int layer, int leaf, System.Action callback)
    {
        UITreeSelectLeaf window = UIWindowManager.Singleton.GetUIWindow<UITreeSelectLeaf>();
        window.m_layer = layer;
        window.m_leaf = leaf;
        window.m_callback = callback;
        LoginState.Instance.PopUpWindow(window);
    }

    void RefreshReward(int index, int reward)
    {
        UISprite iconItem = m_rewardTrans[index].FindChild<UISprite>("RewardIcon");
        UISprite iconFunction = m_rewardTrans[index].FindChild<UISprite>("FunctionIcon");
        UILabel intro = m_rewardTrans[index].FindChild<UILabel>("Intro");
        
        TreeManager.TreeFunction treeFunction = TreeManager.Singleton.TreeFunctions[reward - 1];

        // Reuses the rebirth window's icon logic so both dialogs show a function the same way.
        UITreeRebirth.SetFunctionIcon(iconItem, iconFunction, treeFunction);
        
        intro.text = Localization.Get("TreeFunctionIntro" + reward);
    }

    void OnSelect()
    {
        // When SelectLeaf returns false the window stays open and the callback stays pending.
        if (TreeManager.Singleton.SelectLeaf(m_leaf))
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        }
    }
}

/// <summary>
/// Start dialog for watering, offering either a free attempt or one paid with coins.
/// </summary>
public class UITreeWatering : UIWindow
{
    UIButton  m_startBtn;
    UIButton  m_startGoldBtn;
    UILabel m_freeNum;
    NumberDrawer m_goldNum;

    public UITreeWatering(): base()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_startBtn = this.GetChildComponent<UIButton>("StartBtn");
        m_startGoldBtn = this.GetChildComponent<UIButton>("StartGoldBtn");
        m_freeNum = this.GetChildComponent<UILabel>("FreeNum");
        m_goldNum = this.GetChildComponent<NumberDrawer>("GoldCost");


        AddChildComponentMouseClick("StartGoldBtn", OnStartGoldBtn);
        AddChildComponentMouseClick("StartBtn", OnStartBtn);
        AddChildComponentMouseClick("DetailBtn", () => LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UITreeWateringIntro>()));
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow(true, false));
    }

    public override void OnShow()
    {
        base.OnShow();

        // Only one of the two start buttons is visible: the free button with the remaining count,
        // or the gold button with the price.
        if (TreeManager.Singleton.FreeWateringCount > 0)
        {
            m_startBtn.gameObject.SetActive(true);
            m_startGoldBtn.gameObject.SetActive(false);
            m_freeNum.text = TreeManager.Singleton.FreeWateringCount.ToString();
        }
        else
        {
            m_startBtn.gameObject.SetActive(false);
            m_startGoldBtn.gameObject.SetActive(true);
            m_goldNum.SetNumberRapid(CustomConfig.TreeWateringCost);
        }
    }

    /// <summary>
    /// Shared by the free and paid paths: it performs the watering in TreeManager, refreshes the
    /// tree's pointer and count, then starts the mini-game window.
    /// </summary>
    void OnStartBtn()
    {
        TreeManager.Singleton.Wartering();
        UIWindowManager.Singleton.GetUIWindow<UITree>().RefreshPointer();

        UIWindowManager.Singleton.GetUIWindow<UITree>().RefreshWateringCount();
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UITreeWateringOperation>());
    }

    void OnStartGoldBtn()
    {
        // On a successful payment the free-path handler runs the actual watering, and analytics
        // are recorded after it.
        if (PaymentManager.GetInstance().ConsumeCoins(CustomConfig.TreeWateringCost))
        {
            OnStartBtn();

            // GA_RECORD: Tree消耗金币
            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAItem.OnPurchase("TreeWartering:BuyChance", 1, CustomConfig.TreeWateringCost);
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TreeWartering:BuyChance");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", CustomConfig.TreeWateringCost, "Tree", "Wartering");
            }
        }
        else
        {
            LoginState.Instance.ClosePopUpWindow(true, false);

            if (GameEnviroment.Instance.CurLanguage == Language.Afrikaans)
            {
                // OnStartGoldBtn is the retry callback, so a later purchase repeats the payment
                // check.
                UINoMoreCoin.Show(CustomConfig.TreeWateringCost, "TreeWatering", OnStartGoldBtn);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }

}

/// <summary>
/// Help panel opened as a sub window from the watering dialog; both of its buttons just close the
/// popup.
/// </summary>
public class UITreeWateringIntro : UIWindow
{
    public UITreeWateringIntro(): base()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow(true, false));
        AddChildComponentMouseClick("BackBtn", () => LoginState.Instance.ClosePopUpWindow(true, false));
    }

    public override void OnShow()
    {
        base.OnShow();
    }

}


/// <summary>
/// Tapping mini-game: after a short countdown, bottles appear at random positions, and tapping them
/// adds to the counts until the operation time runs out.
/// </summary>
public class UITreeWateringOperation : UIWindow
{
    Transform m_bottle1;
    Transform m_bottle2;
    Transform m_rewardIcon;

    /// <summary>
    /// Parent of every spawned bottle and item icon; CopyObj places copies here and OnHide destroys
    /// its children.
    /// </summary>
    Transform m_bottles;

    NumberDrawer m_prepareCountDown;
    UILabel m_bottleCountTxt;
    UILabel m_goldBottleCountTxt;
    UILabel m_restTime;

    List<Transform> m_effects = new List<Transform>();
    Transform m_effectsTrans;
    /// <summary>
    /// Pools of hidden effect instances, one per effect kind. Show methods take from a pool or
    /// create a new one, and the delayed callback returns the instance, so each pool only grows.
    /// </summary>
    Queue<Transform> m_freeEffects = new Queue<Transform>();
    Queue<Transform> m_freeGoldEffects = new Queue<Transform>();
    Queue<Transform> m_freeItemEffects = new Queue<Transform>();
    GameObject m_effectPrefab;
    GameObject m_goldEffectPrefab;
    GameObject m_itemEffectPrefab;
    
    /// <summary>
    /// Items collected by tapping reward icons during this round; cleared in OnShow and handed to
    /// the result window.
    /// </summary>
    GameRewards m_rewards = new GameRewards();
    /// <summary>
    /// Gold bottles and reward icons that vanish on their own after a lifetime; OnUpdate ticks
    /// every entry each frame.
    /// </summary>
    List<TimedReward> m_timedRewards = new List<TimedReward>();
    /// <summary>
    /// A tappable object with a lifetime: tapping hides it and runs clickCb, and running out of
    /// time hides it and runs endCb.
    /// </summary>
    class TimedReward
    {
        float m_time;
        float m_totalTime;
        GameObject m_obj;
        System.Action m_endCb;
       
        /// <summary>
        /// Once false, Update returns at once, so only one of the two callbacks ever runs, and it
        /// runs a single time.
        /// </summary>
        bool isActive = true;
        public TimedReward(GameObject obj, float totalTime, System.Action clickCb, System.Action endCb)
        {
            m_totalTime = totalTime;
            m_obj = obj;
            m_endCb = endCb;

            UIToolkits.AddChildComponentMouseClick(obj, () =>
            {
                if(m_obj != null)
                {
                    m_obj.gameObject.SetActive(false);
                }
                isActive = false;
                if(clickCb != null)
                {
                    clickCb();
                }
            });
        }

        public void Update()
        {
            if (!isActive)
            {
                return;
            }
            m_time += Time.deltaTime;
            // The elapsed time must strictly exceed the lifetime, so with a lifetime of 2 the
            // object expires on the first frame whose total passes 2.
            if (m_time > m_totalTime)
            {
                if (m_obj != null)
                {
                    m_obj.gameObject.SetActive(false);
                }
                isActive = false;
                if (m_endCb != null)
                {
                    m_endCb();
                }
            }
        }

        public void Destroy()
        {
            // Destroys the object itself; expiry and tapping only deactivate it.
            Object.Destroy(m_obj);
        }
    }

    /// <summary>
    /// True during the countdown before play; OnUpdate switches to the timed phase when
    /// m_prepareRest drops below zero.
    /// </summary>
    bool m_isPreparing;
    float m_prepareRest;
    float m_operationRest;

    int m_bottleCount;
    int m_goldBottleCount;
    

    /// <summary>
    /// Number of reward icons spawned but not yet tapped; with m_rewards.Items.Count it keeps the
    /// round at no more than three items.
    /// </summary>
    int m_itemRandCount;
    /// <summary>
    /// Whole seconds of play already given an item roll; RandItemProc advances it by one per roll.
    /// </summary>
    int m_itemRandTime;

    public UITreeWateringOperation(): base()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_effectsTrans = this.GetChildComponent<Transform>("Effects");
        m_bottles = this.GetChildComponent<Transform>("Bottles");
        m_bottle1 = this.GetChildComponent<Transform>("Bottle1");
        m_bottle2 = this.GetChildComponent<Transform>("Bottle2");
        m_bottleCountTxt = this.GetChildComponent<UILabel>("BottleCount");
        m_goldBottleCountTxt = this.GetChildComponent<UILabel>("BottleGoldCount");
        m_rewardIcon = this.GetChildComponent<Transform>("RewardIcon");

        m_prepareCountDown = this.GetChildComponent<NumberDrawer>("PrepareCountDown");
        m_restTime = this.GetChildComponent<UILabel>("RestTime");

        m_effectPrefab = Resources.Load("Effects/bubbleblast") as GameObject;
        m_goldEffectPrefab = Resources.Load("Effects/goldbubbleblast") as GameObject;
        m_itemEffectPrefab = Resources.Load("Effects/giftbubbleblast") as GameObject;

        // Prewarms 10 normal effects and 3 each of gold and item effects, all inactive, so the
        // first taps do not instantiate prefabs.
        for (int i = 0; i < 10; i++)
        {
            Transform tag = CreateEffect(m_effectPrefab);
            tag.gameObject.SetActive(false);
            m_freeEffects.Enqueue(tag);
        }
        for (int i = 0; i < 3; i++)
        {
            Transform tag = CreateEffect(m_goldEffectPrefab);
            tag.gameObject.SetActive(false);
            m_freeGoldEffects.Enqueue(tag);
            tag = CreateEffect(m_itemEffectPrefab);
            tag.gameObject.SetActive(false);
            m_freeItemEffects.Enqueue(tag);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        m_isPreparing = true;
        // Starting just below 3 makes the countdown show 3, 2, 1: (int)2.9999 + 1 is 3, whereas
        // 3.0 would first show 4.
        m_prepareRest = 2.9999f;
        m_prepareCountDown.gameObject.SetActive(true);
        m_restTime.gameObject.SetActive(false);

        m_bottleCount = 0;
        m_goldBottleCount = 0;

        m_itemRandCount = 0;
        m_itemRandTime = 0;

        // Round state is reset here because the window instance is reused for every watering.
        m_rewards.Items.Clear();

        m_operationRest = CustomConfig.TreeWateringOperationTime;

        RefreshInfo();

        // The tree view is hidden during play and shown again in OnHide.
        UIWindowManager.Singleton.GetUIWindow<UITree>().SetTreeVisible(false);
    }

    public override void OnHide()
    {
        base.OnHide();

        // Every spawned bottle and item icon lives under m_bottles, so each round starts with an
        // empty field. TimedReward entries are removed from m_timedRewards here as well.
        m_timedRewards.Clear();
        for (int i = 0; i < m_bottles.childCount; i++)
        {
            Object.Destroy(m_bottles.GetChild(i).gameObject);
        }
        UIWindowManager.Singleton.GetUIWindow<UITree>().SetTreeVisible(true);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_isPreparing)
        {
            // The number is drawn before the time is subtracted, so the last frame of the
            // countdown still shows 1.
            m_prepareCountDown.SetNumberRapid((int)m_prepareRest + 1);
            m_prepareRest -= Time.deltaTime;
            if (m_prepareRest < 0)
            {
                m_prepareCountDown.gameObject.SetActive(false);
                m_restTime.gameObject.SetActive(true);
                m_isPreparing = false;

                // Two bottles are spawned at the start; every tap or expiry spawns a replacement,
                // so two bottles stay live on the field.
                GenerateReward();
                GenerateReward();
            }
        }
        else if (m_operationRest > 0)
        {
            // The remaining time is drawn with two decimals, for example 7.35.
            m_restTime.text = string.Format("{0:F2}", m_operationRest);
            RandItemProc();
            m_operationRest -= Time.deltaTime;
        }
        else
        {
            m_restTime.text = string.Format("{0:F2}", m_operationRest);
            // Once time is up, the counts and the collected items go to the result window, which
            // is then popped up.
            var window = UIWindowManager.Singleton.GetUIWindow<UITreeWateringResult>();
            window.SetResult(m_bottleCount, m_goldBottleCount, m_rewards);
            LoginState.Instance.PopUpWindow(window);
        }

        for (int i = 0; i < m_timedRewards.Count; i++)
        {
            m_timedRewards[i].Update();
        }
    }

    /// <summary>
    /// Picks a gold bottle with a chance of TreeWateringGoldBottleRate percent: Random.Range(0,
    /// 100) yields 0 to 99, so a rate of 15 makes values 0 to 14 gold.
    /// </summary>
    GameObject GenerateReward()
    {
        bool isGold = Random.Range(0, 100) < CustomConfig.TreeWateringGoldBottleRate;
        GameObject org = isGold ? m_bottle2.gameObject : m_bottle1.gameObject;

        GameObject copy = CopyObj(org);
 
        if (!isGold)
        {
            // A normal bottle stays until it is tapped; the tap counts it, removes it and spawns
            // the next bottle.
            UIToolkits.AddChildComponentMouseClick(copy, () =>
            {
                m_bottleCount++;
                RefreshInfo();
                Object.Destroy(copy);
                GenerateReward();
                // The copy's transform can still be read after Object.Destroy because Unity
                // destroys the object at the end of the frame.
                ShowEffect(copy.transform);
            });
        }
        else
        {
            // Gold bottles expire after TreeWateringGoldBottleExistTime, and the end callback
            // spawns a replacement so the field does not run out of bottles.
            m_timedRewards.Add(new TimedReward(copy, CustomConfig.TreeWateringGoldBottleExistTime, () =>
            {
                m_goldBottleCount++;
                RefreshInfo();
                
                GenerateReward();
                ShowGoldEffect(copy.transform);
            },
            () =>
            {
                GenerateReward();
            }
            ));
        }
        return copy;
    }

    /// <summary>
    /// Random local position inside the screen with margins: for a width of 720, x is 0..619 + 50 -
    /// 360, so -310..259; for a height of 1280, y is 0..1079 + 100 - 640, so -540..439.
    /// </summary>
    Vector3 GetRandomPos()
    {
        int x = Random.Range(0, Match3Application.Singleton.Width - 100) + 50 - Match3Application.Singleton.Width / 2;
        int y = Random.Range(0, Match3Application.Singleton.Height - 200) + 100 - Match3Application.Singleton.Height / 2;
        return new Vector3(x, y, 0);
    }

    void RefreshInfo()
    {
        m_bottleCountTxt.text = "X" + m_bottleCount.ToString();
        m_goldBottleCountTxt.text = "X" + m_goldBottleCount.ToString();
    }

    /// <summary>
    /// One item roll per elapsed whole second: with 2.5 seconds used and m_itemRandTime at 0, the
    /// loop rolls at 0, 1 and 2, as long as collected plus pending items stay below three.
    /// </summary>
    void RandItemProc()
    {
        float costTime = CustomConfig.TreeWateringOperationTime - m_operationRest;
        while (costTime > m_itemRandTime && m_rewards.Items.Count + m_itemRandCount < 3)
        {
            GameRewards reward = TreeManager.Singleton.GetRandWarteringItem();

            // A null result still consumes that second's roll because m_itemRandTime is advanced
            // either way.
            if (reward != null)
            {
                m_itemRandCount += 1;
                GameObject copy = CopyObj(m_rewardIcon.gameObject);

                UIButton btn = copy.GetComponent<UIButton>();
                // The icon's sprite is taken from the first reward entry only; any other type
                // keeps the template sprite.
                switch (reward.Items[0].Type)
                {
                    case GameRewardType.Gold:
                        btn.normalSprite = "Coin";
                        break;
                    case GameRewardType.PetPoint:
                        btn.normalSprite = "Item_Pet";
                        break;
                    case GameRewardType.Item:
                        btn.normalSprite = reward.Items[0].ItemId.ToString();
                        break;
                }


                // Tapping the icon moves its reward into m_rewards and lowers the pending count,
                // so the total stays the same and the limit of three still holds.
                m_timedRewards.Add(new TimedReward(copy, CustomConfig.TreeWateringItemExistTime, () =>
                    {
                        ShowItemEffect(copy.transform);
                        GameRewards.RewardValue value = reward.Items[0];
                        m_rewards.Items.Add(value);
                        m_itemRandCount -= 1;
                    },
                    () =>
                    {
                    }
                ));
            }
            m_itemRandTime++;
        }
    }

    /// <summary>
    /// Every spawned object is parented under m_bottles at a random position with unit scale, so
    /// OnHide can clear them all together.
    /// </summary>
    GameObject CopyObj(GameObject org)
    {
        GameObject copy = Object.Instantiate(org) as GameObject;
        copy.transform.parent = m_bottles.transform;
        copy.transform.localPosition = GetRandomPos();
        copy.transform.localScale = Vector3.one;
        return copy;
    }

    void ShowEffect(Transform tag)
    {
        Transform effect;
        if (m_freeEffects.Count > 0)
        {
            effect = m_freeEffects.Dequeue();
            effect.gameObject.SetActive(true);
        }
        else
        {
            effect = CreateEffect(m_effectPrefab);
        }
        effect.position = tag.position;
        // After a delay of 2 the effect is hidden and returned to the pool, including instances
        // made because the pool was empty.
        Timer.AddDelayFunc(2, () =>
        {
            effect.gameObject.SetActive(false);
            m_freeEffects.Enqueue(effect);
        });

        
    }

    void ShowGoldEffect(Transform tag)
    {
        Transform effect;
        if (m_freeGoldEffects.Count > 0)
        {
            effect = m_freeGoldEffects.Dequeue();
            effect.gameObject.SetActive(true);
        }
        else
        {
            effect = CreateEffect(m_goldEffectPrefab);
        }

        effect.position = tag.position;
        Timer.AddDelayFunc(2, () => { effect.gameObject.SetActive(false); m_freeGoldEffects.Enqueue(effect); });

    }

    void ShowItemEffect(Transform tag)
    {
        Transform effect;
        if (m_freeItemEffects.Count > 0)
        {
            effect = m_freeItemEffects.Dequeue();
            effect.gameObject.SetActive(true);
        }
        else
        {
            effect = CreateEffect(m_itemEffectPrefab);
        }
        effect.position = tag.position;
        Timer.AddDelayFunc(2, () => { effect.gameObject.SetActive(false); m_freeItemEffects.Enqueue(effect); });

    }

    /// <summary>
    /// Effects are parented under m_effectsTrans with unit scale; the caller sets the world
    /// position.
    /// </summary>
    Transform CreateEffect(GameObject prefab)
    {
        GameObject copy = Object.Instantiate(prefab) as GameObject;
        copy.transform.parent = m_effectsTrans;
        copy.transform.localScale = Vector3.one;
        return copy.transform;
    }
}

public class UITreeWateringResult : UIWindow
{
    /// <summary>
    /// Three slots match the cap of three items that RandItemProc puts on a round.
    /// </summary>
    Transform[] m_itemTrans = new Transform[3];
    UIButton m_confirmBtn;

    UILabel m_bottleCountTxt;
    UILabel m_goldBottleCountTxt;
    UILabel m_timeReduceTxt;
    UILabel m_bestTimeReduceTxt;

    int m_bottleCount;
    int m_goldBottleCount;
    /// <summary>
    /// Seconds taken off the tree timer for this round, computed in OnShow and applied in
    /// OnConfirm.
    /// </summary>
    int m_totaltTime;
    GameRewards m_rewards;

    public UITreeWateringResult() : base()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_confirmBtn = this.GetChildComponent<UIButton>("ConfirmBtn");
        m_bottleCountTxt = this.GetChildComponent<UILabel>("BottoleNum");
        m_goldBottleCountTxt = this.GetChildComponent<UILabel>("GoldBottoleNum");
        m_timeReduceTxt = this.GetChildComponent<UILabel>("TimeReduceTxt");
        m_bestTimeReduceTxt = this.GetChildComponent<UILabel>("BestTimeReduceTxt");
        m_itemTrans[0] = this.GetChildComponent<Transform>("RewardItem1");
        m_itemTrans[1] = this.GetChildComponent<Transform>("RewardItem2");
        m_itemTrans[2] = this.GetChildComponent<Transform>("RewardItem3");

        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
    }

    public override void OnShow()
    {
        base.OnShow();
        
        m_bottleCountTxt.text = "X" + m_bottleCount.ToString();
        m_goldBottleCountTxt.text = "X" + m_goldBottleCount.ToString();


        m_confirmBtn.isEnabled = true;

        // A gold bottle is worth ten normal ones: 5 bottles and 2 gold bottles with a reduce time
        // of 60 give (5 + 20) * 60 = 1500 seconds.
        m_totaltTime = (m_bottleCount + m_goldBottleCount * 10) * CustomConfig.TreeWateringBottleReduceTime;
        // Formatted as hours and minutes with seconds dropped, so 1500 seconds shows 0 and 25.
        m_timeReduceTxt.text = string.Format(Localization.Get("UITreeTimeStr"), m_totaltTime / 3600, m_totaltTime % 3600 / 60);

        // The stored best is displayed before it is updated, so a new record shows the previous
        // best on this screen.
        int timeBest = DB.GetInt("TreeWarteringBest");
        m_bestTimeReduceTxt.text = Localization.Get("UITreeBest") + string.Format(Localization.Get("UITreeTimeStr"), timeBest / 3600, timeBest % 3600 / 60);

        if (m_totaltTime > timeBest)
        {
            DB.SetInt("TreeWarteringBest", m_totaltTime);
        }

        for (int i = 0; i < m_rewards.Items.Count; i++)
        {
            m_itemTrans[i].gameObject.SetActive(true);
            UISprite icon = m_itemTrans[i].FindChild<UISprite>("RewardIcon");
            switch (m_rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
                    icon.spriteName = "Coin";
                    break;
                case GameRewardType.PetPoint:
                    icon.spriteName = "BigPetPoint";
                    break;
                case GameRewardType.Item:
                    icon.spriteName = m_rewards.Items[i].ItemId.ToString();
                    break;
            }

            // The time-limit badge appears only for rewards with a positive TimeLimit.
            m_itemTrans[i].Find("LimitTimeImg").gameObject.SetActive(m_rewards.Items[i].TimeLimit > 0);

            m_itemTrans[i].FindChild<UILabel>("Num").text = "X" + m_rewards.Items[i].Value;
        }

        for (int i = m_rewards.Items.Count; i < 3; i++)
        {
            m_itemTrans[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stores the round results on the window instance from UIWindowManager; it is called before
    /// the popup so OnShow sees them.
    /// </summary>
    public void SetResult(int bottle, int goldBottle, GameRewards rewards)
    {
        UITreeWateringResult window = UIWindowManager.Singleton.GetUIWindow<UITreeWateringResult>();
        window.m_bottleCount = bottle;
        window.m_goldBottleCount = goldBottle;
        window.m_rewards = rewards;
    }

    void OnConfirm()
    {
        
        // The button is disabled so a second tap cannot grant the time reduction twice while the
        // rewards are flying. It is re-enabled when the window is shown again.
        m_confirmBtn.isEnabled = false;

        // With no items there is nothing to animate, so the time reduction is applied and the
        // window closes at once.
        if (m_rewards.Items.Count == 0)
        {
            TreeManager.Singleton.ReduceRewardTime(m_totaltTime);
            LoginState.Instance.ClosePopUpWindow(true, false);
            return;
        }

        HudManager.Instance.SubmitRewards("Tree", "Water");

        // The time reduction and the tree refresh wait until the reward fly animation finishes,
        // and the popup closes after them.
        HudManager.Instance.PlayFlyRewards(m_rewards, m_itemTrans, () =>
        {
            TreeManager.Singleton.ReduceRewardTime(m_totaltTime);
            //刷新树界面
            UIWindowManager.Singleton.GetUIWindow<UITree>().RefreshTime();

            LoginState.Instance.ClosePopUpWindow(true, false);
        }, 0.6f);
    }
}
