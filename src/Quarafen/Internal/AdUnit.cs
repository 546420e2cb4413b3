/*
 * Base state machine for an ad unit. Initialize moves it to AcquiringData, which submits a data
 * request for this unit to the shared RemoteConnectionManager, and subclasses call SetState to
 * advance from there. Entering AcquiringAsset calls the subclass AcquireAsset, and entering Ready
 * calls HandleReady; Error and Uninitialized trigger no action.
 */
namespace Quarafen.Internal
{
    public abstract class AdUnit
    {
        public enum AdUnitState
        {
            Uninitialized,
            AcquiringData,
            AcquiringAsset,
            Ready,
            Error
        }

        public AdUnitInfo info;
        public AdUnitState currentState = AdUnitState.Uninitialized;

        protected string _placementId;
        public string PlacementId
        {
            get { return _placementId; }

        }

        protected void Initialize()
        {
            SetState(AdUnitState.AcquiringData);
        }

        protected void SetState(AdUnitState targetState)
        {
            // Re-entering the current state does nothing, so a repeated SetState never re-submits
            // a request or fires HandleReady twice.
            if (targetState == currentState) return;

            // The state is stored before the switch, so a handler that calls SetState again sees
            // the new state.
            currentState = targetState;

            switch (targetState)
            {
                case AdUnitState.AcquiringData:
                    Singleton<RemoteConnectionManager>.Instance.SubmitAdUnitDataRequest(this);
                    break;
                case AdUnitState.AcquiringAsset:
                    AcquireAsset();
                    break;
                case AdUnitState.Ready:
                    HandleReady();
                    break;
            }
        }

        protected abstract void HandleReady();

        public abstract void LoadData(AdUnitInfo info); // called when ad unit data request downloads

        protected abstract void AcquireAsset(); // called when URL resource is retrieved

    }
}
