// Stand-in for the post-processing stack's UnityEngine.PostProcessing.PostProcessingContext (not available here).
namespace UnityEngine.PostProcessing
{
    public class PostProcessingContext
    {
        public Camera camera;
    }
}
