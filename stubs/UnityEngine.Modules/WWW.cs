// Stand-in for the engine's WWW download and bundle Caching: real HTTP(S) and file:// reads on a worker thread.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string cacheFile;
        volatile bool done, disposed;
        volatile float fraction;
        byte[] data = new byte[0];
        string failure;
        HttpWebRequest request;
        AssetBundle bundle;
        bool bundleRead;

        public string url { get; private set; }

        public WWW(string url) : this(url, null)
        {
        }

        WWW(string url, string cacheFile)
        {
            this.url = url;
            this.cacheFile = cacheFile;
            Task.Run(() => Fetch());
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : fraction; }
        }

        public byte[] bytes
        {
            get { return done ? data : new byte[0]; }
        }

        public string text
        {
            get { return done ? new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') : ""; }
        }

        // Null on success; otherwise the engine's wording for the failure.
        public string error
        {
            get { return done ? failure : null; }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream = false)
        {
            string name = Path.GetFileNameWithoutExtension(url.Split('?')[0]);
            return AudioClip.FromWav(name, bytes) ?? AudioClip.Empty(name);
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (done && !bundleRead)
                {
                    bundleRead = true;
                    bundle = failure == null ? AssetBundle.LoadFromMemory(data) : null;
                }
                return bundle;
            }
        }

        public static string EscapeURL(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(c == ' ' ? "+" : "%" + b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        // Reads the bundle from the cache when (url, version) is stored there, else downloads and stores it.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, Caching.PathOf(url, version));
        }

        public void Dispose()
        {
            disposed = true;
            var r = request;
            if (r != null && !done)
            {
                r.Abort();
            }
        }

        void Fetch()
        {
            try
            {
                if (cacheFile != null && File.Exists(cacheFile))
                {
                    data = File.ReadAllBytes(cacheFile);
                }
                else
                {
                    Uri uri;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                    {
                        failure = "<url> malformed";
                    }
                    else if (uri.IsFile)
                    {
                        if (File.Exists(uri.LocalPath))
                        {
                            data = File.ReadAllBytes(uri.LocalPath);
                        }
                        else
                        {
                            failure = "Couldn't open file " + uri.LocalPath;
                        }
                    }
                    else
                    {
                        Download(uri);
                    }
                    if (cacheFile != null && failure == null && AssetBundle.IsBundle(data))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                        File.WriteAllBytes(cacheFile, data);
                    }
                }
            }
            catch (Exception e)
            {
                failure = disposed ? "Aborted" : e.Message;
            }
            done = true;
        }

        void Download(Uri uri)
        {
            request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = null;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Read(response);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    using (response)
                    {
                        Read(response);
                    }
                    string reason = Regex.Replace(response.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
                    failure = (int)response.StatusCode + " " + (char.IsDigit(reason[0]) ? response.StatusDescription : reason);
                }
                else if (e.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    failure = "Couldn't resolve host name";
                }
                else if (e.Status == WebExceptionStatus.ConnectFailure)
                {
                    failure = "Cannot connect to destination host";
                }
                else
                {
                    failure = e.Message;
                }
            }
        }

        void Read(HttpWebResponse response)
        {
            long total = response.ContentLength;
            var ms = new MemoryStream();
            var buffer = new byte[16384];
            using (var s = response.GetResponseStream())
            {
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, n);
                    if (total > 0)
                    {
                        fraction = Math.Min(1f, (float)ms.Length / total);
                    }
                }
            }
            data = ms.ToArray();
        }
    }

    public static class Caching
    {
        public static bool ready
        {
            // Fixed at true in this stub, while Unity's Caching.ready stays false until the cache
            // system is ready.
            get { return true; }
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(PathOf(url, version));
        }

        // Application.persistentDataPath/UnityCache/<hash of url>/<version>
        internal static string PathOf(string url, int version)
        {
            string hash;
            using (var sha = SHA1.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url ?? ""))).Replace("-", "").ToLowerInvariant();
            }
            return Path.Combine(Path.Combine(Path.Combine(Application.persistentDataPath, "UnityCache"), hash), version.ToString());
        }
    }
}
