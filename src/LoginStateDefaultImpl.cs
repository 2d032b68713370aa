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
        UpdateEffectsAndPurchases();
    }

    public override void DoFixedUpdate()
    {
        base.DoFixedUpdate();
        FixedUpdateEffects();
    }
}
