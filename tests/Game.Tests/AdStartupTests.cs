/*
 * Tests of the ad SDK's start-up, each built on the AdWorld base class: a test loads a scene, then
 * starts the SDK either by creating an InterstitialPlacement or by calling
 * QuarafenPlatform.Initialize. It then polls with Until for the AdManager state, the recorded
 * requests or a log line, and checks the outcome. Failure cases change the settings, the served
 * config or the network path before start-up, then check that the SDK stops and the placement's
 * GameObject is deactivated. The last tests cover session events, the logger with its debug panel,
 * and the player scene check.
 */
using System.Linq;
using Quarafen.Interface;
using Quarafen.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class AdStartupTests : AdWorld
    {
        /// <summary>
        /// The id is set inside the Build callback; an empty id is what the start-up error test
        /// uses to provoke the missing-ID message.
        /// </summary>
        InterstitialPlacement Placement(string id) =>
            Build("Placement", go => go.AddComponent<InterstitialPlacement>().placementId = id).GetComponent<InterstitialPlacement>();

        void LoadScene(string name)
        {
            Engine.RegisterScene(name, () => { });
            Engine.LoadFirstScene(name);
        }

        [Fact]
        public void A_placement_starts_the_SDK_which_validates_begins_the_session_and_requests_with_its_headers()
        {
            LoadScene("Menu");
            Serve("placements/menu-video.json", "{\"id\":\"menu-video\",\"type\":\"interstitial\",\"url\":\"http://cdn.quarafen.example/none.mp4\",\"adType\":\"video2d\"}");
            Placement("menu-video");
            // No Initialize call is made here: the placement alone is enough to start the SDK.
            Assert.True(Until(() => Requests("/placement").Any()));
            Assert.Equal(AdManager.AdManagerState.Validated, State);
            // The request body is a JSON array of the placement ids, with just the one here.
            Assert.Equal("[\"menu-video\"]", Requests("/placement")[0].Body);
            var headers = Requests("/placement")[0].Headers;
            Assert.Equal("key", headers["apikey"]);
            Assert.Equal("app", headers["appkey"]);
            Assert.Equal("Android", headers["platform"]);
            Assert.Equal("1.1.0", headers["plugin-version"]);
            Assert.Equal("false", headers["sandbox"]);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, headers["device-id"]);
            // 36 characters is the length of a GUID written with hyphens, 32 hex digits plus 4
            // hyphens.
            Assert.Equal(36, headers["session-id"].Length);
            Assert.Equal(36, headers["advertising-id"].Length);
            Assert.True(Until(() => Sent("BeginSession")));
            Assert.StartsWith("/usage", Events.First(e => e.Contains("BeginSession")));
            // The config fetch carries no apikey header, unlike the placement request checked
            // above.
            Assert.False(Requests("/key/app.json")[0].Headers.ContainsKey("apikey"));

            GameObject singleton = ((Component)Object.FindObjectOfType(typeof(RemoteConnectionManager))).gameObject;
            Assert.Equal("QuarafenSingleton", singleton.name);
            Engine.RegisterScene("Game", () => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
            // After the scene change and one frame, the singleton must still be active, so it
            // outlives scene loads.
            Engine.Frame();
            Assert.True(singleton.activeInHierarchy);
        }

        [Fact]
        public void The_sample_scene_uses_the_sample_ids_in_sandbox_with_developer_logging()
        {
            Serve("YOUR_SAMPLE_API_KEY/YOUR_SAMPLE_APP_ID.json", Config);
            LoadScene("QuarafenSampleScene");
            QuarafenPlatform.Initialize();
            Assert.True(Until(() => State == AdManager.AdManagerState.Validated));
            Assert.Equal(Verbosity.Developer, QuarafenLogger.logVerbosity);
            Assert.True(AdManager.Instance.sandboxMode);
            // The config is served only under the sample key and app id path, and /key/app.json is
            // never asked for, so this scene's sample ids take the place of those in the settings.
            Assert.Empty(Requests("/key/app.json"));
        }

        [Fact]
        public void Start_up_errors_stop_the_SDK_and_deactivate_placements()
        {
            LoadScene("Menu");
            var noId = Placement("");
            Engine.Frame();
            // The placement with an empty id deactivates itself within one frame, without any
            // request being sent.
            Assert.False(noId.gameObject.activeSelf);
            Assert.True(Logged("No placement ID was specificed"));

            // These settings have no appId, and the test expects that to end in FatalError with
            // the settings loading message.
            WriteSettings("{\"apiKey\": \"key\", \"verbosity\": \"Warn\"}");
            var placement = Placement("menu-video");
            Assert.True(Until(() => State == AdManager.AdManagerState.FatalError));
            Engine.Frame();
            Assert.False(placement.gameObject.activeSelf);
            Assert.True(Logged("There was a problem loading values from QuarafenSettings.json"));
        }

        [Theory]
        [InlineData("{\"apiKey\": \"\", \"appId\": \"app\", \"verbosity\": \"Warn\"}", "The AdManager field apiKey was not specified")]
        [InlineData("{\"apiKey\": \"\", \"appId\": \"\", \"verbosity\": \"Warn\"}", "The AdManager fields appId and apiKey were not specified")]
        public void An_empty_key_or_id_stops_start_up_naming_the_missing_fields(string settings, string warning)
        {
            WriteSettings(settings);
            LoadScene("Menu");
            QuarafenPlatform.Initialize();
            Assert.True(Until(() => Logged(warning)));
            // Time runs on for 0.3 s so the test can show the state stays at AcquiringUserSettings
            // and nothing at all reaches the server.
            Engine.Run(0.3f);
            Assert.Equal(AdManager.AdManagerState.AcquiringUserSettings, State);
            Assert.Empty(server.Received);
        }

        [Theory]
        [InlineData("other/app.json", "App not found")]
        [InlineData("key/app.json", "This app has been disabled")]
        [InlineData(null, "Unable to resolve host")]
        public void A_missing_disabled_or_unreachable_config_is_fatal(string configPath, string message)
        {
            // With the config under key/app.json gone, "other/app.json" leaves the SDK's own path
            // without an answer, while "key/app.json" serves it again with active set to false.
            System.IO.File.Delete(System.IO.Path.Combine(adData, "key/app.json"));
            if (configPath != null) Serve(configPath, Config.Replace("\"active\": true", "\"active\": false"));
            // Every WebRequest then goes through a proxy at this local port, so the config fetch
            // never gets a reply.
            if (configPath == null) System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + FreePort());
            LoadScene("Menu");
            var placement = Placement("menu-video");
            Assert.True(Until(() => State == AdManager.AdManagerState.FatalError));
            Assert.True(Logged(message));
            Engine.Frame();
            Assert.False(placement.gameObject.activeSelf);
        }

        [Fact]
        public void A_request_with_no_answer_in_time_is_sent_again()
        {
            // The listener accepts connections but never answers them, so each request can only
            // end by timing out.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            int connections = 0;
            // Stopping the listener at the end makes AcceptTcpClient throw, and the catch ends
            // this loop.
            System.Threading.ThreadPool.QueueUserWorkItem(_ => { try { while (true) { silent.AcceptTcpClient(); System.Threading.Interlocked.Increment(ref connections); } } catch (System.Exception) { } });
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port);
            // With a 0.3 s timeout, two connections within the 5 s limit show that the request was
            // sent a second time.
            RemoteConnectionManager.requestTimeout = 0.3f;
            LoadScene("Menu");
            QuarafenPlatform.Initialize();
            Assert.True(Until(() => connections >= 2, 5f));
            Assert.True(Logged("Request timed out, retrying"));
            silent.Stop();
        }

        [Fact]
        public void Pause_resume_and_quit_send_the_session_events()
        {
            LoadScene("Menu");
            QuarafenPlatform.Initialize();
            Assert.True(Until(() => Sent("BeginSession")));
            Engine.Pause(true);
            Engine.Pause(false);
            Application.Quit();
            Engine.Frame();
            // SpinUntil waits up to 5000 ms without advancing frames; the three session events
            // raised by the pause, the resume and the quit must all be seen by then.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Sent("EndSession") && Sent("PauseSession") && Sent("ResumeSession"), 5000));
        }

        [Fact]
        public void The_logger_prints_levels_the_verbosity_reaches_and_the_debug_panel_shows_the_newest_first()
        {
            Build("Camera", c => { c.tag = "MainCamera"; c.AddComponent<Camera>(); });
            Text text = null;
            var panel = Build("DebugUi", d =>
            {
                d.AddComponent<RectTransform>();
                var child = new GameObject("Text");
                child.transform.SetParent(d.transform, false);
                text = child.AddComponent<Text>();
                // With at most two lines, only the two newest of the three messages shown at Info
                // level stay on the panel.
                d.AddComponent<DebugUi>().maxNumberOfLines = 2;
            });
            QuarafenLogger.logVerbosity = Verbosity.Info;
            // Info verbosity lets "one" and everything above it through but not the debug line;
            // warnings and fatals are printed with Warning and Error prefixes.
            QuarafenLogger.LogDebug("hidden");
            QuarafenLogger.LogInfo("one");
            QuarafenLogger.LogWarning("two");
            QuarafenLogger.LogFatal("three");
            Assert.False(Logged("hidden"));
            Assert.True(Logged("Warning: [Quarafen] two"));
            Assert.True(Logged("Error: [Quarafen] three"));
            Engine.Frame();
            // Newest first, one message per line: "three" comes before "two", and "one" has
            // dropped off.
            Assert.Equal("[Quarafen] three\n[Quarafen] two", text.text);
            Engine.Run(2f);
            // After two seconds of frames the panel must have come to rest within 0.1 of that
            // point.
            Assert.InRange(Vector3.Distance(panel.transform.position, new Vector3(0, 0.64f, 5)), 0f, 0.1f);
        }

        [Fact]
        public void The_player_scene_check_warns_once_when_the_scene_is_missing()
        {
            Engine.RegisterScene("Menu", () => { });
            PlayerSceneCheck.CheckPlayerScene();
            // After the first warning, warningShown is stored in PlayerPrefs as 1.
            Assert.Equal(1, PlayerPrefs.GetInt("warningShown"));
            Assert.True(Logged("QuarafenPlayer is not in the build settings"));
            PlayerSceneCheck.ResetWarning();
            Engine.RegisterScene("QuarafenPlayer", () => { });
            logs.Clear();
            PlayerSceneCheck.CheckPlayerScene();
            // With the warning reset and QuarafenPlayer registered, the check logs nothing and
            // DontShowAgain gives false.
            Assert.False(Logged("not in the build settings"));
            Assert.False(PlayerSceneCheck.DontShowAgain());
        }
    }
}
