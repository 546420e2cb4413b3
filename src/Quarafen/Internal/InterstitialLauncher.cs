/*
 * Runs one interstitial playback in the scene it belongs to. On Start it takes the pending play
 * operation from AdManager and clears it there. If the ad has a click-through URL, it shows a
 * call-to-action button with gaze selection. It then spawns the 2D or 360 player facing the
 * camera's horizontal direction and starts the movie from the downloaded file. After a successful
 * start it reports impression and start events, plus VAST events for VAST ads, and reports each
 * quartile once as MoviePlayer's static events fire. On completion it unregisters the ad unit,
 * deletes the video file unless another registered unit uses it, and loads the returning scene.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quarafen.Internal
{
    /// <summary>
    /// This class handles all of the initialization and playback for pre-roll video in the QuarafenPlayer scene.
    /// </summary>
    public class InterstitialLauncher : MonoBehaviour
    {
        public GameObject reticle;
        public GameObject cta2dButton;
        public GameObject cta360Button;
        public GameObject player360;
        public GameObject player2d;

        /// <summary>
        /// Copied from AdManager at startup; every handler reads the ad unit and the returning
        /// scene from it.
        /// </summary>
        private AdManager.PlayOperationInfo playOperationInfo;

        private void Start()
        {
            InitializeVideo();
        }

        private void InitializeVideo()
        {
            // Without an AdManager there is no play operation, so nothing is set up and no events
            // are subscribed.
            if (AdManager.Instance == null)
            {
                QuarafenLogger.LogWarning("No video specified to play. Please make sure that the scene 'QuarafenPlayer' wasn't loaded directly or as the initial scene.");
                return;
            }

            playOperationInfo = AdManager.Instance.currentPlayOperationInfo;
            AdManager.Instance.currentPlayOperationInfo = null;     //Nullify the static play operation info so we can recognize stale data

            var cameraTransform = Camera.main.transform;
            // The camera's forward vector flattened onto the horizontal plane. The player is later
            // turned to face it, so camera pitch does not tilt the player.
            var cameraVector = Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up);

            //Instantiate CTA button if CTA URL is present
            if (!string.IsNullOrEmpty(playOperationInfo.adUnit.ctaUrl))
            {
                CtaButton ctaButton;
                
                // The CTA button exists only for flat and 360 video. Any other type, such as
                // Object3d, logs an error and returns to the previous scene before a player is
                // created.
                if (playOperationInfo.adUnit.info.adType == AdType.VideoFlat)
                {
                    ctaButton = cta2dButton.GetComponent<CtaButton>();
                    cta2dButton.SetActive(true);
                }
                else if (playOperationInfo.adUnit.info.adType == AdType.Video360)
                {
                    // The 360 button's CtaButton sits on a child object, which is why
                    // GetComponentInChildren is used here.
                    ctaButton = cta360Button.GetComponentInChildren<CtaButton>();
                    cta360Button.SetActive(true);
                }
                else
                {
                    QuarafenLogger.LogError("Unhandled ad type: " + playOperationInfo.adUnit.info.adType);
                    SceneManager.LoadScene(playOperationInfo.returningScene);
                    return;
                }

                // ctaButton is assigned on both paths that reach this line, because the other
                // branch returns.
                ctaButton.AdUnit = playOperationInfo.adUnit;

                //Enable gaze
                reticle.SetActive(true);
                GetComponent<GazeSelector>().enabled = true;
            }

            //Launch correct player for 2D/360 ads
            GameObject prefab;

            // Any type other than Video360 uses the 2D player. When there is no CTA URL the type
            // is not checked above, so such an ad still plays in 2D.
            if (playOperationInfo.adUnit.info.adType != AdType.Video360)
                prefab = player2d;
            else
                prefab = player360;

            var playerGo = Instantiate(prefab);
            // For example, a camera looking 30 degrees down still yields a player turned only
            // around the vertical axis.
            playerGo.transform.rotation = Quaternion.LookRotation(cameraVector);

            var player = playerGo.GetComponentInChildren<MoviePlayer>();
            
            // If initialization throws, the VAST error event is sent and the game goes back to the
            // previous scene, with no handlers subscribed and no impression reported.
            try {
                // InitializeMovie only stores the path and starts a coroutine, so failures during
                // the delayed start are not caught here.
                player.InitializeMovie(playOperationInfo.adUnit.fileLocation);
            } catch (Exception e) {
                QuarafenLogger.LogError(string.Format("Error initializing MoviePlayer : {0}", e.Message));
                if (playOperationInfo.adUnit.info.isVast)
                {
                    RemoteConnectionManager.SubmitVastEvent(new VastErrorEvent(playOperationInfo.adUnit.info.vastAdData));
                }
                SceneManager.LoadScene(playOperationInfo.returningScene);
                return;
            }

            // Handlers are subscribed only after InitializeMovie returns, and each handler removes
            // itself on its first call.
            MoviePlayer.OnVideoCompleted += HandleVideoCompleted;
            MoviePlayer.OnFirstQuarterCompleted += HandleFirstQuarterCompleted;
            MoviePlayer.OnSecondQuarterCompleted += HandleSecondQuarterCompleted;
            MoviePlayer.OnThirdQuarterCompleted += HandleThirdQuarterCompleted;

            //Submit remote event
            RemoteConnectionManager.SubmitRemoteEvent(new ImpressionEvent(playOperationInfo.adUnit.info));
            RemoteConnectionManager.SubmitRemoteEvent(new EnterGazeEvent(playOperationInfo.adUnit.info));

            // VAST events need the VAST data, which is null for non-VAST ads.
            if (playOperationInfo.adUnit.info.vastAdData != null) {
                RemoteConnectionManager.SubmitVastEvent(new VastImpressionEvent(playOperationInfo.adUnit.info.vastAdData));
                RemoteConnectionManager.SubmitVastEvent(new VastCreativeViewEvent(playOperationInfo.adUnit.info.vastAdData));
                RemoteConnectionManager.SubmitVastEvent(new VastStartEvent(playOperationInfo.adUnit.info.vastAdData));
            }
        }

        void HandleFirstQuarterCompleted()
        {
            // Removing the handler from the static event keeps it from holding a reference to this
            // launcher.
            MoviePlayer.OnFirstQuarterCompleted -= HandleFirstQuarterCompleted;
            RemoteConnectionManager.SubmitRemoteEvent(new FirstQuartileViewedEvent(playOperationInfo.adUnit.info));

            if (playOperationInfo.adUnit.info.vastAdData != null)
            {
                RemoteConnectionManager.SubmitVastEvent(new VastFirstQuartileEvent(playOperationInfo.adUnit.info.vastAdData));
            }
        }

        void HandleSecondQuarterCompleted()
        {
            MoviePlayer.OnSecondQuarterCompleted -= HandleSecondQuarterCompleted;
            RemoteConnectionManager.SubmitRemoteEvent(new SecondQuartileViewedEvent(playOperationInfo.adUnit.info));

            if (playOperationInfo.adUnit.info.vastAdData != null)
            {
                RemoteConnectionManager.SubmitVastEvent(new VastSecondQuartileEvent(playOperationInfo.adUnit.info.vastAdData));
            }
        }

        void HandleThirdQuarterCompleted()
        {
            MoviePlayer.OnThirdQuarterCompleted -= HandleThirdQuarterCompleted;
            RemoteConnectionManager.SubmitRemoteEvent(new ThirdQuartileViewedEvent(playOperationInfo.adUnit.info));

            if (playOperationInfo.adUnit.info.vastAdData != null)
            {
                RemoteConnectionManager.SubmitVastEvent(new VastThirdQuartileEvent(playOperationInfo.adUnit.info.vastAdData));
            }
        }

        /// <summary>
        /// Completion comes from the Android MediaPlayer completion listener and is reported as the
        /// fourth quartile.
        /// </summary>
        void HandleVideoCompleted()
        {
            MoviePlayer.OnVideoCompleted -= HandleVideoCompleted;
            RemoteConnectionManager.SubmitRemoteEvent(new FourthQuartileViewedEvent(playOperationInfo.adUnit.info));

            if (playOperationInfo.adUnit.info.vastAdData != null)
            {
                RemoteConnectionManager.SubmitVastEvent(new VastFourthQuartileEvent(playOperationInfo.adUnit.info.vastAdData));
            }

            //Remove the ad unit from the active ad units to prevent redundant playback
            AdManager.UnregisterInterstitialAdUnit(playOperationInfo.adUnit);

            //Delete the file for this ad unit
            var aui = AdManager.Instance.activeInterstitialAdUnits.FirstOrDefault(a => a.fileLocation == playOperationInfo.adUnit.fileLocation);
            // The file is kept if any unit still registered has the same file location, for
            // example another placement that downloaded the same source URL and so the same
            // MD5-named file.
            if (aui == null)
            {
                // Deletion is keyed by the MD5 hash of the source URL, the same key used to match
                // the file when its load completed.
                FileManager.DeleteAdFromDisk(QuarafenUtils.GetMd5Hash(playOperationInfo.adUnit.SourceUrl));
                QuarafenLogger.LogDebug("Deleted file at location: " + playOperationInfo.adUnit.fileLocation);
            }
            else
            {
                QuarafenLogger.LogDebug("Preserved file at location: " + playOperationInfo.adUnit.fileLocation);
            }

            //Go back to the returning scene
            SceneManager.LoadScene(playOperationInfo.returningScene);
        }
    }
}
