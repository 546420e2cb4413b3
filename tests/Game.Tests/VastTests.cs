/*
 * Checks how VAST video ads are fetched, merged, parsed and chosen for interstitial placements.
 * Helpers build VAST 3.0 documents: a Wrapper that points to the next document, and an InLine ad
 * with tracking, click-through and media files. Placement serves a placement JSON flagged as VAST
 * at the given URL, loads a Menu scene and builds the placement. The tests cover following a
 * wrapper to its inline ad, the error, retry and empty paths, reading each linear creative, and
 * the media file choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarafen.Interface;
using Quarafen.Internal;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class VastTests : AdWorld
    {
        /// <summary>
        /// Pings are checked as GET requests to /track/ plus the name at the end of each URL.
        /// </summary>
        const string T = "http://track.quarafen.example/track/";

        /// <summary>
        /// The wrapper adds its own impression, third-quartile, click and error URLs. It also
        /// repeats "imp-shared" from the inline ad, so the test can check that duplicates are
        /// merged.
        /// </summary>
        static string Wrapper(string next) =>
            "<VAST version=\"3.0\"><Ad><Wrapper><AdSystem>W</AdSystem><VASTAdTagURI>" + next + "</VASTAdTagURI>" +
            "<Error>" + T + "error-w</Error><Impression>" + T + "imp-w</Impression><Impression>" + T + "imp-shared</Impression>" +
            "<Creatives><Creative><Linear><TrackingEvents><Tracking event=\"thirdQuartile\">" + T + "third-w</Tracking></TrackingEvents>" +
            "<VideoClicks><ClickTracking>" + T + "click-w</ClickTracking></VideoClicks></Linear></Creative></Creatives></Wrapper></Ad></VAST>";

        /// <summary>
        /// The inline ad lasts one second. It includes an unknown "bogus" event that must never be
        /// pinged.
        /// </summary>
        static string Inline(params string[] mediaFiles) =>
            "<VAST version=\"3.0\"><Ad><InLine><AdSystem>I</AdSystem><AdTitle>Sponsor</AdTitle>" +
            "<Error>" + T + "error-i</Error><Impression>" + T + "imp-shared</Impression><Impression>" + T + "imp-i</Impression>" +
            "<Creatives><Creative><Linear><Duration>00:00:01</Duration><TrackingEvents>" +
            "<Tracking event=\"start\">" + T + "start-i</Tracking><Tracking event=\"firstQuartile\">" + T + "first-i</Tracking>" +
            "<Tracking event=\"thirdQuartile\">" + T + "third-i</Tracking><Tracking event=\"bogus\">" + T + "bogus</Tracking></TrackingEvents>" +
            "<VideoClicks><ClickThrough>http://sponsor.example/vast</ClickThrough></VideoClicks>" +
            "<MediaFiles>" + string.Concat(mediaFiles) + "</MediaFiles></Linear></Creative></Creatives></InLine></Ad></VAST>";

        static string Media(string url, string type, int bitrate, int width) =>
            "<MediaFile delivery=\"progressive\" type=\"" + type + "\" bitrate=\"" + bitrate + "\" width=\"" + width + "\">" + url + "</MediaFile>";

        InterstitialPlacement Placement(string vastUrl)
        {
            Serve("placements/vast.json", "{\"id\":\"vast\",\"type\":\"interstitial\",\"url\":\"" + vastUrl + "\",\"adType\":\"video2d\",\"vast\":true}");
            Engine.RegisterScene("Menu", () => { });
            Engine.LoadFirstScene("Menu");
            return Build("Placement", go => go.AddComponent<InterstitialPlacement>().placementId = "vast").GetComponent<InterstitialPlacement>();
        }

        [Fact]
        public void A_wrapper_chain_leads_to_the_inline_media_file_and_plays_with_its_pings()
        {
            Serve("w1.xml", Wrapper("http://cdn.quarafen.example/inline.xml"));
            // Of the three files, the 900-bitrate MP4 is chosen over the 500-bitrate MP4 and the
            // WebM. Only that file is served.
            Serve("inline.xml", Inline(Media("http://cdn.quarafen.example/low.mp4", "video/mp4", 500, 1280),
                Media("http://cdn.quarafen.example/ad.mp4", "video/mp4", 900, 1280), Media("http://cdn.quarafen.example/ad.webm", "video/webm", 800, 1280)));
            Serve("ad.mp4", Mp4(1000));
            InterstitialPlacement placement = Placement("http://cdn.quarafen.example/w1.xml");
            Assert.True(Until(() => placement.VideoIsReady));
            InterstitialAdUnit unit = AdManager.Instance.activeInterstitialAdUnits[0];
            Assert.Equal("http://cdn.quarafen.example/ad.mp4", unit.SourceUrl);
            // Tracking URLs are merged with the wrapper's first, and the shared impression appears
            // only once. Event types with no URLs are present as empty lists.
            Assert.Equal(new[] { T + "imp-w", T + "imp-shared", T + "imp-i" }, unit.info.vastAdData.trackingUrlsByType[VastEventType.Impression]);
            Assert.Equal(new[] { T + "third-w", T + "third-i" }, unit.info.vastAdData.trackingUrlsByType[VastEventType.ThirdQuartile]);
            Assert.Empty(unit.info.vastAdData.trackingUrlsByType[VastEventType.SecondQuartile]);
            Assert.Equal("http://sponsor.example/vast", unit.ctaUrl);
            Assert.Equal("Sponsor", unit.ctaTitle);

            // The player scene is registered only now. It holds the launcher with its reticle, 2D
            // call-to-action button and movie player.
            Engine.RegisterScene("QuarafenPlayer", () => Build("Camera", c =>
            {
                c.tag = "MainCamera";
                c.AddComponent<Camera>();
                c.AddComponent<GazeSelector>().enabled = false;
                var launcher = c.AddComponent<InterstitialLauncher>();
                launcher.reticle = new GameObject("Reticle");
                launcher.cta2dButton = Build("Cta", b => b.AddComponent<CtaButton>().fillRenderer = b.AddComponent<MeshRenderer>());
                launcher.player2d = GameObject.CreatePrefab("Player2d");
                launcher.player2d.AddComponent<MeshRenderer>();
                launcher.player2d.AddComponent<MoviePlayer>();
            }));
            placement.PlayVideo();
            // Playing sends every wrapper and inline ping for start, impression and quartiles,
            // plus DisplayFourthQuartile, but never the unknown event.
            Assert.True(Until(() => new[] { "imp-w", "imp-i", "start-i", "first-i", "third-w", "third-i" }.All(p => Sent("GET /track/" + p)) && Sent("DisplayFourthQuartile")));
            Assert.False(Sent("bogus"));
        }

        [Fact]
        public void A_failed_VAST_request_frees_the_placement_for_a_new_unit()
        {
            InterstitialPlacement placement = Placement("http://cdn.quarafen.example/gone.xml");
            // gone.xml is never served, so the request fails. A new unit can still be queued, and
            // the placement is requested a second time without hitting the unit limit.
            Assert.True(Until(() => Logged("Error request vast data")));
            placement.EnqueueVideo();
            Assert.True(Until(() => Requests("/placement").Count == 2));
            Assert.False(Logged("already has the maximum number of ad units"));
        }

        [Fact]
        public void Each_linear_creative_is_read_on_its_own_with_its_skip_offset_in_seconds()
        {
            // Each linear creative gets a 10 s duration, a start ping, a click-through, click
            // tracking and one MP4, all named after its second argument.
            string Linear(string skip, string name) => "<Creative><Linear skipoffset=\"" + skip + "\"><Duration>00:00:10</Duration><TrackingEvents><Tracking event=\"start\">" + T + name +
                "</Tracking></TrackingEvents><VideoClicks><ClickThrough>http://sponsor.example/" + name + "</ClickThrough><ClickTracking>" + T + "click-" + name + "</ClickTracking></VideoClicks>" +
                "<MediaFiles>" + Media("http://cdn.quarafen.example/" + name + ".mp4", "video/mp4", 900, 1280) + "</MediaFiles></Linear></Creative>";
            VastData vast = VastParser.Parse("<VAST version=\"3.0\"><Ad><InLine><Creatives><Creative><CompanionAds><Companion><TrackingEvents><Tracking event=\"creativeView\">" + T +
                "companion</Tracking></TrackingEvents></Companion></CompanionAds></Creative>" + Linear("00:00:02.500", "a") + Linear("25%", "b") + "</Creatives></InLine></Ad></VAST>");
            // The companion's creativeView is not recorded. The start URL comes from the first
            // linear, while click-through and click tracking come from the second one only.
            Assert.False(vast.trackingUris.ContainsKey(VastEventType.CreativeView));
            Assert.Equal(T + "a", vast.trackingUris[VastEventType.Start]);
            Assert.Equal(new[] { T + "click-b" }, vast.clickTrackingUris);
            Assert.Equal("http://sponsor.example/b", vast.clickThroughUri);
            // "00:00:02.500" is 2.5 s, and "25%" of the 10 s duration is also 2.5 s.
            Assert.Equal(new[] { 2.5f, 2.5f }, vast.mediaFiles.Select(m => m.skipOffset));
        }

        [Fact]
        public void No_usable_media_file_pings_the_error_urls_and_fails_the_unit()
        {
            // Only the error URL is checked. The failed unit leaves the video not ready, and a.mp4
            // is never downloaded.
            Serve("inline.xml", Inline(Media("http://cdn.quarafen.example/a.webm", "video/webm", 900, 1280),
                Media("http://cdn.quarafen.example/a.mp4", "video/mp4", 300, 1280), Media("http://cdn.quarafen.example/b.mp4", "video/mp4", 0, 640)));
            InterstitialPlacement placement = Placement("http://cdn.quarafen.example/inline.xml");
            Assert.True(Until(() => Sent("GET /track/error-i")));
            Engine.Run(0.5f);
            Assert.False(placement.VideoIsReady);
            Assert.True(Requests("/placement").Count >= 1);
            Assert.Empty(Requests("/a.mp4"));
        }

        [Fact]
        public void An_empty_VAST_document_is_asked_for_again_five_times()
        {
            Serve("empty.xml", "<VAST version=\"3.0\"></VAST>");
            Placement("http://cdn.quarafen.example/empty.xml");
            Assert.True(Until(() => Logged("Could not fill VAST request after 5 retries.")));
            // Six requests are the first attempt plus five retries.
            Assert.Equal(6, Requests("/empty.xml").Count);
        }

        [Theory]
        [InlineData("0:640,0:800,0:1920", "0:800")]
        [InlineData("500:1920,700:640,900:640", "700:640")]
        [InlineData("300:300", "300:300")]
        [InlineData("300:300,0:640", null)]
        public void The_media_file_is_the_lowest_mp4_of_enough_bitrate_or_width(string files, string chosen)
        {
            var collection = new VastAdDataCollection
            {
                inline = new VastData
                {
                    mediaFiles = files.Split(',').Select(f => f.Split(':')).Select(f =>
                        new VastMediaFile("http://cdn/" + f[0] + ":" + f[1], "progressive", "video/mp4", int.Parse(f[0]), int.Parse(f[1]), 0, false, TimeSpan.Zero, 0)).ToList()
                }
            };
            Assert.Equal(chosen != null, collection.ResolveMediaFile());
            if (chosen != null) Assert.Equal("http://cdn/" + chosen, collection.sourceUrl);
        }
    }
}
