// Stand-in for Unity's UnityEngine.Playables.PlayableDirector (the engine's assembly, not available here).
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
    }
}
