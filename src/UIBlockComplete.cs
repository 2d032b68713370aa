/*
 * Confirms opening a star-gated map blocker, showing the stars earned so far against the stars it
 * needs. Confirm unlocks it, refreshes portals, and closes the pop-up.
 */
using UnityEngine;
using System.Linq;

public class UIBlockComplete : UIWindow
{
    UILabel m_starCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_starCount = GetChildComponent<UILabel>("StarCount");
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            // On an area's first stage, a flag is saved so the area tip plays later.
            if (MapController.Instance.IsAreaFirstStage())
            {
                GlobalVars.NeedPlayArearTip = 1;
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            }
            MapController.Instance.UnlockBlocker();
            MapController.Instance.RefreshPortals();
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }

    public override void OnShow()
    {
		  base.OnShow();
        // Only the first StageAvailableCount entries of the star list count; the earned total is
        // coloured green with NGUI markup.
        m_starCount.text = "[88ff88]" + LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() + "[-]/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
    }
}
