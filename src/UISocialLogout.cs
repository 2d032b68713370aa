/// <summary>
/// Asks whether to sign out of the social network the player signed in to; signing out closes it.
/// </summary>
public class UISocialLogout : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("LogoutBtn", () =>
        {
            AudioController.Play("Button");
            SocialLoginManager.Instance.Logout();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            AudioController.Play("Button");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }
}
