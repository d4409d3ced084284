// Stands in for Unity's scene manager, which these machines lack: the load is carried out at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Host.sceneToLoad = sceneName;
    }
}
