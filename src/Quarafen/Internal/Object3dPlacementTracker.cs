/*
 * Tracks whether the player sees and looks at one ad placement and reports this as remote events.
 * Initialize puts the tracker in an unfilled state with a child trigger collider, where Update
 * sends one RequestEvent the first time the slot is gazed at. StartTrackingAdUnit switches to a
 * filled state with the ad's renderers and GameObject. Update then turns per-frame visibility and
 * gaze into enter and leave events with measured durations, plus one request and one impression.
 * EndTrackingAdUnit, OnDestroy and OnApplicationQuit close any open view or gaze span, and Update
 * does nothing until Initialize has run.
 */
using Quarafen.Internal;
using UnityEngine;

namespace Quarafen.Internal {
    public class Object3dPlacementTracker : MonoBehaviour {
        /// <summary>
        /// Set only by StartTrackingAdUnit and cleared by EndTrackingAdUnit; null selects the
        /// unfilled branch in Update.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected AdUnitInfo info;

        private string placementId;
        /// <summary>
        /// Set by Initialize and cleared when IsVisible meets a destroyed renderer, after which
        /// Update does nothing until Initialize runs again.
        /// </summary>
        private bool isReady;

        private float timeInView;
        private float timeInGaze;
        private Renderer[] renderers;

        /// <summary>
        /// Set on quit so OnDestroy, which Unity runs after OnApplicationQuit, does not send the
        /// leave events a second time.
        /// </summary>
        private bool applicationIsQuitting;

        /// <summary>
        /// Each flag lets its event go out once per tracked period. EndTrackingAdUnit clears both,
        /// but StartTrackingAdUnit does not, so a request sent while unfilled is not repeated once
        /// a unit arrives.
        /// </summary>
        private bool hasBeenRequested;
        private bool hasBeenImpressed;

        private GameObject unfilledTrigger;
        private GameObject adUnitGo;

        /// <summary>
        /// Values from the previous frame; Update compares them with the current frame to find the
        /// edges where events are sent.
        /// </summary>
        private bool wasLastVisible;
        private bool wasLastGazed;

        /// <summary>
        /// Farthest camera distance at which the trigger or the ad unit still counts as gazed,
        /// taken from GetMaxDistance.
        /// </summary>
        private float unfilledMaxDistance;
        private float adUnitMaxDistance;

        public void Initialize(string placementId) {
            this.placementId = placementId;

            unfilledTrigger = new GameObject("UnfilledTrigger");
            unfilledTrigger.transform.SetParent(transform);
            unfilledTrigger.transform.localPosition = Vector3.zero;
            unfilledTrigger.transform.localScale = Vector3.one;

            // The trigger gives the empty slot a collider for the gaze raycast in IsGazed to hit
            // while no ad unit is present.
            var collider = unfilledTrigger.AddComponent<BoxCollider>();
            collider.isTrigger = true;

            // Only the width and height of the collider's world bounds count, and the larger of
            // the two is used for the on-screen size test.
            var maxObjectDimension = Mathf.Max(collider.bounds.size.x, collider.bounds.size.y);
            unfilledMaxDistance = GetMaxDistance(RemoteConnectionManager.gazeMinSize, maxObjectDimension);

            isReady = true;
        }

        public void StartTrackingAdUnit(AdUnitInfo data, Renderer[] renderers, GameObject adUnitGo) {
            this.info = data;
            this.renderers = renderers;
            this.adUnitGo = adUnitGo;

            wasLastVisible = false;
            wasLastGazed = false;
            timeInGaze = 0;
            timeInView = 0;

            var maxObjectDimension = 0f;
            // The largest width or height over all renderers sets the size. With an empty array
            // the size and max distance stay 0, and IsVisible returns false, so no gaze is
            // reported.
            foreach (var renderer in renderers) {
                var dimension = Mathf.Max(renderer.bounds.size.x, renderer.bounds.size.y);
                if (dimension > maxObjectDimension) {
                    maxObjectDimension = dimension;
                }
            }
            adUnitMaxDistance = GetMaxDistance(RemoteConnectionManager.gazeMinSize, maxObjectDimension);
            // The trigger is turned off so the raycast hits the ad unit's colliders instead of the
            // empty-slot box.
            unfilledTrigger.SetActive(false);
        }

        public void EndTrackingAdUnit() {
            // The spans still open for the ending unit are closed first.
            if (info != null && wasLastVisible) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveViewEvent(info, timeInView));
            }
            if (info != null && wasLastGazed) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveGazeEvent(info, timeInGaze));
            }
            this.info = null;
            this.adUnitGo = null;
            this.renderers = null;
            // Re-enabling the trigger and clearing the flags returns to the unfilled state, where
            // the next gaze sends a new RequestEvent.
            unfilledTrigger.SetActive(true);
            
            wasLastVisible = false;
            wasLastGazed = false;
            timeInGaze = 0;
            timeInView = 0;
            hasBeenRequested = false;
            hasBeenImpressed = false;
        }

        void OnDestroy() {
            // During quit, OnApplicationQuit has already sent these events, and with no unit there
            // is no open span to close.
            if (applicationIsQuitting || info == null) { return; }

            if (wasLastVisible) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveViewEvent(info, timeInView));
            }

            if (wasLastGazed) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveGazeEvent(info, timeInGaze));
            }
        }

        void OnApplicationQuit() {
            if (info == null) { return; }

            applicationIsQuitting = true;

            if (wasLastVisible) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveViewEvent(info, timeInView));
            }

            if (wasLastGazed) {
                RemoteConnectionManager.SubmitRemoteEvent(new LeaveGazeEvent(info, timeInGaze));
            }
        }

        void Update() {
            if (!isReady) { return; }

            if (info == null) {
                // No current ad unit: We only do request pings
                var isGazed = IsGazed(false, unfilledMaxDistance, unfilledTrigger);

                // Only the rising edge of gaze counts, and hasBeenRequested limits it to one
                // request until EndTrackingAdUnit.
                if (isGazed && !wasLastGazed && !hasBeenRequested) {
                    hasBeenRequested = true;
                    RemoteConnectionManager.SubmitRemoteEvent(new RequestEvent(placementId));
                }
                wasLastGazed = isGazed;
            } else {
                // We have an ad unit: We do all analytics logic
                var isVisible = IsVisible();

                // On the first visible frame the timer restarts at 0 and EnterView is sent, and
                // later frames add Time.deltaTime, so the entry frame adds nothing. Example: three
                // visible frames of 0.02 s followed by a hidden frame send LeaveView with 0.04.
                if (isVisible) {
                    if (wasLastVisible) {
                        timeInView += Time.deltaTime;
                    } else {
                        timeInView = 0;
                        RemoteConnectionManager.SubmitRemoteEvent(new EnterViewEvent(info));
                    }
                } else {
                    if (wasLastVisible) {
                        RemoteConnectionManager.SubmitRemoteEvent(new LeaveViewEvent(info, timeInView));
                    }
                }
                wasLastVisible = isVisible;

                // wasLastVisible already holds this frame's visibility here, so gaze requires the
                // unit to be visible now.
                var isGazed = IsGazed(true, adUnitMaxDistance, adUnitGo);
                if (isGazed) {
                    if (wasLastGazed) {
                        timeInGaze += Time.deltaTime;
                    } else {
                        timeInGaze = 0;

                        // Double-sending a request and impression can happen when an ad unit is replaced
                        if (!hasBeenRequested) {
                            hasBeenRequested = true;
                            RemoteConnectionManager.SubmitRemoteEvent(new RequestEvent(placementId));
                        }
                        // The impression goes out with the first gaze of a unit and is not sent
                        // again until EndTrackingAdUnit clears the flag.
                        if (!hasBeenImpressed) {
                            hasBeenImpressed = true;
                            RemoteConnectionManager.SubmitRemoteEvent(new ImpressionEvent(info));
                        }
                        // EnterGaze is sent on every rising edge of gaze, unlike the request and
                        // impression above.
                        RemoteConnectionManager.SubmitRemoteEvent(new EnterGazeEvent(info));
                    }
                } else {
                    if (wasLastGazed) {
                        RemoteConnectionManager.SubmitRemoteEvent(new LeaveGazeEvent(info, timeInGaze));
                    }
                }
                wasLastGazed = isGazed;
            }
        }

        bool IsVisible() {
            // An empty renderer array counts as not visible.
            if (renderers.Length == 0) { return false; }

            foreach (var renderer in renderers) {
                // Ad units can be removed without use knowing, especially at scene transition time
                if (renderer == null) {
                    // Unity's == null is true for destroyed objects. Clearing isReady stops Update
                    // from reaching the missing renderers on later frames.
                    QuarafenLogger.LogWarning("Ad unit renderer is missing. This is expected if the current scene is being unloaded.");
                    isReady = false;
                    return false;
                } else {
                    // One visible renderer is enough. Renderer.isVisible is true when any camera
                    // renders it, including the scene view camera in the editor.
                    if (renderer.isVisible) { return true; }
                }
            }

            return false;
        }

        bool IsGazed(bool requireVisibility, float maxDistance, GameObject target) {
            // In filled mode the unit must be visible this frame; the unfilled slot skips this
            // test.
            if (requireVisibility && !wasLastVisible) { return false; }
            
            // Check distance
            var cameraPosition = Camera.main.transform.position;
            // Distance and direction are measured to this tracker's position, not to the target
            // object.
            var distance = Vector3.Distance(transform.position, cameraPosition);
            if (distance > maxDistance) { return false; }
            
            // Check angle
            var cameraFacing = Camera.main.transform.forward;
            var playerToAdUnit = gameObject.transform.position - Camera.main.transform.position;
            playerToAdUnit = playerToAdUnit.normalized;
            var currentDotProduct = Vector3.Dot(cameraFacing, playerToAdUnit);
            // The dot product of two unit vectors is the cosine of the angle between them. For
            // example, a threshold of 0.9 accepts directions within about 26 degrees of the
            // camera's forward axis.
            if (currentDotProduct < RemoteConnectionManager.gazeMinDotProduct) { return false; }
            
            // Check blocking
            RaycastHit hit;
            // The ray is cut at the tracker's distance; the first collider hit must be the target or
            // the model's mesh under it that carries the collider, so anything between camera and
            // slot blocks the gaze.
            if (Physics.Raycast(Camera.main.transform.position, transform.position - Camera.main.transform.position, out hit, distance)) {
				// IsChildOf is also true for the target itself, so a hit on the target's own
				// collider or on any descendant counts.
				if (hit.collider.transform.IsChildOf(target.transform)) {
					return true;
				}
				return false;
			}

            // Reached when no collider lies within the ray's length, so neither the target nor any
            // blocker was hit.
            QuarafenLogger.LogError("Expected raycast to hit a collider for " + gameObject.name);
            return false;
        }

        float GetMaxDistance(float pixelSize, float diameter) {
            var cameraSettings = Camera.main;
            // An object of this diameter at distance d covers about diameter/d radians, or
            // diameter/d times Rad2Deg degrees, and that share of the vertical fieldOfView spans
            // Screen.height pixels. Solving for the distance where it covers pixelSize pixels
            // gives this formula. Example: diameter 1, height 1080, pixelSize 100 and fieldOfView
            // 60 give about 10.3.
            return diameter * Mathf.Rad2Deg * Screen.height / (pixelSize * cameraSettings.fieldOfView);
        }
    }
}
