/// <summary>
/// Launcher whose only job is to create the BirzzleApplication instance.
/// </summary>
public class BirzzleAppLauncher : BaseAppLauncher
{
    public BirzzleAppLauncher(): base()
    {
    }

    protected override BaseApplication CreateApp()
    {
        return new BirzzleApplication();
    }
}
