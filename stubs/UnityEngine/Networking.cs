// Stand-in for the Unity engine's UnityWebRequest (a form POST over HttpClient) and the Localization
// package's string database, which reads the project's string table, StringTable.json, beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// (none)
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient _client = new HttpClient();
        private string _url;
        private WWWForm _form;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { _url = uri, _form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                var response = await _client.PostAsync(_url, new FormUrlEncodedContent(_form.fields));
                if (!response.IsSuccessStatusCode) { result = Result.ProtocolError; return; }
                byte[] data = await response.Content.ReadAsByteArrayAsync();
                result = downloadHandler == null || downloadHandler.Receive(data) ? Result.Success : Result.DataProcessingError;
            }
            catch (Exception) { result = Result.ConnectionError; }
        }

        /// <summary>
        /// Disposing does nothing in this stub, whereas Unity's Dispose frees the request and, by
        /// default, its download handler.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal virtual bool Receive(byte[] data) => true;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The readable flag is ignored here, while in Unity it decides whether the texture's
        /// pixels stay readable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        internal override bool Receive(byte[] data)
        {
            texture = new Texture2D(2, 2);
            return texture.LoadImage(data);
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalizedStringDatabase
    {
        private Dictionary<string, string> _table;

        public string GetLocalizedString(string tableEntryReference, params object[] arguments)
        {
            _table ??= JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StringTable.json")));
            return _table.TryGetValue(tableEntryReference, out var entry) ? string.Format(entry, arguments) : "No translation found for '" + tableEntryReference + "'";
        }
    }
}
