// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (the engine's assembly, not available here).
// Only local file URIs can be reached here; the request runs to completion when it is sent.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        internal DownloadHandlerAudioClip m_audioHandler;
        private bool m_disposed;
        private bool m_sent;

        internal UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_sent) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            m_sent = true;
            try
            {
                Uri uri = new Uri(url);
                if (!uri.IsFile) Finish(Result.ConnectionError, "Cannot connect to destination host");
                else if (!File.Exists(uri.LocalPath)) Finish(Result.ConnectionError, "Cannot open file: " + uri.LocalPath);
                else
                {
                    byte[] data = File.ReadAllBytes(uri.LocalPath);
                    string decodeError = m_audioHandler?.Receive(data, Path.GetFileNameWithoutExtension(uri.LocalPath));
                    Finish(decodeError == null ? Result.Success : Result.DataProcessingError, decodeError);
                }
            }
            catch (Exception e) when (e is UriFormatException || e is IOException || e is UnauthorizedAccessException)
            {
                Finish(Result.ConnectionError, e.Message);
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        private void Finish(Result outcome, string message)
        {
            result = outcome;
            error = message;
            isDone = true;
        }

        public void Dispose()
        {
            // Only marks the request disposed and keeps the audio handler, whereas Unity's Dispose
            // also disposes an attached download handler by default.
            m_disposed = true;
        }
    }
}
