/*
 * Each test gets an ad SDK reset to a fresh start and a local server that answers the SDK's HTTP
 * traffic from a folder the test fills. The constructor picks a free loopback port, starts
 * AdPlatformServer on it over the addata folder, points the default web proxy at it, and writes
 * the settings and remote config. It then clears the SDK's static state by reflection so nothing
 * from an earlier test remains. Tests add files with Serve and read what reached the server
 * through Events, Sent, Count and Requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AdServer;
using Quarafen.Internal;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A fresh ad SDK against the ad platform stand-in, which serves a data folder written by the
    /// test; the SDK's traffic reaches it through the proxy setting.
    /// </summary>
    public abstract class AdWorld : World
    {
        protected readonly AdPlatformServer server;
        protected readonly string adData;
        /// <summary>
        /// Served as key/app.json, the path that matches the apiKey and appId values the
        /// constructor writes into the settings file.
        /// </summary>
        protected const string Config = "{\"active\": true, \"request-timeout-ms\": 60000, \"tracking-server\": \"http://track.quarafen.example\", \"ad-server\": \"http://ads.quarafen.example/placement\", \"gaze-min-size\": 75, \"gaze-min-dot-product\": 0.9}";

        protected AdWorld()
        {
            adData = Path.Combine(dataDir, "addata");
            Directory.CreateDirectory(adData);
            int port = FreePort();
            server = new AdPlatformServer(port, adData);
            // Requests through the default proxy go to the local server whatever host their URL
            // names, so the example hosts in Config never need to resolve.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            Application.streamingAssetsPath = Path.Combine(dataDir, "StreamingAssets");
            WriteSettings("{\"apiKey\": \"key\", \"appId\": \"app\", \"verbosity\": \"Info\", \"sandboxMode\": false}");
            Serve("key/app.json", Config);

            // A new AdManager made through its non-public constructor replaces the static
            // singleton, dropping the manager state of any earlier test.
            typeof(AdManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(AdManager), true));
            Type rcm = typeof(RemoteConnectionManager);
            // Looked up without binding flags, so this field must be public.
            rcm.GetField("loadFromCacheCoroutine").SetValue(null, null);
            RemoteConnectionManager.cachedAssets.Clear();
            RemoteConnectionManager.requestTimeout = 10f;
            ((IDictionary)typeof(FileManager).GetField("md5ToFiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            ((IList)typeof(DebugUi).GetField("_messageQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // Nulling the quartile and completion events unhooks handlers that an earlier test's
            // players attached.
            foreach (string e in new[] { "OnFirstQuarterCompleted", "OnSecondQuarterCompleted", "OnThirdQuarterCompleted", "OnVideoCompleted" })
                typeof(MoviePlayer).GetField(e, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            QuarafenLogger.logVerbosity = Verbosity.Warn;
            AndroidDevice.notifications.Clear();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port; the listener stops at once so the
        /// server can bind that port itself.
        /// </summary>
        protected static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Must run after Application.streamingAssetsPath is set, since the folder and file paths
        /// are built from it.
        /// </summary>
        protected void WriteSettings(string json)
        {
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Quarafen"));
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Quarafen", "QuarafenSettings.json"), json);
        }

        protected void Serve(string path, string text) => Serve(path, System.Text.Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// The path is relative to the served folder and missing folders are created, so
        /// "placements/menu-video.json" lands in addata/placements. An existing file is
        /// overwritten, which lets a test change what a URL returns partway through.
        /// </summary>
        protected void Serve(string path, byte[] bytes)
        {
            string file = Path.Combine(adData, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
        }

        protected string[] Events
        {
            get
            {
                // Until the server logs its first event the file is absent, which reads as no
                // events.
                if (!File.Exists(server.EventsLog)) return new string[0];
                // FileShare.ReadWrite lets this open the log while the server may still hold it
                // for writing; splitting on newlines and dropping empty entries yields one event
                // per line.
                using (var reader = new StreamReader(new FileStream(server.EventsLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        protected bool Sent(string part) => Events.Any(e => e.Contains(part));
        protected int Count(string part) => Events.Count(e => e.Contains(part));
        /// <summary>
        /// Locks the server's Received list while filtering and copies the matches, so callers
        /// enumerate the copy outside the lock.
        /// </summary>
        protected List<ReceivedRequest> Requests(string path) { lock (server.Received) return server.Received.Where(r => r.Path == path).ToList(); }
        protected bool Until(Func<bool> condition, float seconds = 300f) => Engine.RunUntil(condition, seconds);
        protected static AdManager.AdManagerState State => AdManager.Instance.currentState;

        /// <summary>A minimal MP4 file: ftyp, then moov with an mvhd box of the given length.</summary>
        protected static byte[] Mp4(int milliseconds)
        {
            // Each box is a big-endian 32-bit size counting the 8 header bytes plus the body, then
            // the four-character type, then the body.
            byte[] Box(string type, byte[] body) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length + 8)).Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
            byte[] Int(int v) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(v));
            // A version 0 mvhd body: 12 zero bytes for version, flags and the two times, then a
            // timescale of 1000 units per second so the duration is in milliseconds, then 80 zero
            // bytes.
            byte[] mvhd = Box("mvhd", new byte[12].Concat(Int(1000)).Concat(Int(milliseconds)).Concat(new byte[80]).ToArray());
            // Whatever the length, the file is 136 bytes: ftyp 20 (12-byte body) followed by moov
            // 116 wrapping an mvhd of 108.
            return Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom\0\0\0\0isom")).Concat(Box("moov", mvhd)).ToArray();
        }

        public override void Dispose()
        {
            // A video download still running would log its end into the next test.
            var videoLoads = UnityEngine.Object.FindObjectOfType(typeof(VideoLoadManager));
            // The wait is capped at 5000 ms, after which teardown goes ahead.
            if (videoLoads != null) System.Threading.SpinWait.SpinUntil(() => !GetField<bool>(videoLoads, "loadInProgress"), 5000);
            base.Dispose();
            server.Dispose();
            // Cleared last so later worlds do not send requests to the disposed server's port.
            WebRequest.DefaultWebProxy = null;
        }
    }
}
