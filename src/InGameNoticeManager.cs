/*
 * Queues in-game popups and shows them one at a time from Update. Producers call AddAchivement,
 * AddMission or AddNotice; each Update that finds the window hidden shows at most one item.
 * Achievements come first but only in the Map flow, then a pending mission, then a pending notice.
 * Each popup schedules its own hide through Timer, and that hide lets the next item through.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameNoticeManager 
{
    /// <summary>
    /// Set by the first instance constructed; later instances do not replace it.
    /// </summary>
    public static InGameNoticeManager Instance;

    private UIInGameNotice m_inGameNoticeUI;
    private Queue<ArchivementData> m_finishedArchivement = new Queue<ArchivementData>();
    private bool m_needPopMission = false;
    private bool m_needPopNotice = false;
    private string m_popNoticeString;
    private float m_noticeDisplayTime;

    public InGameNoticeManager()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void Update()
    {   
        // While the window is visible nothing is taken, so popups never overlap; the delayed hide
        // clears this and frees the next item.
        if(m_inGameNoticeUI != null && m_inGameNoticeUI.Visible)
        {
            return;
        }

        // Outside the Map flow achievements stay queued and the mission or notice branches run
        // instead.
        if(m_finishedArchivement.Count > 0 && GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            if (m_inGameNoticeUI == null)
            {
                // The window is fetched on first use and cached for all later popups.
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();   
            }
            var data = m_finishedArchivement.Dequeue();
            // The entry is dequeued before this check, so an achievement in any other state is
            // dropped without display or hide timer.
            if(data.state == ArchivementState.CanGetReward)
            {
                m_inGameNoticeUI.PopArchivement(data);
                Timer.AddDelayFunc(1.5f, ()=> m_inGameNoticeUI.HideWindow(true));
            }

        }else if(m_needPopMission)
        {
            if (m_inGameNoticeUI == null)
            {
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            }
            m_inGameNoticeUI.PopMission();
            Timer.AddDelayFunc(3.0f, () => m_inGameNoticeUI.HideWindow(true));
            m_needPopMission = false;
        }
        else if (m_needPopNotice)
        {
            if (m_inGameNoticeUI == null)
            {
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            }
            // The plain notice is used when a popup window is open or the flow is neither Map nor
            // RiddleScreen; otherwise the map variant is shown.
            if(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null || (GlobalVars.CurAppFlow != TAppFlow.Map && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen))
            {
                m_inGameNoticeUI.PopNotice(m_popNoticeString);
            }
            else
            {
                m_inGameNoticeUI.PopNoticeInMap(m_popNoticeString);
            }
            
            Timer.AddDelayFunc(m_noticeDisplayTime, () => m_inGameNoticeUI.HideWindow(true));
            m_needPopNotice = false;
        }
    }

    /// <summary>
    /// 添加成就
    /// </summary>
    /// <param name="data">成就数据</param>
    public void AddAchivement(ArchivementData data)
    {
        m_finishedArchivement.Enqueue(data);
    }


    public void AddMission()
    {
        m_needPopMission = true;
    }

    /// <summary>
    /// 添加提示
    /// </summary>
    /// <param name="str">提示内容</param>
    /// <param name="displayTime">显示时间</param>
    public void AddNotice(string str, float displayTime = 1.5f)
    {
        // There is a single slot, so a second call before Update runs overwrites the first text
        // and display time.
        m_noticeDisplayTime = displayTime;
        m_needPopNotice = true;
        m_popNoticeString = str;
    }
}
