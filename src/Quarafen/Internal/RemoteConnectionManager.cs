/*
 * Handles the ad system's network traffic as a singleton component. Start reads the API key, app
 * ID and verbosity from the streaming-assets settings file, or uses fixed sample values in the
 * sample scene, and raises AppDataLoaded. A configuration response then supplies the server URLs
 * and tuning values and moves the AdManager to Validated; ad-unit requests made before that are
 * held in a queue. Every request runs through SendWebRequest, which restarts timed-out requests,
 * treats only status 200 as success and hands the response to a callback. VAST ads follow wrapper
 * documents to an inline one, and AssetBundle prefabs download one at a time behind a static gate
 * and are cached in memory by URL hash.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;
using Quarafen.Interface;
using QuarafenJson;

namespace Quarafen.Internal
{
    public class RemoteConnectionManager : DependentSingleton<RemoteConnectionManager>
    {
        /// <summary>
        /// Picks the first run of three digits from the STATUS header. For example, "HTTP/1.1 404
        /// Not Found" yields "404", because "1.1" has no three adjacent digits.
        /// </summary>
        private const string STATUS_REGEX = @"\d{3}";

        // AdManager uses these for placement validation attempts before the app ID/API key loading is completed.
        private List<AdUnit> preconfigurationPlacementValidationRequests = new List<AdUnit>();

        /// <summary>
        /// These defaults stay in force until a successful configuration response replaces them.
        /// </summary>
        public static float gazeMinSize = 75.0f;
        public static float gazeMinDotProduct = 0.9f;

        /// <summary>
        /// Seconds a request may run before it is started again. Configuration supplies
        /// milliseconds, so 8000 becomes 8.0.
        /// </summary>
        public static float requestTimeout = 10.0f;

        /// <summary>
        /// This needs a subscriber by the time settings finish loading, or DispatchAppDataLoaded
        /// puts the AdManager into FatalError.
        /// </summary>
        public event InitializationHandler AppDataLoaded;

        /// <summary>
        /// Gate for prefab loads. It is non-null while one bundle load runs, and
        /// StartPrefabAcquisition waits each frame until it is null before starting the next load.
        /// </summary>
        public static IEnumerator loadFromCacheCoroutine = null;
        /// <summary>
        /// Keyed by the MD5 of the bundle URL. A key stored with a null value makes later requests
        /// for that URL report null without downloading again.
        /// </summary>
        public static Dictionary<string, GameObject> cachedAssets = new Dictionary<string, GameObject>();

        /// <summary>
        /// Both are built by InitializeHeaders. Config requests send only Accept; all other
        /// internal requests send the full device and app header set.
        /// </summary>
        private static Dictionary<string, string> _configHeaders = null;
        private static Dictionary<string, string> _genericHeaders = null;

        /// <summary>
        /// A new GUID is made each time Initialize runs and is sent as the session-id header.
        /// </summary>
        private static string _sessionId;
        private static string _advertisingId;
        private static string adServer;
        private static string trackingServer;

        public RemoteConnectionManager()
        {

        }

        /// <summary>
        /// The sample-scene branch skips the settings file and forces Developer logging.
        /// </summary>
        private void Start()
        {
            // If we're in the sample scene - we'll just use QuarafenSample's Ids. this sample
            // visually previews all types of ad placements
            if (SceneManager.GetActiveScene().name.Equals("QuarafenSampleScene"))
            {
                QuarafenLogger.logVerbosity = Verbosity.Developer;
                DispatchAppDataLoaded("YOUR_SAMPLE_API_KEY", "YOUR_SAMPLE_APP_ID", true);
            }
            else
            {
                StartCoroutine(LoadAppData());
            }
        }

        // This component lives on the persistent QuarafenSingleton object, so it hands the
        // application's pause and quit on to the AdManager's session events.
        private void OnApplicationPause(bool pauseStatus)
        {
            AdManager.Instance.OnApplicationPause(pauseStatus);
        }

        private void OnApplicationQuit()
        {
            AdManager.Instance.OnApplicationQuit();
        }

        public IEnumerator LoadAppData()
        {
            string filePath = Application.streamingAssetsPath + "/Quarafen/QuarafenSettings.json";
            WWW www = new WWW(filePath);
            yield return www;

            UserSettings userSettingsJson = JsonUtility.FromJson<UserSettings>(www.text);
            // A missing apiKey or appId puts the AdManager into FatalError instead of raising
            // AppDataLoaded.
            if (userSettingsJson.apiKey != null && userSettingsJson.appId != null)
            {
                // The verbosity string must match a Verbosity member name exactly, case included,
                // since Enum.Parse throws otherwise.
                QuarafenLogger.logVerbosity = (Verbosity)System.Enum.Parse(typeof(Verbosity), userSettingsJson.verbosity);
                DispatchAppDataLoaded(userSettingsJson.apiKey, userSettingsJson.appId, userSettingsJson.sandboxMode);
            }
            else
            {
                QuarafenLogger.LogFatal("There was a problem loading values from QuarafenSettings.json file. Check API Key and App Id values in the Ad Manager Window.");
                AdManager.Instance.SetState(AdManager.AdManagerState.FatalError);
            }
            yield return null;
        }

        private void DispatchAppDataLoaded(string apiKey, string appId, bool sandboxMode)
        {
            // Passes the values to whatever handler subscribed; an event with no subscribers is
            // treated as fatal rather than silently skipped.
            if (AppDataLoaded != null)
            {
                AppDataLoaded(apiKey, appId, sandboxMode);
            }
            else
            {
                QuarafenLogger.LogFatal("Oops! The required call to AdManager.Instance.Initialize() is missing.  Please add this invocation to your code.");
                AdManager.Instance.SetState(AdManager.AdManagerState.FatalError);
            }
        }

        /// <summary>
        /// AdManager's apiKey, appId and sandboxMode are copied into the headers here. They must be
        /// set before this runs, and later changes to them do not reach requests.
        /// </summary>
        public static void Initialize(string advertisingId)
        {
            _sessionId = System.Guid.NewGuid().ToString();
            _advertisingId = advertisingId;
            InitializeHeaders();
        }

        public static void SubmitConfigurationDataRequest(string configBaseUrl, string apiKey, string appId)
        {
            // For example, base "cfg", key "k" and app "a" give "cfg/k/a.json". The request has no
            // body, so it goes out as a GET with the config headers.
            string fullUrl = configBaseUrl + "/" + apiKey + "/" + appId + ".json";
            DispatchInternalWebRequest(fullUrl, null, ProcessConfigurationData, HandleConfigurationError, true);
        }

        public void SubmitAdUnitDataRequest(AdUnit adUnit)
        {
            // The ad server URL is only stored by the configuration response, so requests are held
            // until ResolvePendingPlacementValidationRequests sends them.
            if (AdManager.Instance.currentState == AdManager.AdManagerState.Validated)
            {
                DispatchAdUnitInfoRequest(adUnit);
            }
            else
            {
                preconfigurationPlacementValidationRequests.Add(adUnit);
            }
        }

        public void ResolvePendingPlacementValidationRequests()
        {
            // Sends every held request in the order it was queued, then releases the list.
            foreach (AdUnit adUnit in preconfigurationPlacementValidationRequests)
            {
                DispatchAdUnitInfoRequest(adUnit);
            }
            preconfigurationPlacementValidationRequests = null;
        }

        public static void SubmitRemoteEvent(RemoteEventData eventData)
        {
            // Posts the event JSON to the tracking server plus the event's suffix; the URL is only
            // complete once configuration has set trackingServer. Success is ignored and failures
            // are only logged.
            DispatchInternalWebRequest(trackingServer + eventData.destinationUrlSuffix, eventData.Json, null, HandleSentEventError);
        }

        public static void SubmitVastEvent(IVastEvent vastEvent)
        {
            List<string> urls = vastEvent.trackingUrls;

            // Fires one bare request per tracking URL, with no headers, body or callbacks, so
            // results are not checked.
            foreach (string trackingUrl in urls)
            {
                RemoteConnectionManager.Instance.StartCoroutine(RemoteConnectionManager.Instance.SendWebRequest(trackingUrl, null, null, null, null, null));
            }
        }

        public void SubmitPrefabDownload(string adId, string url, DownloadHandler callback)
        {
            // Returns at once; the callback later receives the prefab, or null on failure.
            StartCoroutine(StartPrefabAcquisition(adId, url, callback));
        }

        public void TerminateAllConnections()
        {
            // Stops every coroutine this component runs, including pending web requests, timeout
            // restarts and VAST retries.
            StopAllCoroutines();
            // A bundle load stopped here never clears the gate itself.
            loadFromCacheCoroutine = null;
        }

        private IEnumerator StartPrefabAcquisition(string adId, string url, DownloadHandler callback)
        {
            // Loads run one after another: each waiting call polls the gate every frame, and the
            // first to find it null claims it. Coroutines all run on the main thread, so two calls
            // cannot claim it in the same check.
            while (loadFromCacheCoroutine != null)
            {
                yield return null;
            }
            loadFromCacheCoroutine = LoadFromCacheOrDownload(url, callback);
            yield return StartCoroutine(loadFromCacheCoroutine);
        }

        private IEnumerator LoadFromCacheOrDownload(string dataSourceURL, DownloadHandler callback)
        {
            // Checks the in-memory dictionary first. Otherwise it fetches the bundle through
            // Unity's disk cache with version 0, loads the bundle's first listed asset as a
            // GameObject, stores and deactivates it, and unloads the bundle while keeping the
            // loaded object. Every path that reaches a callback clears the gate first.
            GameObject prefab = null;

            string urlMd5 = QuarafenUtils.GetMd5Hash(dataSourceURL);

            // Queries local cache for cached AssetBundle built based on md5 of URL.
            // Returns NULL if not found in cache.

            if (cachedAssets.TryGetValue(urlMd5, out prefab))
            {
                if (prefab != null)
                {
                    prefab = cachedAssets[urlMd5];
                }
            }
            else
            {
                // Load AssetBundle from URL. 
                WWW www = WWW.LoadFromCacheOrDownload(dataSourceURL, 0);
                yield return www;

                // If successfully loading bundle from cache or web location - attempt to extract asset/GameObject.
                if (www != null && www.isDone && www.error == null)
                {
                    // Grab AssetBundle from response.
                    AssetBundle bundle = www.assetBundle;
                    // Load Asset from AssetBundle asynchronously - if stored in memory cache - return immediately.
                    AssetBundleRequest request = bundle.LoadAssetAsync(bundle.GetAllAssetNames()[0], typeof(GameObject));
                    yield return request;

                    // The result is stored before the null check, so a bundle whose first asset is
                    // not a GameObject leaves a null entry under this key.
                    cachedAssets[urlMd5] = request.asset as GameObject;
                    if (cachedAssets[urlMd5] == null)
                    {
                        prefab = null;
                        // These early exits release the download, clear the gate and report the
                        // failure with a null prefab.
                        bundle.Unload(false);
                        www.Dispose();
                        loadFromCacheCoroutine = null;
                        callback(null);
                        yield break;
                    }
                    else
                    {
                        prefab = cachedAssets[urlMd5];
                    }

                    // Deactivate original GameObjects to keep from being added to scene.
                    cachedAssets[urlMd5].SetActive(false);

                    // Don't unload assets loaded into scene.
                    bundle.Unload(false);
                    www.Dispose();

                }
                else if (www.error != null)
                {
                    QuarafenLogger.LogWarning("Error while downloading: " + www.error);
                    www.Dispose();
                    loadFromCacheCoroutine = null;
                    callback(null);
                    yield break;
                }
            }
            loadFromCacheCoroutine = null;
            callback(prefab);
        }

        // Convenience method for isolating web request sending until it's more settled
        private static void DispatchInternalWebRequest(string url, string postJson, ResponseHandler successCallback, ResponseHandler errorCallback, bool isConfigRequest = false)
        {
            // Config requests get the minimal header set and everything else gets the generic set.
            // The coroutine runs on RemoteConnectionManager.Instance, so that instance must exist.
            RemoteConnectionManager.Instance.StartCoroutine(RemoteConnectionManager.Instance.SendWebRequest(url, (isConfigRequest) ? _configHeaders : _genericHeaders, postJson, successCallback, errorCallback, null));
        }

        private static void DispatchVastRequest(string url, AdUnitInfo info, ResponseHandler successCallback, ResponseHandler errorHandler)
        {
            // VAST documents are fetched with no headers. The origin wraps the AdUnitInfo so the
            // handlers can follow wrappers and report failures by placement.
            RemoteConnectionManager.Instance.StartCoroutine(RemoteConnectionManager.Instance.SendWebRequest(url, null, null, successCallback, errorHandler, new RemoteOriginData(info)));
        }

        private IEnumerator SendWebRequest(string url, Dictionary<string, string> headers, string postJson, ResponseHandler successCallback, ResponseHandler errorCallback, RemoteOriginData origin)
        {
            // Any JSON body is encoded as UTF-8, which makes the request a POST. The request then
            // waits up to requestTimeout seconds, reads the status and calls one of the two
            // callbacks, or none if that callback is null.
            byte[] postData = null;
            if (postJson != null)
            {
                UTF8Encoding jsonEncoder = new UTF8Encoding();
                postData = jsonEncoder.GetBytes(postJson);
            }

            QuarafenLogger.LogDebug("Sending web request: " + url + ", " + postJson);

            WWW www = new WWW(url, postData, headers);

            // The timer adds Time.deltaTime each frame, so it tracks scaled game time rather than
            // wall time.
            float waitTimer = 0.0f;
            while (!www.isDone && waitTimer < requestTimeout)
            {
                waitTimer += Time.deltaTime;
                yield return null;
            }

            // The status stays 500 whenever the response carries no STATUS header;
            // HandleConfigurationError reports 500 as a host-resolution problem.
            int status = 500;

            if (!www.isDone)
            {
                // An unfinished request is started again from scratch with the same arguments and
                // a fresh timer. This path has no retry limit, and neither callback runs for the
                // abandoned attempt.
                QuarafenLogger.LogInfo("Request timed out, retrying...");
                StartCoroutine(SendWebRequest(url, headers, postJson, successCallback, errorCallback, origin));
                yield break;
            }

            if (www.responseHeaders.ContainsKey("STATUS"))
            {
                status = int.Parse(GetStatus(www.responseHeaders["STATUS"]));
            }
            RemoteResponseData response = new RemoteResponseData(status, www.error, www.text, www.bytes);

            // Only an exact 200 counts as success; any other code, 201 or 204 included, goes to
            // the error callback.
            if (status == 200)
            {
                if (successCallback != null)
                {
                    successCallback(response, origin);
                }
            }
            else
            {
                if (errorCallback != null)
                {
                    errorCallback(response, origin);
                }
            }
        }

        private static void HandleVastDataResponse(RemoteResponseData response, RemoteOriginData origin)
        {
            // Follows a VAST chain one document at a time. Each wrapper is recorded and its tag
            // URI fetched back through this same handler, until an inline document arrives; its
            // tracking URLs and media file are then resolved. Unresolvable results end in
            // AdManager.HandleAdUnitFailure for the placement.
            VastData vastData = VastParser.Parse(System.Text.Encoding.UTF8.GetString(response.bytes));
            if (vastData != null)
            {
                QuarafenLogger.LogDeveloper("Parsed VAST type:" + vastData.adType);
                // If adType is "Wrapper", it will have a sub-vast resource that we need to chase down to obtain
                // the media file

                if (vastData.adType == VastAdType.Wrapper)
                {
                    // Wrappers accumulate in fetch order, and this handler sets no cap on chain
                    // length.
                    origin.adUnitInfo.vastAdData.wrappers.Add(vastData);
                    DispatchVastRequest(vastData.vastAdTagUri, origin.adUnitInfo, HandleVastDataResponse, HandleVastRequestError);
                }
                // If adType is "Inline", it will have the media file defined
                else if (vastData.adType == VastAdType.InLine)
                {
                    origin.adUnitInfo.vastAdData.inline = vastData;

                    // Tracking urls are encoded in the inline stage of VAST
                    origin.adUnitInfo.vastAdData.InitTrackingUrls();

                    // A false result also sends the VAST error event to the tracking URLs just set
                    // up.
                    if (origin.adUnitInfo.vastAdData.ResolveMediaFile())
                    {
                        QuarafenLogger.LogDebug("Vast ad resolved to url: " + origin.adUnitInfo.vastAdData.sourceUrl);
                        RemoteConnectionManager.Instance.HandleAdUnitInfoSuccess(origin.adUnitInfo);
                    }
                    else
                    {
                        VastErrorEvent eventData = new VastErrorEvent(origin.adUnitInfo.vastAdData);
                        SubmitVastEvent(eventData);

                        QuarafenLogger.LogDebug("Could not resolve Vast media file. File types were not compatible, or bitrates too low.");
                        AdManager.HandleAdUnitFailure(origin.adUnitInfo.placementId);
                    }
                }
                else
                {
                    QuarafenLogger.LogError("[HandleVastDataHandler] The adType returned in vast response is not Wrapper or Inline");                
                    AdManager.HandleAdUnitFailure(origin.adUnitInfo.placementId);
                }
            }
            else
            {
                // A response that fails to parse is retried after a two-second delay against the
                // original resource URL, not the last wrapper URL, for up to five retries; the
                // logged attempt number is the count before the increment, starting at 0. The
                // chain is followed again from the start, so its wrappers are gathered anew.
                int retryCount = origin.adUnitInfo.vastAdData.retryCount;
                if (retryCount < VastAdDataCollection.MAX_VAST_RETRIES)
                {
                    origin.adUnitInfo.vastAdData.retryCount += 1;
                    origin.adUnitInfo.vastAdData.wrappers.Clear();
                    QuarafenLogger.LogDeveloper(string.Format("Retrying VAST request, Attempt {0}", retryCount));
                    RemoteConnectionManager.Instance.StartCoroutine(RemoteConnectionManager.Instance.DelayedVastRetry(origin.adUnitInfo.resourceUrl, origin.adUnitInfo));
                }
                else
                {
                    QuarafenLogger.LogInfo(string.Format("Could not fill VAST request after {0} retries.", VastAdDataCollection.MAX_VAST_RETRIES));
                    AdManager.HandleAdUnitFailure(origin.adUnitInfo.placementId);
                }
            }
        }

        private IEnumerator DelayedVastRetry(string url, AdUnitInfo adUnitInfo)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the retry. The retry
            // keeps the same handlers and origin.
            yield return new WaitForSeconds(2f);
            DispatchVastRequest(url, adUnitInfo, HandleVastDataResponse, HandleVastRequestError);
        }



        private static void ProcessConfigurationData(RemoteResponseData response, RemoteOriginData origin)
        {
            // Handles a 200 configuration response. An inactive app is fatal. Otherwise the
            // timeout, server URLs and gaze thresholds are copied into the static fields, and only
            // then is the AdManager set to Validated. Any exception while converting, parsing or
            // reading the result is logged and also ends in FatalError.
            QuarafenLogger.LogDeveloper("Configuration loaded: " + response.text);

            // JsonUtility returns null on an empty body, so configJson.active throws here and
            // lands in the catch as a fatal parse failure, as malformed JSON does.
            try
            {
                string convertedJsonText = QuarafenUtils.ConvertDashToCamelCase(response.text);
                Config configJson = JsonUtility.FromJson<Config>(convertedJsonText);

                if (!configJson.active)
                {
                    QuarafenLogger.LogWarning("This app has been disabled. Please contact Quarafen customer service to re-enable this app.");
                    AdManager.Instance.SetState(AdManager.AdManagerState.FatalError);
                    return;
                }
                else
                {
                    // Converts milliseconds to seconds, so 12000 becomes 12.0.
                    requestTimeout = configJson.requestTimeoutMs / 1000.0f;
                    trackingServer = configJson.trackingServer;
                    adServer = configJson.adServer;
                    gazeMinSize = configJson.gazeMinSize;
                    gazeMinDotProduct = configJson.gazeMinDotProduct;
                }
            }
            catch (System.Exception e)
            {
                QuarafenLogger.LogError("Failed to parse application configuration: " + e.Message);
                AdManager.Instance.SetState(AdManager.AdManagerState.FatalError);
                return;
            }

            QuarafenLogger.LogInfo("Quarafen platform initialized successfully");
            AdManager.Instance.SetState(AdManager.AdManagerState.Validated);
        }

        private void ProcessAdUnitInfo(RemoteResponseData response, RemoteOriginData origin)
        {
            // Handles a 200 ad-unit response. A VAST placement is reported only after
            // HandleVastDataResponse resolves its VAST document; other placements go to the
            // AdManager at once. A parse failure reports the placement ID that was read, which is
            // null when the payload had none.
            QuarafenLogger.LogDebug("Ad unit received: " + response.text);

            AdUnitInfo successfulAdUnitInfo = null;
            string placementId;
            string parseError;

            if (TryParseAdUnitInfo(response.text, out successfulAdUnitInfo, out placementId, out parseError))
            {
                if (successfulAdUnitInfo.isVast)
                {
                    DispatchVastRequest(successfulAdUnitInfo.resourceUrl, successfulAdUnitInfo, HandleVastDataResponse, HandleVastRequestError);
                }
                else
                {
                    HandleAdUnitInfoSuccess(successfulAdUnitInfo);
                }
            }
            else
            {
                AdManager.HandleAdUnitFailure(placementId);
            }
        }

        private void HandleAdUnitInfoSuccess(AdUnitInfo info)
        {
            QuarafenLogger.LogInfo("Received ad unit data for placement: " + info.placementId);
            AdManager.LoadAdUnitInfo(info);
        }

        private static void HandleAdUnitInfoRemoteError(RemoteResponseData response, RemoteOriginData origin)
        {
            // The failure carries a placement ID only when the body marks the placement invalid;
            // paused apps and other errors pass null.
            string invalidPlacementId = null;

            if (response.IsAppPaused())
            {
                QuarafenLogger.LogWarning("App is not live. Please visit the publisher portal to set it to live.");
            }
            else if (response.IsInvalidPlacement(out invalidPlacementId))
            {
                QuarafenLogger.LogWarning(string.Format("Invalid placement ID: [{0}]. Make sure your placement ID is correct and that your placement is live in the developer portal.", invalidPlacementId));
            }
            else
            {
                QuarafenLogger.LogError(string.Format("Placement validation failed - {0}", response.ToString()));
            }

            AdManager.HandleAdUnitFailure(invalidPlacementId);
        }

        private bool TryParseAdUnitInfo(string jsonText, out AdUnitInfo successfulAdUnitInfo, out string placementId, out string parseError)
        {
            // Returns false without an AdUnitInfo in three cases: the id is missing, the payload
            // carries a message, or the type is neither "object3d" nor "interstitial". parseError
            // is set only for the missing id. Object3d units always get a null CTA URL and vast
            // false, whatever the payload says.
            successfulAdUnitInfo = null;
            placementId = null;
            parseError = string.Empty;

            QuarafenJson.Placement placementJson = JsonUtility.FromJson<QuarafenJson.Placement>(jsonText);
            if (placementJson.id != null)
            {
                placementId = placementJson.id;
            }
            else
            {
                parseError = "Placement Id key not present in payload.";
                return false;
            }

            if (placementJson.message != null)
            {
                // Register as failed placement installation
                return false;
            }

            try
            {
                // The catch covers exceptions from the field reads and from AdUnitInfo
                // construction.
                string requestId = placementJson.requestId;
                string placementType = placementJson.type;
                string resourceUrl = placementJson.url;
                string adType = placementJson.adType;
                // A missing adId becomes an empty string; other missing fields stay null.
                string adId = (placementJson.adId == null) ? string.Empty : placementJson.adId;
                string ctaUrl = placementJson.clickthroughUrl;
                bool vast = placementJson.vast;

                switch (placementType)
                {
                    case "object3d":
                        successfulAdUnitInfo = new AdUnitInfo(PlacementType.Object3d, placementId, adType, adId, requestId, resourceUrl, null, false);
                        break;
                    case "interstitial":
                        successfulAdUnitInfo = new AdUnitInfo(PlacementType.Interstitial, placementId, adType, adId, requestId, resourceUrl, ctaUrl, vast);
                        break;
                    default:
                        QuarafenLogger.LogError("Unexpected placement type: " + placementType);
                        return false;
                }
            }
            catch (System.Exception e)
            {
                QuarafenLogger.LogError(string.Format("Received empty placement payload from server: {0}", e.Message));
                return false;
            }
            return true;
        }

        private void DispatchAdUnitInfoRequest(AdUnit adUnit)
        {
            QuarafenLogger.LogInfo("Requesting ad unit for placement: " + adUnit.PlacementId);
            // The body is a one-element JSON array, so placement "p1" gives ["p1"].
            string jsonPostString = string.Format("[\"{0}\"]", adUnit.PlacementId);

            DispatchInternalWebRequest(adServer, jsonPostString, ProcessAdUnitInfo, HandleAdUnitInfoRemoteError);
        }

        private static void HandleConfigurationError(RemoteResponseData response, RemoteOriginData origin)
        {
            // Every branch logs as fatal and ends in FatalError. A status of 500 also covers
            // responses with no STATUS header, since SendWebRequest defaults to 500.
            if (response.status == 404)
            {
                QuarafenLogger.LogFatal("App not found. Please check your API Key and App ID and try again.");
            }
            else if (response.status == 500)
            {
                QuarafenLogger.LogFatal("Unable to resolve host. Please check your internet connection and try again.");
            }
            else
            {
                QuarafenLogger.LogFatal("Connection error sending configuration - " + response.ToString());
            }

            AdManager.Instance.SetState(AdManager.AdManagerState.FatalError);
        }

        private static void HandleSentEventError(RemoteResponseData response, RemoteOriginData origin)
        {
            QuarafenLogger.LogError("Connection error sending event - " + response.ToString());
        }

        private static void HandleVastRequestError(RemoteResponseData response, RemoteOriginData origin)
        {
            QuarafenLogger.LogError("Error request vast data - " + response.ToString());
            AdManager.HandleAdUnitFailure(origin.adUnitInfo.placementId);
        }

        private string GetStatus(string statusHeader)
        {
            Regex regex = new Regex(STATUS_REGEX);
            return regex.Match(statusHeader).Value;
        }

        private static void InitializeHeaders()
        {
            // The dictionaries are rebuilt on each Initialize and shared by every later request of
            // each kind.
            _configHeaders = new Dictionary<string, string>();
            _configHeaders["Accept"] = "application/json";

            _genericHeaders = new Dictionary<string, string>();
            _genericHeaders["Accept"] = "application/json";
            _genericHeaders["apikey"] = AdManager.Instance.apiKey;
            _genericHeaders["appkey"] = AdManager.Instance.appId;
            _genericHeaders["Content-type"] = "application/json";
            _genericHeaders["device-id"] = SystemInfo.deviceUniqueIdentifier;
            // The hmd header joins both names even when one is empty, so a loaded device "X" with
            // an empty model gives "X | ".
            if (VRSettings.loadedDeviceName != string.Empty || VRDevice.model != string.Empty)
            {
                _genericHeaders["hmd"] = VRSettings.loadedDeviceName + " | " + VRDevice.model;
            }
            _genericHeaders["platform"] = Application.platform.ToString();
            _genericHeaders["plugin-version"] = AdManager.PLUGIN_VERSION_NUMBER;
            // Sent as "true" or "false", lowercased from bool.ToString.
            _genericHeaders["sandbox"] = AdManager.Instance.sandboxMode.ToString().ToLower();
            _genericHeaders["session-id"] = _sessionId;

            if (_advertisingId != null)
            {
                _genericHeaders["advertising-id"] = _advertisingId;
            }
        }
    }
}
