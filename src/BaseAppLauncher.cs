using UnityEngine;

/// <summary>
/// The behaviour the scene starts the game with. At Start it makes the app through CreateApp and
/// initialises it; then it hands the app every frame, fixed frame, pause and quit, and runs the
/// app's coroutines.
/// </summary>
public abstract class BaseAppLauncher : MonoBehaviour
{
    private BaseApplication m_app;

    protected abstract BaseApplication CreateApp();

    private void Start()
    {
        m_app = CreateApp();
        m_app.SetLauncher(this);
        m_app.Init();
    }

    private void Update()
    {
        m_app.Update();
    }

    private void FixedUpdate()
    {
        m_app.FixedUpdate();
    }

    private void OnApplicationPause(bool pause)
    {
        m_app.OnApplicationPause(pause);
    }

    private void OnApplicationQuit()
    {
        m_app.OnApplicationQuit();
    }
}
