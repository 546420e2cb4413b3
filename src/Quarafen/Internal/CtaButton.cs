/*
 * Gaze-activated call-to-action for an interstitial ad. OnLookAt starts a 1.5-second timer, and
 * Update advances it each frame while sliding the fill texture. When the timer reaches the wait,
 * Activate reports the click, sends a VAST click event for VAST ads, posts a notification with the
 * ad's CTA text and URL, and hides the whole ad hierarchy. OnLookAway cancels the timer and resets
 * the fill.
 */
using UnityEngine;
using Quarafen.Internal;

namespace Quarafen.Internal
{
    public class CtaButton : MonoBehaviour
    {
        public InterstitialAdUnit AdUnit { get; set; }

        private const float FILL_OFFSET_MAX = 0.6f;
        private const float ACTIVATION_WAIT = 1.5f;

        public MeshRenderer fillRenderer;

        private float activationTimer;

        private bool activationInProgress;

        void Start()
        {
            fillRenderer.material.mainTextureOffset = Vector2.zero;
        }

        void Update()
        {
            if (activationInProgress)
            {
                activationTimer += Time.deltaTime;
                // The offset's x grows linearly with elapsed time and its y is kept: 0.75 s of the
                // 1.5 s wait gives 0.5 * 0.6 = 0.3.
                fillRenderer.material.mainTextureOffset = new Vector2((activationTimer / ACTIVATION_WAIT) * FILL_OFFSET_MAX, fillRenderer.material.mainTextureOffset.y);

                if (activationTimer >= ACTIVATION_WAIT)
                {
                    activationInProgress = false;
                    Activate();
                }
            }
        }

        public void OnLookAt()
        {
            // Looking at the button again restarts from zero rather than resuming.
            activationTimer = 0.0f;
            activationInProgress = true;
        }

        public void OnLookAway()
        {
            activationInProgress = false;
            // Reset shader properties.
            fillRenderer.material.mainTextureOffset = Vector2.zero;
        }

        private void Activate()
        {
            RemoteConnectionManager.SubmitRemoteEvent(new CallToActionEvent(AdUnit.info));
            if (AdUnit.info.isVast)
            {
                RemoteConnectionManager.SubmitVastEvent(new VastClickTrackingEvent(AdUnit.info.vastAdData));
            }
            PlatformServices.SendNotification(AdUnit.ctaTitle, AdUnit.ctaDescription, AdUnit.ctaUrl);

            // turn the ad off
            gameObject.transform.root.gameObject.SetActive(false);
        }
    }
}
