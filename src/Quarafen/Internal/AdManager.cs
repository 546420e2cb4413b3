using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Quarafen.Internal
{
    /// <summary>
    /// Single instance shared across scene loads; its state and per-placement queues persist for
    /// the whole app session.
    /// </summary>
    public sealed class AdManager
    {
        private string _apiKey;
        private string _appId;
        private bool _sandboxMode;
        
        public const string PLUGIN_VERSION_NUMBER = "1.1.0";
        public const string CONFIG_BASE_URL = "http://config.quarafen.example";
        public const string SAMPLE_API_KEY = "<sample-api-key>";
        public const string SAMPLE_APP_ID = "<sample-app-id>";
        private const float MIN_PLACEMENT_DISTANCE = 1.0f;
        
        /// <summary>
        /// invoked when the ad manager's state transitions to another value
        /// </summary>
        public event GenericHandler StateChanged;

        /// <summary>
        /// as a default, the ad manager is uninitialized and awaiting data from the
        /// quarafen internal servers.
        /// </summary>
        private AdManagerState _currentState = AdManagerState.Uninitialized;
        /// <summary>
        /// the current state of the ad mananger. shared values to inform behaviors that rely on the AdManager.
        /// </summary>
        public AdManagerState currentState { get { return _currentState; } }

        /// <summary>
        /// the available spots for storing an ad unit per placement (incluses progressive downloads)
        /// </summary>
        private Dictionary<string, List<Object3dAdUnit>> object3dAdUnitQueuesByPlacementId = new Dictionary<string, List<Object3dAdUnit>>();
        /// <summary>
        /// the available spot for storing an ad unit per interstitial placement. each placement holds at most one ad unit
        /// </summary>
        private Dictionary<string, InterstitialAdUnit> interstitialAdUnitQueuesByPlacementId = new Dictionary<string, InterstitialAdUnit>();

        /// <summary>
        /// a list of all active ad units. useful for centralized handling of play/pause events
        /// </summary>
        private List<InterstitialAdUnit> _activeInterstitialAdUnits = new List<InterstitialAdUnit>();
        public List<InterstitialAdUnit> activeInterstitialAdUnits { get { return _activeInterstitialAdUnits; } }

        /// <summary>
        /// workaround for Unity internal admin issues. Placement transform references are destroyed between scene loads, but not the unique placement ID strings
        /// </summary>
        private Dictionary<string, PlacementAccessor> sceneInterstitialPlacementsByPlacementId = new Dictionary<string, PlacementAccessor>();
        
        /// <summary>
        /// for within-scene oversight of object3d placements (existence check, proximity check)
        /// </summary>
        private List<UnityEngine.Transform> sceneObject3dPlacements = new List<UnityEngine.Transform>();

        /// <summary>
        /// this object manages ad loading and unloading, ad retrieval, and configuration data for ad player. it stores data between and during scene changes, meaning 
        /// that it must be a singleton which we explicitly handle rather than inheriting from unitys singleton class.
        /// </summary>
        private static readonly AdManager _instance = new AdManager();
        public static AdManager Instance
        {
            get
            {
                return _instance;
            }
        }
        public string apiKey { get { return _apiKey; } }
        public string appId { get { return _appId; } }
        public bool sandboxMode { get { return _sandboxMode; } }

        /// <summary>
        /// private constructor forces the creation of an instance from within this class. external immutability enforced through
        /// the static read-only reference instance on the line above.
        /// </summary>
        private AdManager()
        {
        }

        /// <summary>
        /// creates a new interstitial ad unit for the placement, unless one is already held for it.
        /// </summary>
        public static void TryEnqueueInterstitialAdUnit(string placementId)
        {
            // Indexes without a key check, so the placement must already hold a key
            // (RegisterInterstitialPlacement adds it with null first); an unknown id throws
            // KeyNotFoundException.
            if (Instance.interstitialAdUnitQueuesByPlacementId[placementId] != null)
            {
                QuarafenLogger.LogWarning("Placement (id: " + placementId + ") already has the maximum number of ad units in its queue");
            }
            else
            {
                // Each interstitial placement holds at most one ad unit, so a non-null entry
                // blocks any new request until it is cleared back to null.
                Instance.interstitialAdUnitQueuesByPlacementId[placementId] = new InterstitialAdUnit(placementId);
            }
        }

        /// <summary>
        /// Attempts to register an object-3d placement. transform positions for all regitered placements are polled against this
        /// proposed placement, validating that it is a certain distance away from all others.
        /// </summary>
        /// <param name="placementTransform">the placements transform</param>
        /// <returns>whether or not the placement succeeded</returns>
        public static bool TryRegisterObject3dPlacement(UnityEngine.Transform placementTransform)
        {
            Vector3 thisPosition = placementTransform.transform.position;
            foreach (Transform otherPlacementTransform in Instance.sceneObject3dPlacements)
            {
                Vector3 otherPosition = otherPlacementTransform.transform.position;
                // Squared distance is compared against the constant directly, so the effective
                // minimum spacing is its square root; with 1.0 both are 1 unit.
                float sqrDistance = (thisPosition - otherPosition).sqrMagnitude;
                // A placement closer than the minimum to any registered one is rejected and never
                // added to the scene list.
                if (sqrDistance < MIN_PLACEMENT_DISTANCE)
                {
                    return false;
                }
            }
            // The list is rebuilt on every scene load, so spacing is only checked against
            // placements in the current scene.
            Instance.sceneObject3dPlacements.Add(placementTransform);
            return true;
        }
        
        /// <summary>
        /// requests an ad unit from the pool's queue. ad units are dequeued and re-enqueued upon exit of placement zone.
        /// after immediately enqueueing this request, the AdManager asynchronously resolves with the next available placement.
        /// </summary>
        public static void RequestNextObject3dAdUnit(PlacementAccessor placement)
        {
            if (Instance.object3dAdUnitQueuesByPlacementId.ContainsKey(placement.placementId))
            {
                List<Object3dAdUnit> queue = Instance.object3dAdUnitQueuesByPlacementId[placement.placementId];
                if (queue.Count > 0)
                {
                    /// there's already an ad unit in the queue for this placement
                    Object3dAdUnit readyUnit = queue.FirstOrDefault<Object3dAdUnit>(o3au => o3au.Prefab != null);
                    if (readyUnit != null)
                    {
                        // The ready unit is taken out of the queue before hand-off so a second
                        // request cannot receive the same unit.
                        Instance.object3dAdUnitQueuesByPlacementId[placement.placementId].Remove(readyUnit);
                        placement.HandleAdUnitReady(readyUnit);
                    }
                    else
                    {
                        // A unit still loading with no placement assigned is claimed by this
                        // placement instead of starting another download.
                        Object3dAdUnit previewUnit = queue.FirstOrDefault<Object3dAdUnit>(o3au => o3au.PlacementInScene == null);
                        if (previewUnit != null)
                        {
                            previewUnit.PlacementInScene = placement;
                        }
                        else
                        {
                            // Every queued unit is both unloaded and already claimed, so a fresh
                            // unit is started for this placement.
                            EnqueueNewObject3dAdUnit(placement);
                        }
                    }
                }
                else
                {
                    EnqueueNewObject3dAdUnit(placement);
                }

            }
            else
            {
                // The first request for a placement creates its queue; EnqueueNewObject3dAdUnit
                // indexes it directly and needs the key to exist.
                Instance.object3dAdUnitQueuesByPlacementId.Add(placement.placementId, new List<Object3dAdUnit>());
                EnqueueNewObject3dAdUnit(placement);
            }
        }

        /// <summary>
        /// creates a new ad unit for the placement and adds it to that placement's queue
        /// </summary>
        private static void EnqueueNewObject3dAdUnit(PlacementAccessor placement)
        {
            Object3dAdUnit newAdUnit = new Object3dAdUnit(placement);
            Instance.object3dAdUnitQueuesByPlacementId[placement.placementId].Add(newAdUnit);
        }

        /// <summary>
        /// accepts a placement that has registered itself with the ad manager. checks to see if an ad unit is available for this placement, and
        /// if not kicks off the retrieval process.
        /// </summary>
        /// <param name="placement">the placement performing the request. ad unit is returned via its HandleAdUnitReady function.</param>
        public static void RegisterInterstitialPlacement(PlacementAccessor placement)
        {
            // Only one placement per id is kept per scene; a duplicate is deactivated so ready
            // callbacks reach a single placement.
            if (Instance.sceneInterstitialPlacementsByPlacementId.ContainsKey(placement.placementId))
            {
                QuarafenLogger.LogWarning("Only one interstitial placement of a given ID is allowed per scene.");
                placement.Deactivate();
                return;
            }
            else
            {
                /// used to ping the correct placement when an ad unit is ready
                Instance.sceneInterstitialPlacementsByPlacementId.Add(placement.placementId, placement);
            }

            if (!Instance.interstitialAdUnitQueuesByPlacementId.ContainsKey(placement.placementId))
            {
                // A null entry marks a known placement with no ad unit, which
                // TryEnqueueInterstitialAdUnit relies on.
                Instance.interstitialAdUnitQueuesByPlacementId.Add(placement.placementId, null);
            }

            InterstitialAdUnit adUnit = Instance.interstitialAdUnitQueuesByPlacementId[placement.placementId];
            if (adUnit == null)
            {
                /// there's no ad unit available for the given placement... request one!
                TryEnqueueInterstitialAdUnit(placement.placementId);
                return;
            }
            else
            {
                // A unit without a file location is still downloading; the placement is notified
                // later through HandleInterstitialAdUnitReady.
                if(adUnit.fileLocation != null)
                {
                    placement.HandleAdUnitReady(adUnit);
                }
            }
        }
          
        public static void RegisterInterstitialAdUnit(InterstitialAdUnit adUnit)
        {
            // Duplicate registration is refused so play/pause handling never acts twice on one
            // unit.
            if (Instance.activeInterstitialAdUnits.Contains(adUnit))
            {
                QuarafenLogger.LogError("Attempted to register interstitial ad unit that already exists, aborting...");
                return;
            }
            QuarafenLogger.LogDebug("Registered interstitial ad unit with placement ID: " + adUnit.PlacementId);
            Instance.activeInterstitialAdUnits.Add(adUnit);
        }

        public static void UnregisterInterstitialAdUnit(InterstitialAdUnit adUnit)
        {
            if (Instance.activeInterstitialAdUnits.Contains(adUnit))
            {
                Instance.activeInterstitialAdUnits.Remove(adUnit);
                QuarafenLogger.LogDebug("Unregistered interstitial ad unit with placement ID: " + adUnit.PlacementId);
            }
            else
            {
                QuarafenLogger.LogError("Attempted to unregister interstitial ad unit that doesn't exist, aborting...");
            }
        }

        /// <summary>
        /// Called when an ad unit for the given placement is ready to be stored in memory, and handed off the placement for rendering.
        /// </summary>
        /// <param name="placementId">the PlacementId attribute of the appropriate PlacementAccessor</param>
        /// <param name="adUnit">the Ad Unit whose content is ready for retrieval</param>
        public static void HandleInterstitialAdUnitReady(string placementId, InterstitialAdUnit adUnit)
        {
            // The placement may belong to a scene that has since unloaded; in that case the ready
            // unit stays queued for a later registration.
            if (!Instance.sceneInterstitialPlacementsByPlacementId.ContainsKey(placementId))
            {
                return;
            }

            PlacementAccessor placement = Instance.sceneInterstitialPlacementsByPlacementId[placementId];
            placement.HandleAdUnitReady(adUnit);
        }

        /// <summary>
        /// Called when an ad unit for the given placement is not ready for retrieval but instead must be reqeued in the active queue of that placement
        /// </summary>
        /// <param name="placementId">the placementId attribute of the appropriate placementAccessor</param>
        public static void HandleAdUnitFailure(string placementId)
        {
            if (string.IsNullOrEmpty(placementId))
            {
                return;
            }

            // Interstitial ids are checked first; an id present in both dictionaries is treated as
            // interstitial.
            if (Instance.interstitialAdUnitQueuesByPlacementId.ContainsKey(placementId))
            {
                // Clearing to null lets the next registration request a fresh unit.
                Instance.interstitialAdUnitQueuesByPlacementId[placementId] = null;
            }
            else
            {
                /// object3dAd
                if (Instance.object3dAdUnitQueuesByPlacementId.ContainsKey(placementId))
                {
                    // Responses are matched to units in queue order (see LoadAdUnitInfo), so the
                    // failed unit is the first one still without info; First throws if there is none.
                    Instance.object3dAdUnitQueuesByPlacementId[placementId].Remove(
                    Instance.object3dAdUnitQueuesByPlacementId[placementId].First<Object3dAdUnit>(o3au => o3au.info == null));
                }
                else
                {
                    QuarafenLogger.LogError(string.Format("Placement ID {0} not found in ad unit queues.", placementId));
                }
            }
        }

        public static void DequeueObject3dAdUnit(string placementId, Object3dAdUnit adUnit)
        {
            Instance.object3dAdUnitQueuesByPlacementId[placementId].Remove(adUnit);
        }

        public static void DequeueInterstitialAdUnit(string placementId)
        {
            // The slot must be nulled first, otherwise TryEnqueueInterstitialAdUnit sees it
            // occupied and requests nothing.
            Instance.interstitialAdUnitQueuesByPlacementId[placementId] = null;
            TryEnqueueInterstitialAdUnit(placementId);
        }

        /// <summary>
        /// the first time an ad manager tries to load a placement, this function is called after reading from the Quarafen config.
        /// </summary>
        public static void LoadAdUnitInfo(AdUnitInfo info)
        {
            if (info.placementType == PlacementType.Interstitial)
            {
                // Assumes the slot was filled by TryEnqueueInterstitialAdUnit; a null slot throws
                // NullReferenceException.
                Instance.interstitialAdUnitQueuesByPlacementId[info.placementId].LoadData(info);
                return;
            }

            if (info.placementType == PlacementType.Object3d)
            {
                List<Object3dAdUnit> adObjList = Instance.object3dAdUnitQueuesByPlacementId[info.placementId];
                // The config fills the first queued unit that has no info yet, so responses are
                // matched to units in queue order.
                Object3dAdUnit adObj = adObjList.First<Object3dAdUnit>(o3au => o3au.info == null);
                adObj.LoadData(info);
                return;
            }

            QuarafenLogger.LogError("Unexpected placement type: " + info.placementType);
        }

        public class PlayOperationInfo
        {
            public string placementId;
            public InterstitialAdUnit adUnit;
            public string returningScene;
            public PlayOperationInfo(string placementId,InterstitialAdUnit adUnit, string returningScene)
            {
                this.placementId = placementId;
                this.adUnit = adUnit;
                this.returningScene = returningScene;
            }
        }
        /// <summary>
        /// Read by the player scene after load to find the unit to play and the scene to return to.
        /// </summary>
        public PlayOperationInfo currentPlayOperationInfo;
        public void TryLoadPlayerScene(string placementId, InterstitialAdUnit loadedAdUnit, string returningScene)
        {
            InterstitialAdUnit adUnit = loadedAdUnit;
            if(adUnit == null)
            {
                QuarafenLogger.LogInfo("Loaded ad unit is null, skipping video player scene and returning to: " + returningScene);
                // With nothing to play the player scene is skipped and the game goes straight back
                // to the returning scene.
                SceneManager.LoadScene(returningScene);
                return;
            }
            else
            {
                loadedAdUnit = null; //disown this loaded ad unit
            }

            // Only video ads can be played in the player scene; other types log an error and leave
            // the current scene loaded.
            if(adUnit.info.adType != AdType.Video360 && adUnit.info.adType != AdType.VideoFlat)
            {
                QuarafenLogger.LogError(String.Format("Unexpectd ad type [{0}] for video", adUnit.info.adType));
                return;
            }

            currentPlayOperationInfo = new PlayOperationInfo(placementId, adUnit, returningScene);
            // Must be set before the load so the player scene can read it on startup.
            SceneManager.LoadScene("QuarafenPlayer");
        }

        public enum AdManagerState
        {
            Uninitialized,
            AcquiringUserSettings,
            AcquiringConfigurationData,
            Validated,
            FatalError
        }
        
        /// <summary>
        /// sets the state of the ad manager singleton and invokes the appropriate action handlers (synchronous)
        /// </summary>
        /// <param name="targetState"></param>
        public void SetState(AdManagerState targetState)
        {
            // Re-entering the current state is refused, so the side effects below run once per
            // transition.
            if (targetState == _currentState)
            {
                QuarafenLogger.LogError("Invalid operation - Ad manager state is already in target state: " + targetState.ToString());
                return;
            }

            // State is updated before the side effects and StateChanged, so handlers see the new
            // value.
            _currentState = targetState;
            switch (targetState)
            {
                case AdManagerState.AcquiringConfigurationData:
                    RemoteConnectionManager.SubmitConfigurationDataRequest(AdManager.CONFIG_BASE_URL, _apiKey, _appId);
                    break;
                case AdManagerState.Validated:
                    // Pending placement validations are resolved only once configuration has been
                    // validated.
                    Singleton<RemoteConnectionManager>.Instance.ResolvePendingPlacementValidationRequests();
                    RemoteConnectionManager.SubmitRemoteEvent(new BeginSessionEvent(Time.unscaledTime));
                    break;
                case AdManagerState.FatalError:
                    Singleton<RemoteConnectionManager>.Instance.TerminateAllConnections();
                    break;
            }

            if (StateChanged != null)
            {
                StateChanged();
            }
        }
        
        private void AddPersistentSceneObjects()
        {
            // One hidden persistent object hosts the components that must survive scene changes.
            GameObject remoteConnectionManagerGo = new GameObject("QuarafenSingleton");
            remoteConnectionManagerGo.AddComponent<RemoteConnectionManager>();
            remoteConnectionManagerGo.AddComponent<VideoLoadManager>();
            remoteConnectionManagerGo.AddComponent<FileManager>();
            remoteConnectionManagerGo.hideFlags = UnityEngine.HideFlags.HideInHierarchy;
            GameObject.DontDestroyOnLoad(remoteConnectionManagerGo);
        }

        private bool MissingFields()
        {
            // Only an empty string counts as missing; a null id or key passes this check.
            if (_appId == string.Empty || _apiKey == string.Empty)
            {
                bool missingAppId = _appId == string.Empty;
                bool missingApiKey = _apiKey == string.Empty;
                string appIdString = missingAppId ? "appId" : string.Empty;
                // Joins the names only when both are missing, e.g. "appId and apiKey ... were".
                string andString = missingAppId && missingApiKey ? " and " : string.Empty;
                string apiKeyString = missingApiKey ? "apiKey" : string.Empty;

                string logMessage = string.Format("{0}{1}{2}", appIdString, andString, apiKeyString);
                string requiredString = missingAppId && missingApiKey ? "fields" : "field";
                string valueString = missingAppId && missingApiKey ? "were" : "was";

                QuarafenLogger.LogWarning(string.Format("The AdManager {0} {1} {2} not specified. Please retrieve this information from the publisher portal and specify it in the AdManager object.", requiredString, logMessage, valueString));
                return true;
            }
            return false;
        }

        private bool EditorLiveMode()
        {
            return false;
        }

        public void Initialize()
        {
            if (_currentState != AdManagerState.Uninitialized)
            {
                QuarafenLogger.LogWarning(string.Format("AdManager state has already been set to {0}. Initialization aborted.", _currentState.ToString()));
                return;
            }

            // Leaving Uninitialized first makes a second Initialize call abort with a warning.
            SetState(AdManagerState.AcquiringUserSettings);
            AddPersistentSceneObjects();
            
            Singleton<RemoteConnectionManager>.Instance.AppDataLoaded += HandleAppDataLoaded;
        }
        private void HandleAppDataLoaded(string apiKey, string appId, bool sandboxMode)
        {
            // Unsubscribes first so the app data is applied only once.
            Singleton<RemoteConnectionManager>.Instance.AppDataLoaded -= HandleAppDataLoaded;

            _apiKey = apiKey;
            _appId = appId;
            _sandboxMode = sandboxMode;

            // On missing credentials initialization stops silently here and the state stays
            // AcquiringUserSettings.
            if (MissingFields() || EditorLiveMode())
            {
                return;
            }

            // Since RequestAdvertisingIdentifierAsync may block for an indefinite period of time, we need to continue initialization of
            // the SDK while that occurs, therefore doing this after doing the initialization of guaranteed dependency objects.
            // See Unity documentation for RequestAdvertisingIdentifierAsync for more info.
            FileManager.Initialize();
            PlatformServices.Initialize();

            // The handler resets the per-scene placement registries; the lambda cannot be
            // unsubscribed, so it lasts for the session.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => { HandleSceneLoaded(); };

            // A false return means the platform gives no advertising id and no callback will come,
            // so setup continues here without one.
            if (!Application.RequestAdvertisingIdentifierAsync(HandleAdvertisingCallback))
            {
                QuarafenLogger.LogInfo("Advertising ID not provided for platform");
                RemoteConnectionManager.Initialize(null);
                SetState(AdManagerState.AcquiringConfigurationData);
            }
        }

        private void HandleAdvertisingCallback(string advertisingId, bool trackingEnabled, string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                QuarafenLogger.LogError("Error while retrieving advertising ID: " + error);
                // An advertising id error is fatal, ending all connections instead of continuing
                // without an id.
                SetState(AdManagerState.FatalError);
                return;
            }

            RemoteConnectionManager.Initialize(advertisingId);
            SetState(AdManagerState.AcquiringConfigurationData);
        }

        /// <summary>
        /// upon scene load, the registries of interstitial and object-3d placements in the scene are reset
        /// </summary>
        private void HandleSceneLoaded()
        {
            // Placement references from the previous scene are dropped, since their transforms are
            // destroyed on load.
            Instance.sceneInterstitialPlacementsByPlacementId = new Dictionary<string, PlacementAccessor>();
            Instance.sceneObject3dPlacements = new List<Transform>();
        }

        internal void OnApplicationPause(bool pauseStatus)
        {
            // No need to test for currentState == STATE_UNINITIALIZED because the remote connection manager doesn't
            // exist at the time when this SDK is imported into the Unity environment.
            if (currentState == AdManagerState.Validated)
            {
                if (pauseStatus)
                {
                    RemoteConnectionManager.SubmitRemoteEvent(new PauseSessionEvent(Time.unscaledTime));
                }
                else
                {
                    RemoteConnectionManager.SubmitRemoteEvent(new ResumeSessionEvent(Time.unscaledTime));
                }
            }
        }

        internal void OnApplicationQuit()
        {
            // No need to test for currentState == STATE_UNINITIALIZED because the remote connection manager doesn't
            // exist at the time when this SDK is imported into the Unity environment.
            if (currentState == AdManagerState.Validated)
            {
                RemoteConnectionManager.SubmitRemoteEvent(new EndSessionEvent(Time.unscaledTime));
            }
        }
    }
}
