// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestMultimedia (the engine's assembly, not available here).
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri) { m_audioHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
