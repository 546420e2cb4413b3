/*
 * Ad unit for an interstitial video placement. The constructor registers the unit with AdManager
 * and starts the base state machine, which requests data. LoadData accepts only interstitial data
 * and then downloads the video through the shared VideoLoadManager. The unit subscribes to that
 * manager's progress, completion and error events, unsubscribes on its own completion or on any
 * error, and then reports readiness to AdManager with the cached file path. The source URL and
 * call-to-action strings are computed lazily from either the VAST data or the plain info fields
 * and then cached.
 */
using System;
using UnityEngine;

namespace Quarafen.Internal
{
    [Serializable]
    public class InterstitialAdUnit : AdUnit
    {
        /// <summary>
        /// Path of the downloaded video, set only when the load for this unit's source URL
        /// completes.
        /// </summary>
        private string _fileLocation;
        private string _sourceUrl;
        private string _ctaUrl;
        private string _ctaTitle;
        private string _ctaDescription;

        public InterstitialAdUnit(string placementId)
        {
            // Save placementId
            _placementId = placementId;
            AdManager.RegisterInterstitialAdUnit(this);
            Initialize();
        }

        public string fileLocation
        {
            get { return _fileLocation; }
        }

        public string SourceUrl
        {
            get
            {
                // The URL is cached on the first read that succeeds. While info is null the getter
                // logs an error and returns null, so a later read tries again.
                if (_sourceUrl == null)
                {
                    if (info == null)
                    {
                        QuarafenLogger.LogError("Invalid operation: source URL queried before ad unit info was acquired.");
                        _sourceUrl = null;
                    }
                    else
                    {
                        // VAST ads take the source URL from the parsed VAST data; other ads use
                        // info.resourceUrl.
                        _sourceUrl = info.isVast ? info.vastAdData.sourceUrl : info.resourceUrl;
                    }
                }

                return _sourceUrl;
            }
        }
        public string ctaUrl
        {
            get
            {
                // Requires info to be set by LoadData, because it is read here without a null
                // check; ctaTitle has the same requirement.
                if (_ctaUrl == null)
                {
                    _ctaUrl = info.isVast ? info.vastAdData.inline.clickThroughUri : info.clickThroughUrl;
                }
                return _ctaUrl;
            }
        }
        public string ctaTitle
        {
            get
            {
                if (_ctaTitle == null)
                {
                    _ctaTitle = info.isVast ? info.vastAdData.inline.adTitle : "Learn More";
                }
                return _ctaTitle;
            }
        }

        public string ctaDescription
        {
            get
            {
                if (_ctaDescription == null)
                {
                    _ctaDescription = "Tap to visit sponsored content";
                }
                return _ctaDescription;
            }
        }

        public override void LoadData(AdUnitInfo data)
        {
            // Data for the wrong placement type is rejected with a warning, and the unit stays in
            // AcquiringData with info unchanged.
            if (data == null || data.placementType != PlacementType.Interstitial)
            {
                QuarafenLogger.LogWarning("Invalid configuration for placement (ID: "+PlacementId+"). Check the placement ID to ensure it matches a Interstitial ID and try again.");
                return;
            }

            info = data;

            SetState(AdUnitState.AcquiringAsset);
        }

        protected override void AcquireAsset()
        {
            // Subscribes to shared manager events; the completion and error handlers unsubscribe.
            Singleton<VideoLoadManager>.Instance.OnVideoLoadProgress += HandleLoadProgress;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadComplete += HandleLoadComplete;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadError += HandleLoadError;
            // SourceUrl resolves here because LoadData set info before it switched the state.
            Singleton<VideoLoadManager>.Instance.LoadFromUrl(SourceUrl);
        }

        public void HandleLoadProgress(long bytesLoaded, long bytesTotal)
        {
            QuarafenLogger.LogDeveloper(string.Format("Interstitial download progress: {0}/{1}", bytesLoaded, bytesTotal));
        }

        public void HandleLoadComplete(string fileLocation)
        {
            // The manager's events are shared by all loading units, so a unit takes only the file
            // of its own source URL.
            if (fileLocation != FileManager.GetFileLocation(QuarafenUtils.GetMd5Hash(SourceUrl)))
            {
                // A completion for another unit's file is ignored, and this unit stays subscribed
                // for its own file.
                return;
            }
            QuarafenLogger.LogInfo("Video load complete. File location: "+fileLocation);
            // Unsubscribing keeps later loads by other units from reaching this handler.
            Singleton<VideoLoadManager>.Instance.OnVideoLoadProgress -= HandleLoadProgress;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadComplete -= HandleLoadComplete;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadError -= HandleLoadError;

            _fileLocation = fileLocation;

            SetState(AdUnitState.Ready);
        }

        /// <summary>
        /// The error event carries no URL, so every subscribed unit unsubscribes and enters Error
        /// on any load error.
        /// </summary>
        public void HandleLoadError()
        {
            Singleton<VideoLoadManager>.Instance.OnVideoLoadProgress -= HandleLoadProgress;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadComplete -= HandleLoadComplete;
            Singleton<VideoLoadManager>.Instance.OnVideoLoadError -= HandleLoadError;
            SetState(AdUnitState.Error);
        }

        protected override void HandleReady()
        {
            // Reaching Ready hands the unit to AdManager under its placement ID.
            AdManager.HandleInterstitialAdUnitReady(_placementId, this);
        }
    }
}
