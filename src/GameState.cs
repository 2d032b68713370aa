using UnityEngine;

/// <summary>
/// The state of a stage in play. It owns the game area (the board's root object) and opens the
/// game's popups: the store, the end of the stage, retry, the challenge stage, quitting.
/// </summary>
public class GameState : State
{
    public GameState()
    {
        Instance = this;
    }

    public static GameState Instance { get; private set; }

    /// <summary>
    /// The board's root object, set while the state is entered.
    /// </summary>
    public GameObject GameArea { get; protected set; }

    public void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    /// <summary>
    /// The store, opened on tab; as a sub window it goes back to the current popup when closed.
    /// </summary>
    public void PopUpStoreUI(UIStore.StoreTab tab, bool bSubWindow = false)
    {
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.ShowTab(tab);
        if (bSubWindow)
        {
            PopUpSubWindow(store);
        }
        else
        {
            PopUpWindow(store);
        }
    }

    /// <summary>
    /// Buying the item GlobalVars.UsingItem.
    /// </summary>
    public void PopUpGetItemUI()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
    }

    /// <summary>
    /// The stage ran out of steps (or a time bomb went off): the window offers the continue option
    /// for the fail reason GameLogic set.
    /// </summary>
    public void PopUpGameEndUI()
    {
        UIGameEnd window = UIWindowManager.Singleton.GetUIWindow<UIGameEnd>();
        window.RefreshBoard();
        PopUpWindow(window);
    }

    /// <summary>
    /// The retry window after a stage ended; the popups before it close, fading when bShowEffect.
    /// </summary>
    public void PopUpRetryUI(bool bShowEffect)
    {
        ClosePopUpWindow(bShowEffect, true);
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
    }

    /// <summary>
    /// The challenge stage window between the stages of a challenge; the popups before it close,
    /// fading when bShowEffect.
    /// </summary>
    public void PopUpChallengeStageUI(bool bShowEffect)
    {
        ClosePopUpWindow(bShowEffect, true);
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>());
    }

    /// <summary>
    /// Asks whether to quit the stage. With bBackToCurrent it opens over the current popup, which
    /// comes back if the player goes back; otherwise the popups close.
    /// </summary>
    public void PopUpQuitGameUI(bool bBackToCurrent)
    {
        UIQuitGame quit = UIWindowManager.Singleton.GetUIWindow<UIQuitGame>();
        if (bBackToCurrent)
        {
            PopUpSubWindow(quit);
        }
        else
        {
            PopUpWindow(quit);
        }
    }

    /// <summary>
    /// The player quits the stage: the popups close and the stage ends as failed by the player.
    /// </summary>
    public void QuitGame()
    {
        ClosePopUpWindow(true, true);
        GameLogic.Singleton.ChangeGameFailedState(TGameFailReason.QuitBySelf);
    }

    /// <summary>
    /// Leaves the stage for the map.
    /// </summary>
    public void BackToMap()
    {
        ClosePopUpWindow(false, true);
        GlobalVars.BackToMap();
    }
}
