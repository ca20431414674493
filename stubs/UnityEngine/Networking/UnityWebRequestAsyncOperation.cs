// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (the engine's assembly, not available here).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }
}
