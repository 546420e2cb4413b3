// Stand-in for Unity's WWW (HTTP in the background, or a local file), asset bundles and
// JsonUtility. An asset bundle here is a Wavefront OBJ text file whose one asset, named after the
// file, loads as a GameObject with a child per OBJ object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;
        // As in Unity, a request is seen as done at the earliest in the frame after it started,
        // however fast the background fetch ends.
        readonly int startFrame = Time.frameCount;
        byte[] _bytes;
        string _error;
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public string url { get; }
        public bool isDone => done && Time.frameCount != startFrame;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => _bytes ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public string error => _error;
        public Dictionary<string, string> responseHeaders => _headers;
        public AssetBundle assetBundle => _error == null ? new AssetBundle(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath), text) : null;

        public WWW(string url) : this(url, null, null) { }

        // Unity's own HTTP stack has no per-host connection limit.
        static WWW() { ServicePointManager.DefaultConnectionLimit = 64; }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            new Thread(() => Fetch(postData, headers)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The version is ignored and nothing is cached: each call fetches again, unlike Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        void Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (!url.Contains("://") || url.StartsWith("file://"))
                {
                    string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                    if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
                    else _error = "Couldn't open file " + path;
                    return;
                }
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = postData != null ? "POST" : "GET";
                request.KeepAlive = false;
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = h.Value;
                        else if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                        else request.Headers[h.Key] = h.Value;
                    }
                if (postData != null)
                    using (Stream body = request.GetRequestStream()) body.Write(postData, 0, postData.Length);
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                using (response)
                using (var buffer = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(buffer);
                    _bytes = buffer.ToArray();
                    foreach (string key in response.Headers.AllKeys) _headers[key.ToUpperInvariant()] = response.Headers[key];
                    int status = (int)response.StatusCode;
                    _headers["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.ProtocolVersion, status, response.StatusDescription);
                    if (status >= 400) _error = status + " " + response.StatusDescription;
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a running request and frees its data.
        /// </summary>
        public void Dispose() { }
    }

    public class AssetBundle : Object
    {
        readonly string assetName, objText;

        internal AssetBundle(string assetName, string objText)
        {
            this.assetName = assetName;
            this.objText = objText;
            name = assetName;
        }

        public string[] GetAllAssetNames() => new[] { assetName.ToLowerInvariant() };

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest();
            if (name == assetName.ToLowerInvariant() && type == typeof(GameObject)) request.asset = LoadObj();
            // The request is done at once, where Unity completes it over later frames.
            request.isDone = true;
            return request;
        }

        /// <summary>
        /// Nothing is unloaded, whatever the argument; Unity frees the bundle and, when asked, the
        /// objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }

        /// <summary>One child a named object ("o" line), each with a mesh of its vertices; a file without vertices holds no GameObject.</summary>
        GameObject LoadObj()
        {
            var parts = new List<KeyValuePair<string, List<Vector3>>>();
            foreach (string raw in objText.Split('\n'))
            {
                string[] f = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0) continue;
                if (f[0] == "o" || f[0] == "g") parts.Add(new KeyValuePair<string, List<Vector3>>(f.Length > 1 ? f[1] : "default", new List<Vector3>()));
                else if (f[0] == "v" && f.Length >= 4)
                {
                    if (parts.Count == 0) parts.Add(new KeyValuePair<string, List<Vector3>>("default", new List<Vector3>()));
                    parts[parts.Count - 1].Value.Add(new Vector3(Parse(f[1]), Parse(f[2]), Parse(f[3])));
                }
            }
            if (!parts.Any(p => p.Value.Count > 0)) return null;
            GameObject root = GameObject.CreatePrefab(assetName);
            foreach (var part in parts.Where(p => p.Value.Count > 0))
            {
                GameObject child = GameObject.CreatePrefab(part.Key);
                child.transform.SetParent(root.transform, false);
                child.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = part.Key, vertices = part.Value.ToArray() };
                child.AddComponent<MeshRenderer>();
            }
            return root;
        }

        static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        /// <summary>
        /// Newtonsoft also writes public properties, which Unity's JsonUtility leaves out, keeping
        /// only public or serialized fields.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }
}
