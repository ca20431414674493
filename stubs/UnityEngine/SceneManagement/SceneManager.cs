// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (the engine's assembly, not available here).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
