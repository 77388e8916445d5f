// Stand-in for UnityEngine (engine runtime): WWW web requests over System.Net.Http, run on a background task and polled through isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool mDone;
        volatile float mProgress;
        byte[] mBytes;
        string mError;
        Dictionary<string, string> mHeaders = new Dictionary<string, string>();
        AssetBundle mBundle;

        public string url { get; }
        public bool isDone => mDone;
        public float progress => mProgress;
        public string error => mDone ? mError : null;
        public byte[] bytes => mDone ? mBytes ?? new byte[0] : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders => mDone ? mHeaders : new Dictionary<string, string>();
        // A texture of the downloaded image's size when it is a PNG (pixels are not decoded), else the engine's 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                var b = bytes;
                bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
                return new Texture2D(png ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 8, png ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 8) { name = url };
            }
        }
        public AssetBundle assetBundle => mDone && mError == null ? mBundle ??= AssetBundle.FromBytes(mBytes, url) : null;

        public WWW(string url) : this(url, null, null) { }

        // POST when postData is given, else GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(postData, headers, null));
        }

        WWW(string url, Hash128 version)
        {
            this.url = url;
            Task.Run(() => Fetch(null, null, version));
        }

        /// <summary>
        /// crc is ignored here; in Unity a nonzero crc is checked against the downloaded bundle,
        /// and a mismatch fails the load.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) => new WWW(url, new Hash128(0, (ulong)version));
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0) => new WWW(url, hash);

        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => System.Net.WebUtility.UrlDecode(s);

        async Task Fetch(byte[] postData, Dictionary<string, string> headers, Hash128? bundleVersion)
        {
            try
            {
                if (bundleVersion.HasValue && Caching.TryLoad(url, bundleVersion.Value, out mBytes))
                {
                    mHeaders["STATUS"] = "HTTP/1.1 200 OK";
                    return;
                }
                using var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var kv in headers)
                        if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
                        {
                            // A content header (Content-Type, Expires...) replaces the default.
                            req.Content.Headers.Remove(kv.Key);
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                using var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                int code = (int)resp.StatusCode;
                mHeaders["STATUS"] = $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {code} {resp.ReasonPhrase}";
                foreach (var h in resp.Headers) mHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) mHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);

                long total = resp.Content.Headers.ContentLength ?? -1, read = 0;
                var ms = new MemoryStream();
                using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buf = new byte[16384];
                    for (int n; (n = await s.ReadAsync(buf, cancel.Token)) > 0;)
                    {
                        ms.Write(buf, 0, n);
                        read += n;
                        if (total > 0) mProgress = Math.Min(0.99f, (float)read / total);
                    }
                }
                mBytes = ms.ToArray();
                if (code < 200 || code > 299) mError = $"{code} {resp.ReasonPhrase}";
                else if (bundleVersion.HasValue)
                {
                    if (!AssetBundle.IsBundle(mBytes)) mError = "Data downloaded from " + url + " is not an AssetBundle";
                    else Caching.Store(url, bundleVersion.Value, mBytes);
                }
            }
            catch (Exception e)
            {
                mError = e is OperationCanceledException && !cancel.IsCancellationRequested ? "Request timeout" : e.Message;
            }
            finally
            {
                mProgress = 1f;
                mDone = true;
            }
        }

        public void Dispose() => cancel.Cancel();
    }
}
