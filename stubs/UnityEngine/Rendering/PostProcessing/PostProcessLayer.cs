// Stand-in for the post-processing stack's UnityEngine.Rendering.PostProcessing.PostProcessLayer (not available here).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
    }
}
