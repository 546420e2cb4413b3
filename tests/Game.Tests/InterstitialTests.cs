/*
 * Runs interstitial video ads end to end against the local ad server set up by AdWorld. Scenes
 * serves a placement description and a generated MP4 and registers a Menu scene holding one
 * InterstitialPlacement. It also registers a player scene with the launcher, both call-to-action
 * buttons, a reticle and the 2D and 360 player prefabs, then loads Menu. Tests wait with Until on
 * SDK state, server requests and the events log, covering loading, failures, concurrent downloads,
 * playback reporting, the gaze call to action and the menu triggers.
 */
using System.IO;
using System.Linq;
using Quarafen.Interface;
using Quarafen.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InterstitialTests : AdWorld
    {
        InterstitialPlacement placement;
        GameObject cta2d, cameraObject;

        /// <summary>
        /// Tests derive variants by string replacement: another video file, video3d instead of
        /// video2d, or no clickthrough URL.
        /// </summary>
        const string Flat = "{\"id\":\"menu-video\",\"requestId\":\"r1\",\"type\":\"interstitial\",\"url\":\"http://cdn.quarafen.example/ad.mp4\",\"adType\":\"video2d\",\"adId\":\"ad1\",\"clickthroughUrl\":\"http://sponsor.example/\"}";

        void Scenes(string placementJson = Flat, int videoMs = 1000)
        {
            Serve("placements/menu-video.json", placementJson);
            Serve("ad.mp4", Mp4(videoMs));
            // placement is reassigned each time Menu is built, so it refers to the current scene's
            // component.
            Engine.RegisterScene("Menu", () => placement = Build("Placement", go => go.AddComponent<InterstitialPlacement>().placementId = "menu-video").GetComponent<InterstitialPlacement>());
            Engine.RegisterScene("QuarafenPlayer", () =>
            {
                // The players are prefabs rather than scene objects, so the launcher's instances
                // carry a (Clone) suffix, which the 360 test checks.
                GameObject Player(string name) { var p = GameObject.CreatePrefab(name); p.AddComponent<MeshRenderer>(); p.AddComponent<MoviePlayer>(); return p; }
                GameObject Cta(string name) => Build(name, b =>
                {
                    b.transform.position = new Vector3(0, 0, 3);
                    b.AddComponent<BoxCollider>();
                    b.AddComponent<CtaButton>().fillRenderer = b.AddComponent<MeshRenderer>();
                });
                cta2d = Cta("Cta2d");
                // The 2D button starts hidden and the 360 button sits behind the camera at z -3;
                // the gaze test waits for cta2d to turn active.
                cta2d.SetActive(false);
                GameObject cta360 = Cta("Cta360");
                cta360.transform.position = new Vector3(0, 0, -3);
                cameraObject = Build("Camera", c =>
                {
                    c.tag = "MainCamera";
                    c.AddComponent<Camera>();
                    c.AddComponent<GazeSelector>().enabled = false;
                    var reticle = new GameObject("Reticle");
                    reticle.transform.SetParent(c.transform, false);
                    reticle.SetActive(false);
                    var launcher = c.AddComponent<InterstitialLauncher>();
                    launcher.reticle = reticle;
                    launcher.cta2dButton = cta2d;
                    launcher.cta360Button = cta360;
                    launcher.player2d = Player("Player2d");
                    launcher.player360 = Player("Player360");
                });
            });
            Engine.LoadFirstScene("Menu");
        }

        /// <summary>
        /// The cached download: the MD5 hash of the video URL plus .mp4 under the persistent data
        /// path.
        /// </summary>
        string VideoFile => Path.Combine(Application.persistentDataPath, "Quarafen", QuarafenUtils.GetMd5Hash("http://cdn.quarafen.example/ad.mp4") + ".mp4");

        [Fact]
        public void A_placement_loads_its_video_once_and_asks_for_the_next_unit()
        {
            Scenes();
            bool ready = false;
            placement.AssetReady += () => ready = true;
            Assert.True(Until(() => placement.VideoIsReady));
            Assert.True(ready);
            Assert.True(File.Exists(VideoFile));
            // A second /placement request and a second unit with a file location show the next
            // unit is fetched ahead. The single /ad.mp4 request shows that one URL is downloaded
            // only once.
            Assert.True(Until(() => Requests("/placement").Count == 2 && AdManager.Instance.activeInterstitialAdUnits.Count == 2 && AdManager.Instance.activeInterstitialAdUnits[1].fileLocation != null));
            Assert.Single(Requests("/ad.mp4"));

            // A second placement with the same id in one scene is deactivated and a message is
            // logged.
            var twin = Build("Twin", go => go.AddComponent<InterstitialPlacement>().placementId = "menu-video");
            Engine.Frame();
            Assert.False(twin.activeSelf);
            Assert.True(Logged("Only one interstitial placement of a given ID is allowed per scene"));
        }

        [Fact]
        public void Unknown_ids_failed_and_empty_downloads_leave_no_ready_video()
        {
            // missing.mp4 is never served, so the placement's unit ends in Error and no video
            // becomes ready.
            Scenes(Flat.Replace("ad.mp4", "missing.mp4"));
            var unknown = Build("Unknown", go => go.AddComponent<InterstitialPlacement>().placementId = "nope");
            Assert.True(Until(() => Logged("Invalid placement ID: [nope]")));
            Assert.True(Until(() => AdManager.Instance.activeInterstitialAdUnits.Any(u => u.PlacementId == "menu-video" && u.currentState == AdUnit.AdUnitState.Error)));
            Assert.False(placement.VideoIsReady);

            // An empty download also leaves the unit in Error rather than Ready.
            Serve("empty.mp4", new byte[0]);
            var empty = Load("empty.mp4");
            Until(() => Ended(empty));
            Assert.Equal(AdUnit.AdUnitState.Error, empty.currentState);
        }

        /// <summary>A video unit of its own, run through the loader.</summary>
        static InterstitialAdUnit Load(string file)
        {
            // Bypasses placements: the unit is loaded directly with a 2D video AdUnitInfo for the
            // given file URL.
            var unit = new InterstitialAdUnit("probe");
            unit.LoadData(new AdUnitInfo(PlacementType.Interstitial, "probe", "video2d", "", "", "http://cdn.quarafen.example/" + file, null));
            return unit;
        }

        /// <summary>
        /// Error and Ready are the two outcomes these tests wait for.
        /// </summary>
        static bool Ended(AdUnit unit) => unit.currentState == AdUnit.AdUnitState.Error || unit.currentState == AdUnit.AdUnitState.Ready;

        [Fact]
        public void Units_loading_at_once_each_take_their_own_video()
        {
            Scenes();
            Serve("b.mp4", Mp4(500));
            Assert.True(Until(() => AdManager.Instance.activeInterstitialAdUnits.Count == 2 && AdManager.Instance.activeInterstitialAdUnits[1].fileLocation != null));
            // This finished load of b.mp4 sets the location that later loads of the same URL must
            // reuse.
            var earlier = Load("b.mp4");
            Assert.True(Until(() => Ended(earlier)));
            var a = Load("ad.mp4");
            var b = Load("b.mp4");
            // a and b load at the same time yet get separate files, while b matches the earlier
            // load of its URL.
            Assert.True(Until(() => Ended(a) && Ended(b)));
            Assert.Equal(earlier.fileLocation, b.fileLocation);
            Assert.NotEqual(a.fileLocation, b.fileLocation);
        }

        [Fact]
        public void A_placement_gone_before_start_up_ends_leaves_its_id_to_the_next_scene()
        {
            // Garage replaces Menu one frame after it loads, before the manager is validated. The
            // placement built there must stay active rather than count as a duplicate, and must
            // still get the video.
            Scenes();
            Engine.Frame();
            InterstitialPlacement next = null;
            Engine.RegisterScene("Garage", () => next = Build("Placement", go => go.AddComponent<InterstitialPlacement>().placementId = "menu-video").GetComponent<InterstitialPlacement>());
            SceneManager.LoadScene("Garage");
            Assert.True(Until(() => State == AdManager.AdManagerState.Validated));
            Engine.Frame();
            Assert.True(next.gameObject.activeSelf);
            Assert.True(Until(() => next.VideoIsReady));
        }

        [Fact]
        public void Playing_a_360_video_reports_impression_and_quartiles_then_frees_the_unit_and_returns()
        {
            // A 360 ad with no clickthrough URL, so the 2D call-to-action button stays hidden.
            Scenes(Flat.Replace(",\"clickthroughUrl\":\"http://sponsor.example/\"", "").Replace("video2d", "video3d"));
            Serve("next.mp4", Mp4(1000));
            Assert.True(Until(() => Requests("/ad.mp4").Any()));
            // Once the first video has been requested, the placement data switches to next.mp4 for
            // the unit fetched after it.
            Serve("placements/menu-video.json", Flat.Replace("ad.mp4", "next.mp4"));
            Assert.True(Until(() => placement.VideoIsReady));
            InterstitialAdUnit unit = AdManager.Instance.activeInterstitialAdUnits[0];
            placement.PlayVideo();
            Engine.Frame();
            Assert.Equal("QuarafenPlayer", SceneManager.GetActiveScene().name);
            Engine.Frame();
            Assert.Equal("Player360(Clone)", ((MoviePlayer)Object.FindObjectOfType(typeof(MoviePlayer))).name);
            Assert.False(cta2d.activeSelf);
            // After the 1 s video the launcher returns to Menu. The log must then hold the
            // request, impression, start-gaze and all four quartile events, and the played unit is
            // removed and its file deleted.
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Menu"));
            Assert.True(Until(() => new[] { "/request {\"eventType\":\"Request\",\"placementId\":\"menu-video\"", "\"eventType\":\"Impression\"", "\"eventType\":\"StartGaze\"",
                "DisplayFirstQuartile", "DisplaySecondQuartile", "DisplayThirdQuartile", "DisplayFourthQuartile" }.All(Sent)));
            Assert.DoesNotContain(unit, AdManager.Instance.activeInterstitialAdUnits);
            Assert.False(File.Exists(unit.fileLocation));
        }

        [Fact]
        public void A_movie_plays_to_its_end_with_nothing_listening()
        {
            // Plays a 1 s movie for 1.5 s with the completion events left null by AdWorld,
            // expecting no NullReferenceException.
            Serve("ad.mp4", Mp4(1000));
            Build("Player", p => { p.AddComponent<MeshRenderer>(); p.AddComponent<MoviePlayer>(); }).GetComponent<MoviePlayer>().InitializeMovie(Path.Combine(adData, "ad.mp4"));
            Engine.Run(1.5f);
            Assert.False(Logged("NullReferenceException"));
        }

        [Fact]
        public void PlayVideo_goes_straight_back_with_nothing_loaded_and_warns_inside_the_player_scene()
        {
            Scenes();
            Engine.RegisterScene("Game", () => { });
            Assert.True(Until(() => State == AdManager.AdManagerState.Validated));
            // No video is ready, so PlayVideo goes straight to the named return scene.
            placement.PlayVideo("Game");
            Engine.Frame();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Engine.LoadFirstScene("QuarafenPlayer");
            // Inside the player scene, any further PlayVideo only logs a warning.
            new InterstitialPlacement().PlayVideo();
            Assert.True(Logged("Unable to play video, as there is currently a video in progress"));
        }

        [Fact]
        public void Gazing_at_the_call_to_action_for_its_time_sends_it_notifies_and_turns_the_ad_off()
        {
            // An 8 s video keeps playback running long enough to gaze at the button.
            Scenes(videoMs: 8000);
            Assert.True(Until(() => placement.VideoIsReady));
            placement.PlayVideo();
            Assert.True(Until(() => cta2d != null && cta2d.activeSelf));
            Assert.True(cameraObject.GetComponent<GazeSelector>().enabled);
            Assert.True(cameraObject.transform.Find("Reticle").gameObject.activeSelf);
            var button = cta2d.GetComponent<CtaButton>();
            Engine.Run(1f);
            Assert.InRange(button.fillRenderer.material.mainTextureOffset.x, 0.3f, 0.5f);
            // Turning 90 degrees away resets the fill to 0, so the gaze time starts over when the
            // camera looks back.
            cameraObject.transform.rotation = Quaternion.Euler(0, 90, 0);
            Engine.Frame();
            Assert.Equal(0f, button.fillRenderer.material.mainTextureOffset.x);
            cameraObject.transform.rotation = Quaternion.identity;
            Engine.Run(1f);
            Assert.False(Sent("CallToAction"));
            // One second after looking back nothing has been sent; 0.6 s more completes the gaze,
            // hides the button, sends the /cta event and posts one notification with title, text
            // and clickthrough URL.
            Engine.Run(0.6f);
            Assert.False(cta2d.activeSelf);
            Assert.True(Until(() => Sent("/cta {\"eventType\":\"CallToAction\"")));
            Assert.Equal(new[] { "Learn More", "Tap to visit sponsored content", "http://sponsor.example/" }, AndroidDevice.notifications.Single());
        }

        [Fact]
        public void The_menu_and_the_sample_trigger_play_only_a_ready_video()
        {
            Scenes();
            var menu = Build("Menu", m =>
            {
                var mm = m.AddComponent<MainMenu>();
                mm.placement = placement;
                mm.conToggle = m.AddComponent<Toggle>();
                mm.bodyToggle = new GameObject("Body").AddComponent<Toggle>();
                Build("Settings", s => s.AddComponent<Settings>().devMode = true);
            }).GetComponent<MainMenu>();
            InterstitialSampleTrigger trigger = null;
            Build("Trigger", t => { trigger = t.AddComponent<InterstitialSampleTrigger>(); trigger.buttonText = t.AddComponent<Text>(); trigger.interstitialControl = placement; });
            Engine.Frame();
            // Before the video is ready the trigger reads as loading and is disabled, and neither
            // PlayAd nor ButtonPressed leaves Menu.
            Assert.Equal("Video is loading...", trigger.buttonText.text);
            Assert.False(trigger.GetComponent<Button>().interactable);
            menu.PlayAd();
            trigger.ButtonPressed();
            Engine.Frame();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            Assert.True(Until(() => placement.VideoIsReady));
            Assert.Equal("Look Here To\nPlay Video", trigger.buttonText.text);
            Assert.True(trigger.GetComponent<Button>().interactable);
            // Once the video is ready the trigger text changes and PlayAd opens the player scene.
            menu.PlayAd();
            Engine.Frame();
            Assert.Equal("QuarafenPlayer", SceneManager.GetActiveScene().name);
        }
    }
}
