/*
 * Reward popup that clones the hidden "Reward" template for each item, lays the clones out in rows
 * of three, and sizes a glow backdrop to fit. Pop, Show and PopInMap set the rewards, a per-show
 * callback and whether closing goes through the popup stack; these must run before OnShow reads
 * m_rewards. OK flies the rewards to the HUD and then closes, and OnHide destroys the clones,
 * fires the per-show callback, then fires the static callback once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIGetGiftBag : UIWindow
{
    /// <summary>
    /// Cell size of the layout grid; also drives the backdrop size.
    /// </summary>
    private const int W = 160;
    private const int H = 160;
    private System.Action m_cb;
    protected GameRewards m_rewards;
    private Transform m_item;
    private Transform m_giftEffect;
    private UIButton m_okBtn;
    private bool m_isPop = false;

    /// <summary>
    /// Runs on the next hide after m_cb and is then cleared, so it fires once.
    /// </summary>
    public static Action callback;

    private List<Transform> m_items = new List<Transform>();

    public override void OnCreate() 
    {
        base.OnCreate();
        AddChildComponentMouseClick("OkBtn", OnOk);

        m_okBtn = GetChildComponent<UIButton>("OkBtn");
        m_item = GetChildComponent<Transform>("Reward");
        m_giftEffect = GetChildComponent<Transform>("GiftEffect");
    }

    public override void OnShow() 
    {
        base.OnShow();

        m_okBtn.isEnabled = true;

        for (int i = 0; i < m_rewards.Items.Count; i++)
        {
            GameObject item = GameObject.Instantiate(m_item.gameObject) as GameObject;
            item.SetActive(true);
            item.transform.parent = m_item.parent;
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            item.name = "Item" + (i + 1);

            m_items.Add(item.transform);

            UIMission.RefreshReward(item.transform, m_rewards.Items[i], false);
        }

        // Rows is the item count divided by three, rounded up, so 7 items give 3 rows.
        int rows = m_rewards.Items.Count % 3 != 0 ? m_rewards.Items.Count / 3 + 1 : m_rewards.Items.Count / 3;

        // Two items sit side by side at -80 and 80, and a single item stays at the origin.
        if (m_rewards.Items.Count == 2)
        {
            m_items[0].transform.localPosition = new Vector3(-80, 0);
            m_items[1].transform.localPosition = new Vector3(80, 0);

        }
        else if (m_rewards.Items.Count == 1)
        {
            // nothing to do
        }
        else
        {
            // Rows are centred vertically, with columns at -160, 0 and 160: with 3 rows basePos is
            // 160, so the rows sit at 160, 0 and -160. A short last row stays left-aligned. Both
            // branches set the same position.
            int basePos = (rows - 1) * W / 2;
            for (int i = 0; i < m_rewards.Items.Count; i++)
            {
                int col = i % 3;
                int row = i / 3;
                if (rows % 2 == 0)
                {
                    m_items[i].transform.localPosition = new Vector3((col - 1) * W, basePos - row * H);
                }
                else
                {
                    m_items[i].transform.localPosition = new Vector3((col - 1) * W, basePos - row * H);
                }
            }
        }

        // Backdrop width covers at most three columns: 5 items give 3 * 160 + 40 = 520 by 2 * 160
        // + 40 = 360.
        int scaleW = m_rewards.Items.Count >= 3 ? 3 : m_rewards.Items.Count;

        m_giftEffect.localScale = new Vector3(W * scaleW + 40, H * rows + 40);

        m_giftEffect.gameObject.SetActive(true);
    }

    public override void OnHide() 
    {
        base.OnHide();

        for (int i = 0; i < m_items.Count; i++)
        {
            GameObject.Destroy(m_items[i].gameObject);
        }
        m_items.Clear();

        if (m_cb != null)
            m_cb();
        // Cleared after the call so a later hide does not repeat it.
        m_cb = null;

        m_giftEffect.gameObject.SetActive(false);

        if (callback != null)
        {
            callback();
            callback = null;
        }
    }

    public static void Pop(GameRewards r, System.Action cb = null)
    {
        GGManager.Log("UIGetGiftBag Pop1: ");
        UIGetGiftBag window = UIWindowManager.Singleton.GetUIWindow<UIGetGiftBag>();

        GGManager.Log("UIGetGiftBag Pop2: " + window);

        window.m_rewards = r;

        GGManager.Log("UIGetGiftBag Pop3: ");

        window.m_cb = cb;
        window.m_isPop = true;

        GGManager.Log("UIGetGiftBag Pop4: ");

        // Goes onto the current game state's popup stack; OnOk then closes it through
        // ClosePopUpWindow.
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(window);

        GGManager.Log("UIGetGiftBag Pop5: ");
    }

    public static void Show(GameRewards r, System.Action cb = null)
    {
        UIGetGiftBag window = UIWindowManager.Singleton.GetUIWindow<UIGetGiftBag>();
        window.m_rewards = r;
        window.m_cb = cb;
        window.m_isPop = false;

        window.ShowWindow();
    }

    public static void PopInMap(GameRewards r, System.Action cb = null)
    {
        UIGetGiftBag window = UIWindowManager.Singleton.GetUIWindow<UIGetGiftBag>();
        window.m_rewards = r;
        window.m_cb = cb;
        window.m_isPop = true;

        // Handed to the map's popup handling rather than opened here.
        GlobalVars.SetPopWindowInMap(window);
    }

    protected void OnOk()
    {
        // Disabled so repeated taps cannot start more reward flights; OnShow enables it again.
        m_okBtn.isEnabled = false;
        HudManager.Instance.PlayFlyRewards(m_rewards, m_items.ToArray(), () =>
        {
            // Popped windows close through the popup stack and shown windows hide themselves, in
            // both cases after the 0.6-second flight.
            if (m_isPop)
            {
                Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else
            {
                HideWindow(true);
            }
        }, 0.6f);
    }
}
