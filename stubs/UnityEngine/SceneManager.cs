// Stands in for the Unity engine: SceneManager (the host has one scene, so a load only logs its name).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Debug.Log("SceneManager.LoadSceneAsync " + sceneName);
            return new AsyncOperation();
        }
    }
}
