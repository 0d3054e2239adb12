// Stand-in for Unity's WWW and WWWForm (UnityEngine): real HTTP through System.Net.Http on the thread pool; file:// URLs read local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        internal static int inFlight;

        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            UseCookies = false
        });

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly object gate = new object();
        readonly string urlValue;
        volatile bool done;
        byte[] body = new byte[0];
        string errorValue;
        Dictionary<string, string> headersValue = new Dictionary<string, string>();
        int received;
        long expected = -1;
        bool counted;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } })
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            urlValue = url;
            threadPriority = ThreadPriority.Normal;
            Interlocked.Increment(ref inFlight);
            counted = true;
            if (AssetBundle.IsRegistered(url))
            {
                // A bundle the host registered stands for the file at its URL.
                Finish(new byte[0], null, new Dictionary<string, string>(), false);
                return;
            }
            Dictionary<string, string> sendHeaders = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            Task.Run(() => Fetch(url, postData, sendHeaders));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // The version is ignored and nothing is cached, so every call downloads again, while
            // Unity keeps downloaded bundles in a cache keyed by URL and version.
            return new WWW(url);
        }

        public string url
        {
            get { return urlValue; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return done ? errorValue : null; }
        }

        public byte[] bytes
        {
            get { return done ? (byte[])body.Clone() : new byte[0]; }
        }

        // Decoded with the charset the server named, UTF-8 otherwise; a byte order mark is dropped.
        public string text
        {
            get
            {
                if (!done)
                {
                    return "";
                }
                Encoding enc = Encoding.UTF8;
                string type;
                if (headersValue.TryGetValue("CONTENT-TYPE", out type))
                {
                    int at = type.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                    if (at >= 0)
                    {
                        try
                        {
                            enc = Encoding.GetEncoding(type.Substring(at + 8).Split(';')[0].Trim().Trim('"'));
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                string s = enc.GetString(body);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // Header names in upper case, plus "STATUS" with the status line, as Unity 4 reports them.
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                lock (gate)
                {
                    return new Dictionary<string, string>(headersValue);
                }
            }
        }

        public float progress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Mathf.Clamp01((float)Volatile.Read(ref received) / total) : 0f;
            }
        }

        public int bytesDownloaded
        {
            get { return Volatile.Read(ref received); }
        }

        /// <summary>
        /// Stored but never read here, while Unity uses it for the priority of bundle
        /// decompression.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

        // A new texture of the downloaded image (PNG); other bytes leave it blank, as Unity's error image.
        public Texture2D texture
        {
            get
            {
                if (!done)
                {
                    return null;
                }
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(body);
                return t;
            }
        }

        // There are no real bundles: the downloaded bytes are not one. A bundle the host registered for this URL is returned instead.
        public AssetBundle assetBundle
        {
            get { return done && errorValue == null ? AssetBundle.Registered(urlValue) : null; }
        }

        public void Dispose()
        {
            cancel.Cancel();
            Finish(null, "WWW was disposed before the request finished.", null, true);
        }

        async Task Fetch(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri = new Uri(target, UriKind.Absolute);
                if (uri.IsFile)
                {
                    // Unity reads "file:////path" (as built from an absolute path) as the local path, not a network share.
                    string path = uri.IsUnc ? Uri.UnescapeDataString(target.Substring("file://".Length)) : uri.LocalPath;
                    if (!File.Exists(path))
                    {
                        Finish(null, "Couldn't open file " + path, null, false);
                        return;
                    }
                    byte[] fileBytes = await File.ReadAllBytesAsync(path, cancel.Token);
                    Volatile.Write(ref received, fileBytes.Length);
                    Finish(fileBytes, null, new Dictionary<string, string>(), false);
                    return;
                }
                using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
                {
                    if (postData != null)
                    {
                        req.Content = new ByteArrayContent(postData);
                    }
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (req.Content != null)
                            {
                                req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                            }
                        }
                        else if (!h.Key.Equals("Accept-Encoding", StringComparison.OrdinalIgnoreCase))
                        {
                            // Accept-Encoding: the handler asks for gzip/deflate itself and decompresses.
                            req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        Dictionary<string, string> hs = new Dictionary<string, string>();
                        hs["STATUS"] = "HTTP/" + resp.Version.ToString(2) + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers))
                        {
                            hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
                        MemoryStream ms = new MemoryStream();
                        using (Stream s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                        {
                            byte[] buf = new byte[16384];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                            {
                                ms.Write(buf, 0, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                        string err = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        Finish(ms.ToArray(), err, hs, false);
                    }
                }
            }
            catch (Exception e)
            {
                Finish(null, e.Message, null, false);
            }
        }

        void Finish(byte[] data, string err, Dictionary<string, string> hs, bool disposing)
        {
            lock (gate)
            {
                if (done)
                {
                    return;
                }
                body = data ?? new byte[0];
                errorValue = err;
                if (hs != null)
                {
                    headersValue = hs;
                }
                done = true;
                if (counted)
                {
                    counted = false;
                    Interlocked.Decrement(ref inFlight);
                }
            }
        }

        // Unity's form escaping (WWWTranscoder): space becomes '+', control, non-ASCII and reserved bytes become %xx (lower-case hex).
        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s == "")
            {
                return "";
            }
            return Encoding.ASCII.GetString(UrlEncode(e.GetBytes(s)));
        }

        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0)
            {
                return s;
            }
            byte[] input = Encoding.ASCII.GetBytes(s);
            List<byte> output = new List<byte>(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                byte c = input[i];
                if (c == '+')
                {
                    output.Add((byte)' ');
                }
                else if (c == '%' && i + 2 < input.Length && IsHex(input[i + 1]) && IsHex(input[i + 2]))
                {
                    output.Add((byte)(HexValue(input[i + 1]) * 16 + HexValue(input[i + 2])));
                    i += 2;
                }
                else
                {
                    output.Add(c);
                }
            }
            return e.GetString(output.ToArray());
        }

        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        const string HexDigits = "0123456789abcdef";

        internal static byte[] UrlEncode(byte[] input)
        {
            List<byte> output = new List<byte>(input.Length * 2);
            foreach (byte b in input)
            {
                if (b == ' ')
                {
                    output.Add((byte)'+');
                }
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
                {
                    output.Add((byte)'%');
                    output.Add((byte)HexDigits[b >> 4]);
                    output.Add((byte)HexDigits[b & 15]);
                }
                else
                {
                    output.Add(b);
                }
            }
            return output.ToArray();
        }

        static bool IsHex(byte c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        static int HexValue(byte c)
        {
            return c <= '9' ? c - '0' : (c | 0x20) - 'a' + 10;
        }
    }

    public sealed class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly Dictionary<string, string> extraHeaders = new Dictionary<string, string>();

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            names.Add(fieldName);
            values.Add(e.GetBytes(value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // The headers the request is sent with: the form's Content-Type, plus what the game adds here.
        // (Unity returns a fresh copy each time, so additions are lost there; here they are kept and sent.)
        public Dictionary<string, string> headers
        {
            get
            {
                extraHeaders["Content-Type"] = "application/x-www-form-urlencoded";
                return extraHeaders;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream ms = new MemoryStream();
                for (int i = 0; i < names.Count; i++)
                {
                    if (i > 0)
                    {
                        ms.WriteByte((byte)'&');
                    }
                    byte[] n = WWW.UrlEncode(Encoding.UTF8.GetBytes(names[i]));
                    byte[] v = WWW.UrlEncode(values[i]);
                    ms.Write(n, 0, n.Length);
                    ms.WriteByte((byte)'=');
                    ms.Write(v, 0, v.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
