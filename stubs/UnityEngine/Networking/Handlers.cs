// Stand-in for Unity's download and upload handlers (UnityEngine.Networking) and WWWForm: the handlers receive the
// response body of a UnityWebRequest on the main thread and keep it in memory, write it to a file, or turn it into a
// texture or an audio clip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// UnityWebRequest passes each chunk to Receive and calls Complete when a request ends without
    /// a connection error, which sets isDone. The texture and audio handlers then build their
    /// content from the buffered bytes on the first read after that, while the file handler writes
    /// each chunk as it comes.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void CompleteContent()
        {
        }

        internal virtual void OnAbort()
        {
        }

        internal bool Receive(byte[] bytes, int length) => ReceiveData(bytes, length);

        internal void Complete()
        {
            isDone = true;
            CompleteContent();
        }

        public virtual void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();

        protected override byte[] GetData() => buffer.ToArray();

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private FileStream file;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) => this.path = path;

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            Open().Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent() => Open().Dispose();

        internal override void OnAbort()
        {
            Dispose();
            if (removeFileOnAbort && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public override void Dispose()
        {
            if (file != null)
            {
                file.Dispose();
            }
        }

        private FileStream Open()
        {
            if (file == null)
            {
                file = new FileStream(path, FileMode.Create, FileAccess.Write);
            }
            return file;
        }
    }

    public class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        private Texture2D content;

        public Texture2D texture
        {
            get
            {
                if (content == null && isDone)
                {
                    content = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    content.LoadImage(data);
                }
                return content;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class DownloadHandlerAudioClip : DownloadHandlerBuffer
    {
        private readonly string url;
        private AudioClip content;

        /// <summary>
        /// The audio type is ignored; FromFile judges the format from the bytes alone and reads
        /// only WAV and MP3.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) => this.url = url;

        public AudioClip audioClip
        {
            get
            {
                if (content == null && isDone)
                {
                    content = AudioClip.FromFile(Path.GetFileNameWithoutExtension(url), data);
                }
                return content;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}
