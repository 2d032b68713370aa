/*
 * Controls the order of map pop-ups for this game. A call either shows one queued entry window and
 * returns, or, once the queue branch is skipped, runs a one-time login gift check and then the
 * base pop-up check.
 */
using UnityEngine;

public class BirzzleMapUI : MapUI
{
    private bool m_checkedPopGiftBag;

    public override void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
        //如果是刚进来的情况，Queue里必然有东西
        if (FtueManager.Instance != null &&
            !FtueManager.Instance.HasFtue() &&
            GlobalVars.InMapNeedPopWindowQueue.Count > 0 &&
            moveToType == MapController.MoveFlow.None &&
            LoginState.Instance.GetPopUpWindow() == null)
        {
            LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
            return;
        }

        //在没有弹出窗口，且Queue全部弹出窗口弹出完后进行
        if (!m_checkedPopGiftBag)
        {
            m_checkedPopGiftBag = true;
            // This runs once per instance. It only logs when CanGetDailyReward reports no reward.
            if ((FtueManager.Instance == null || !FtueManager.Instance.HasFtue()) &&
                LocalUser.Current.StageAvailableCount > 1)
            {
                int gap = 0;
                if (!LocalUser.Current.CanGetDailyReward(out gap))
                    GGManager.Log("BirzzleMapUI PopLoginGiftBag EnterGame");
            }
        }

        CheckPopUpWindow();
    }
}
