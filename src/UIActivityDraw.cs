/*
 * Runs a twelve-sector lucky-draw wheel. On creation it clones one sector template eleven times
 * and fills the sectors that have reward data from ActivityManager. When the show effect ends, it
 * asks ActivityManager for the winning index and precomputes a spin: a constant-speed phase, then
 * a phase with constant acceleration a, ending on that sector. OnUpdate advances the spin each
 * frame from those precomputed values and calls ShowReward at the end. ShowReward fills the result
 * panel and plays the celebration animation and effect. OnOk claims the reward and refreshes the
 * activity window.
 */
using UnityEngine;

public class UIActivityDraw : UIWindow
{

    public override void OnCreate()
    {
		base.OnCreate();

        // Speed and acceleration are read once per window creation, and every later spin reuses
        // them.
        startSpeed = CustomConfig.LukyDrawStartSpeed;
        a = CustomConfig.LuckyDrawAccelerate;

        m_wheel = GetChildComponent<Transform>("Wheel");
        m_rewardTrans = GetChildComponent<Transform>("RewardTrans");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_bgAnim = GetChildComponent<Animation>("BG");

        AddChildComponentMouseClick("OKBtn", OnOk);

        var rewards = ActivityManager.Singleton.GetLuckyDrawRewardData();
        Transform template = m_wheel.FindChild("Fan");
        // Twelve sectors are always built, 30 degrees each, so rewards past the twelfth are never
        // shown. A sector without a reward keeps its background but hides its item.
        for (int i = 0; i < 12; ++i)
        {
            Transform tran = template;
            if (i != 0)
            {
                var go = GameObject.Instantiate(template.gameObject) as GameObject;
                go.transform.parent = template.parent;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                tran = go.transform;
            }
            // Sector i sits at 180 + 30i degrees, so sector 3 is at 270. The spin target computed
            // in OnShowEffectPlayOver depends on this layout.
            tran.localRotation = Quaternion.Euler(new Vector3(0, 0, 180 + 30 * i));
            var normalBg = tran.FindChild<UISprite>("BG");
            normalBg.spriteName = i % 2 == 0 ? "ActivityFan1" : "ActivityFan2";

            var item = tran.FindChild("Item");
            if (i < rewards.Count)
            {
                item.gameObject.SetActive(true);
                RefreshItem(item, rewards[i], rewards[i].path);
            }
            else
            {            
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shared by the wheel sectors and the result panel, and only the first reward entry is shown.
    /// The count is hidden for gifts, and the time-limit mark shows only when TimeLimit is
    /// positive. With null or empty rewards both are hidden.
    /// </summary>
    void RefreshItem(Transform trans, ActivityManager.ActivityLuckyDrawReward reward, string path)
    {
        UniIcon icon = trans.FindChild<UniIcon>("Icon");
        NumberDrawer count = trans.FindChild<NumberDrawer>("Count");
        Transform limitTimeImg = trans.FindChild("LimitTimeImg");

        RefreshUniIcon(icon, reward, path);
        if (reward.rewards != null && reward.rewards.Items.Count > 0)
        {
            count.gameObject.SetActive(reward.rewards.Items[0].Type != GameRewardType.Gift);
            limitTimeImg.gameObject.SetActive(reward.rewards.Items[0].TimeLimit > 0);
            count.SetNumberRapid(reward.rewards.Items[0].Value);
        }
        else
        {
            count.gameObject.SetActive(false);
            limitTimeImg.gameObject.SetActive(false);
        }
    }

    void RefreshUniIcon(UniIcon icon, ActivityManager.ActivityLuckyDrawReward reward, string path)
    {
        // Draw-again entries get a fixed icon and return before the reward list is read.
        if (reward.isDrawAgain)
        {
            icon.SetIcon("UIActivity:ActivityAgain", true);
            return;
        }

        // The icon follows the first item's type, and gifts use the path passed in. Any other type
        // leaves the icon as it was.
        GameRewards.RewardValue rewardValue = reward.rewards.Items[0];

        if (rewardValue.Type == GameRewardType.Gold)
        {
            icon.SetIcon("UIBoard:Coin", false);
        }

        if (rewardValue.Type == GameRewardType.PetPoint)
        {
            icon.SetIcon("UIBoard:BigPetPoint", false);
        }

        if (rewardValue.Type == GameRewardType.Item)
        {
            icon.SetIcon("UISingle:" + rewardValue.ItemId.ToString(), false);
        }

        if (rewardValue.Type == GameRewardType.Gift)
        {
            icon.SetIcon("UIBoard:" + path, false);
        }
    }
    public override void OnShow()
    {
        base.OnShow();

        // Kept hidden for the whole spin; ShowReward turns both back on.
        m_okBtn.gameObject.SetActive(false);
        m_rewardTrans.gameObject.SetActive(false);

        ActivityManager.Singleton.CheckLuckyDrawActivityDate();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();

        m_curTime = 0;
        m_curSpeed = startSpeed;
        m_curRotate = 0;

        m_isRotating = true;

        m_rewardIndex = ActivityManager.Singleton.LuckyDrawRand();        
        // The total angle is 720 + 30 * index degrees, so index 3 gives 810. The wheel turns by
        // minus this angle, which brings sector i from 180 + 30i to 180 degrees. Every winning
        // sector therefore stops at the same place.
        m_endRotate = 360 * 3 - (12 - m_rewardIndex) * 30;

            // The second phase lasts |startSpeed / a| seconds and covers startSpeed*t + a*t²/2
            // degrees, and the constant-speed phase covers the rest of the angle. For example,
            // with startSpeed 720 and a -360 it lasts 2 s and covers 720 degrees. For index 3 the
            // first phase then covers 90 degrees in 0.125 s, and the spin ends at 2.125 s.
            float accelerateTime = Mathf.Abs(startSpeed / a);
            float accelerateRotate = startSpeed * accelerateTime + a * accelerateTime * accelerateTime / 2;

            m_accelerateRotate = m_endRotate - accelerateRotate;
            m_beginAccelerateTime = m_accelerateRotate / startSpeed;

            m_endTime = accelerateTime + m_beginAccelerateTime;

        // Resetting the time and sampling restarts the light animation from its first frame on
        // every spin.
        m_bgAnim["lucklightrotate"].time = 0;
        m_bgAnim.Sample();
        m_bgAnim.Play("lucklightrotate");
    }

    public override void OnHide()
    {
        base.OnHide();
        // Stops OnUpdate from advancing a spin while hidden. The cached effect is only
        // deactivated, so it can be reused.
        m_isRotating = false;

        if (m_effectObj != null)
            m_effectObj.gameObject.SetActive(false);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_isRotating)//正在圆盘转
        {
            // Past the end time the wheel snaps to the exact target angle, so frame-time steps
            // never leave it between sectors.
            if (m_curTime > m_endTime)
            {
                m_isRotating = false;
                ShowReward();
                m_curRotate = m_endRotate;
            }
            else if (m_curTime > m_beginAccelerateTime)//正在加速阶段
            {
                // Angle is computed for the end of this frame, matching the curTime increment made
                // below.
                float accelerateTime = m_curTime + Time.deltaTime - m_beginAccelerateTime;
                float accelerateRotate = startSpeed * accelerateTime + a * accelerateTime * accelerateTime / 2;
                m_curRotate = m_accelerateRotate + accelerateRotate;
            }
            else if (m_curTime + Time.deltaTime > m_beginAccelerateTime)//黏合进加速阶段末尾
            {
                // The frame that crosses into the second phase snaps to that phase's start angle,
                // so the constant phase never overshoots it.
                m_curRotate = m_accelerateRotate;
            }
            else//匀速阶段
            {
                m_curRotate += m_curSpeed * Time.deltaTime;
            }

            m_curTime += Time.deltaTime;
            // The angle is applied negated; this is what lands sector i at 180 degrees.
            m_wheel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -m_curRotate));
        }
    }

    void ShowReward()
    {
        m_okBtn.gameObject.SetActive(true);
        m_rewardTrans.gameObject.SetActive(true);

        // Uses the index drawn when the spin started, so the panel matches the sector the wheel
        // stopped on.
        var reward = ActivityManager.Singleton.GetLuckyDrawRewardData()[m_rewardIndex];

        var item = m_rewardTrans.FindChild("Item");
        RefreshItem(item, reward, reward.path);

        UILabel rewardName = m_rewardTrans.FindChild<UILabel>("NameTxt");
        // Draw-again shows a fixed localized line. Otherwise the name is built from the first
        // reward item's type, and with no items the label is hidden.
        if(reward.isDrawAgain)
        {
            rewardName.gameObject.SetActive(true);
            rewardName.text = Localization.Get("UIActivityLuckyDrawAgain");
        }
        else if (reward.rewards.Items.Count > 0)
        {
            rewardName.gameObject.SetActive(true);
            GameRewards.RewardValue rewardValue = reward.rewards.Items[0];
            switch (rewardValue.Type)
            {
                case GameRewardType.Gold:
                    rewardName.text = Localization.Get("GoldStore") + rewardValue.Value;
                    break;
                case GameRewardType.PetPoint:
                    rewardName.text = Localization.Get("DetailsFriendPoint") + rewardValue.Value;
                    break;
                case GameRewardType.Item:
                    var name = Localization.Get("ItemName" + TypeExtend.ToInt(rewardValue.ItemId));
                    rewardName.text = name;
                    break;
                case GameRewardType.Gift:
                    // For gifts, Value holds the gift bag Id, which is matched against
                    // CapsConfig.GiftBags.
                    GiftBag gift = CapsConfig.GiftBags.Find(p => p.Id == rewardValue.Value);
                    rewardName.text = gift.Name;
                    break;
            }
        }
        else
        {
            rewardName.gameObject.SetActive(false);
        }


        m_bgAnim["lucklightcelebrate"].time = 0;
        m_bgAnim.Sample();
        m_bgAnim.Play("lucklightcelebrate");

        RewardEffect();
    }

    void RewardEffect()
    {
        // The effect prefab is loaded and instantiated only for the first reward and parented to
        // the window root. Later rewards re-show the same object.
        if (m_effectObj == null)
        {
            var source = Resources.Load("Effects/luckywheelcelebrate");
            m_effectObj = GameObject.Instantiate(source) as GameObject;
            m_effectObj.transform.parent = mUIObject.transform;
            m_effectObj.transform.localScale = Vector3.one;
            m_effectObj.transform.localPosition = Vector3.zero;
        }

        m_effectObj.gameObject.SetActive(true);
    }

    void OnOk()
    {
        // Claims the reward for the stopped index before hiding, then refreshes the activity
        // window's draw board and new-state markers.
        ActivityManager.Singleton.GetLuckyDrawReward(m_rewardIndex);


        HideWindow(true);

        UIWindowManager.Singleton.GetUIWindow<UIActivity>().RefreshLukyDrawBoard();
        UIWindowManager.Singleton.GetUIWindow<UIActivity>().RefreshActivityNewState();
    }

    private Transform m_wheel;
    private Transform m_rewardTrans;
    private UIButton m_okBtn;
    private Animation m_bgAnim;
    private GameObject m_effectObj;

    private bool m_isRotating;

    /// <summary>
    /// Spin time at which the second phase begins.
    /// </summary>
    private float m_beginAccelerateTime;
    private float m_curTime;

    private float m_curSpeed;
    private float m_curRotate;

    /// <summary>
    /// Angle at the start of the second phase; m_endRotate and m_endTime mark where and when the
    /// spin stops.
    /// </summary>
    private float m_accelerateRotate;
    private float m_endRotate;
    private float m_endTime;

    private int m_rewardIndex;

    private float a;
    private float startSpeed;
}
