/*
 * Each frame casts a ray along this object's forward axis. When the hit object changes, it calls
 * OnLookAt on any CtaButton found there and OnLookAway on the button that was looked at before.
 */
using UnityEngine;

namespace Quarafen.Internal
{
    public class GazeSelector : MonoBehaviour
    {
        GameObject currentlySelectedGo;
        CtaButton currentlySelectedButton;

        void Update()
        {
            GameObject previousSelected = currentlySelectedGo;
            CtaButton previousSelectedButton = currentlySelectedButton;

            RaycastHit hit;
            if (Physics.Raycast(transform.position, transform.forward, out hit))
            {
                currentlySelectedGo = hit.collider.gameObject;

                // Staying on the same object keeps the cached button, so OnLookAt fires once per
                // entry, not once per frame.
                if (currentlySelectedGo != previousSelected)
                {
                    currentlySelectedButton = hit.collider.gameObject.GetComponent<CtaButton>();
                    if (currentlySelectedButton != null)
                    {
                        currentlySelectedButton.OnLookAt();
                    }
                }
            }
            else
            {
                currentlySelectedGo = null;
                currentlySelectedButton = null;
            }

            // This runs after the new target's OnLookAt, and also on a miss, which has already
            // cleared both fields.
            if (previousSelected != null && previousSelected != currentlySelectedGo && previousSelectedButton != null)
            {
                previousSelectedButton.OnLookAway();
            }
        }
    }
}
