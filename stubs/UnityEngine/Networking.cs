// Stand-in for the Unity engine (not rebuilt here): web requests for local files only (there is no
// network). GetAudioClip on a file gives a clip named after the file; a WAV file's header gives its
// channels, frequency and samples.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest finishes inside the call, so the returned operation and the request are
    /// already done; only a local file's WAV header is read.
    /// </summary>
    public class DownloadHandler { }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public AudioClip audioClip { get; internal set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }

        // Done at once: reads the file behind a file:// address or a plain path.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (url.Contains("://") && !url.StartsWith("file://") || !File.Exists(path))
            {
                isNetworkError = true;
                error = "Cannot connect to destination host";
            }
            else if (downloadHandler is DownloadHandlerAudioClip)
            {
                ((DownloadHandlerAudioClip)downloadHandler).audioClip = ReadClip(path);
            }
            isDone = true;
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            op.webRequest = this;
            op.isDone = true;
            return op;
        }

        static AudioClip ReadClip(string path)
        {
            int channels = 1, frequency = 44100, samples = 0;
            byte[] b = File.ReadAllBytes(path);
            if (b.Length >= 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F')
            {
                int bits = 16;
                for (int i = 12; i + 8 <= b.Length; )
                {
                    string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                    int size = BitConverter.ToInt32(b, i + 4);
                    if (id == "fmt ")
                    {
                        channels = BitConverter.ToInt16(b, i + 10);
                        frequency = BitConverter.ToInt32(b, i + 12);
                        bits = BitConverter.ToInt16(b, i + 22);
                    }
                    else if (id == "data")
                    {
                        samples = size / Math.Max(1, channels * bits / 8);
                        break;
                    }
                    i += 8 + size + (size & 1);
                }
            }
            // Unlike Unity, no audio is decoded: the clip only gets the header's counts, and a
            // non-WAV file gives zero samples.
            return AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples, channels, frequency, false);
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored; Unity uses it to choose the decoder.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            UnityWebRequest www = new UnityWebRequest(uri);
            www.downloadHandler = new DownloadHandlerAudioClip();
            return www;
        }
    }
}
