/*
 * Stand-in for Unity's WWW (not Unity itself): a real HTTP GET in the background, or a local file
 * read at once. A coroutine that yields it goes on when isDone. The setting WWW_REDIRECT, as
 * "FROM=TO", makes a URL that begins with FROM begin with TO instead, so that a server named in
 * the code can be reached on this machine.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        readonly Task<byte[]> download;
        byte[] data;
        string failure;

        public WWW(string url)
        {
            string redirect = Environment.GetEnvironmentVariable("WWW_REDIRECT");
            int eq = redirect == null ? -1 : redirect.IndexOf('=');
            if (eq > 0 && url.StartsWith(redirect.Substring(0, eq)))
                url = redirect.Substring(eq + 1) + url.Substring(eq);

            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                download = Get(url);
                return;
            }
            try
            {
                data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                failure = e.Message;
            }
        }

        static async Task<byte[]> Get(string url)
        {
            using (HttpResponseMessage response = await http.GetAsync(url))
            {
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public bool isDone => download == null || download.IsCompleted;

        public string error
        {
            get { Collect(); return failure; }
        }

        public byte[] bytes
        {
            get { Collect(); return data ?? new byte[0]; }
        }

        public string text => Encoding.UTF8.GetString(bytes);

        public int bytesDownloaded => isDone ? bytes.Length : 0;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        /// <summary>Holds nothing native to release: the download ends with its task.</summary>
        public void Dispose() { }

        void Collect()
        {
            if (download == null || !download.IsCompleted || data != null || failure != null) return;
            if (download.IsCompletedSuccessfully) data = download.Result;
            else failure = download.Exception?.GetBaseException().Message ?? "cancelled";
        }
    }
}
