/// <summary>
/// The login state of this game: every frame it runs the map (MapController), the fly effects and
/// the purchases that came back.
/// </summary>
public class LoginStateDefaultImpl : LoginState
{
    public override void DoUpdate()
    {
        base.DoUpdate();
        if (MapController.Instance != null)
        {
            MapController.Instance.Update();
        }
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.Update();
        }
        PaymentManager.GetInstance().Update();
    }

    public override void DoFixedUpdate()
    {
        base.DoFixedUpdate();
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.FixedUpdate();
        }
    }
}
