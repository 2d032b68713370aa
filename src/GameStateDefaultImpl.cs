/// <summary>
/// The game state of this game. Entering it shows the game area and starts stage
/// GlobalVars.CurStageNum, then takes the loading screen away and shows the stage's goal; leaving it
/// clears the board and hides the game's windows. Every frame it runs the fly effects and the
/// purchases that came back.
/// </summary>
public class GameStateDefaultImpl : GameState
{
    public override void OnEnter()
    {
        base.OnEnter();
        GameArea = Match3Application.Singleton.LoadGameArea();
        GameArea.SetActive(true);
        // A new player reaches the first stage before the map has ever made the effects.
        FlyEffectManager.CheckInit();
        GameFlyEffect.CheckInit();
        GameLogic.Singleton.Init();
        GameLogic.Singleton.PlayStartEffect();
        UILoading.HideLoading(() => UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow());
    }

    public override void OnExit()
    {
        base.OnExit();
        GameLogic.Singleton.ClearGame();
        GameHead.Instance.Quit();
        GameHead.Instance.HideWindow(false);
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideWindow(false);
        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().HideWindow(false);
        UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().HidelAnim();
        // The stage's menu goes with it, and the HUD's own menu button comes back.
        HudManager.Instance.HideAllItem(false);
        HudManager.Instance.UpdateItems();
        GameArea.SetActive(false);
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        UpdateEffectsAndPurchases();
    }

    public override void DoFixedUpdate()
    {
        base.DoFixedUpdate();
        FixedUpdateEffects();
    }
}
