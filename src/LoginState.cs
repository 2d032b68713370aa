using UnityEngine;

/// <summary>
/// The state of the login screen and the map, and of the screens opened over the map (challenge
/// list, tree). It opens the map's popups.
/// </summary>
public class LoginState : State
{
    public LoginState()
    {
        Instance = this;
    }

    public static LoginState Instance { get; private set; }

    /// <summary>
    /// Loading ends in this state: entered first as the loading bar fills, it takes the loading
    /// panel down before the first screen shows. The map's tutorial is the current one here.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        FtueManager.Instance.LoadStageFtue(FtueType.Map);
        if (!Match3Application.Singleton.LoadingFinished)
        {
            GameObject.Find("LoadingPanel").SetActive(false);
        }
    }

    /// <summary>
    /// The stage info of GlobalVars.CurStageNum.
    /// </summary>
    public void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    public void PopNoMoreHeart()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
    }

    /// <summary>
    /// The store, opened on tab.
    /// </summary>
    public void PopUpStoreUI(UIStore.StoreTab tab)
    {
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.ShowTab(tab);
        PopUpWindow(store);
    }

    /// <summary>
    /// The challenge list is a screen of its own over the map: the popups close and it shows.
    /// </summary>
    public void PopChallengeListUI()
    {
        ClosePopUpWindow(true, true);
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindow();
    }

    /// <summary>
    /// The map is dimmed by the color mask while a popup is open over it, and clear otherwise.
    /// </summary>
    public void RefreshColorMask()
    {
        CameraEffectManager.Singleton.BlurGameArea(GetPopUpWindow() != null, true, true);
    }
}
