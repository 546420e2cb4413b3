/*
 * Bundles a Placement with two callbacks and forwards ad-unit-ready and deactivation calls to them
 * only while the placement reference is not null; placementId reads straight from the placement.
 */
using Quarafen.Internal;
using Quarafen.Interface;
using UnityEngine;

namespace Quarafen.Internal {
    public class PlacementAccessor {

        public Placement placement;

        private AdUnitReadyHandler handleAdUnitReady;
        private GenericHandler deactivatePlacement;

        public PlacementAccessor(Placement placement, AdUnitReadyHandler readyHandler, GenericHandler deactivationHandler) {
            this.placement = placement;
            this.handleAdUnitReady = readyHandler;
            this.deactivatePlacement = deactivationHandler;
        }

        public string placementId {
            get {
                return this.placement.placementId;
            }
        }

        /// <summary>
        /// Setting placement to null turns both forwarding methods into no-ops while the delegates
        /// stay stored.
        /// </summary>
        public void HandleAdUnitReady(AdUnit adUnit) {
            if (this.placement != null) {
                this.handleAdUnitReady(adUnit);
            }
        }

        public void Deactivate() {
            if (this.placement != null) {
                this.deactivatePlacement();
            }
        }
    }
}
