/*
 * Base for placements. On Start it checks placementId and follows the state of the AdManager
 * singleton. If the manager is already validated, the subclass's HandleAdManagerValidated runs at
 * once. If the manager is uninitialized it is started, and the placement waits on StateChanged
 * until the manager validates or fails. Subclasses give the manager an accessor built from this
 * placement, its unit-ready handler and DeactivatePlacement, and raise AssetReady through
 * OnAssetReady.
 */
using UnityEngine;
using Quarafen.Internal;

namespace Quarafen.Interface
{
	/// <summary>
	/// The base class for a placement type. A Placement is an asset that will automatically show an ad, whether it's a video ad or an interstitial.
	/// </summary>
	public abstract class Placement : MonoBehaviour 
	{
		public string placementId;

		public event GenericHandler AssetReady;

		void Start() 
		{
			Initialize ();
		}

		protected abstract void HandleAdManagerValidated();
		protected abstract void HandleAdUnitReady (AdUnit adUnit);

		protected PlacementAccessor ToAccessor()
		{
			// The accessor lets the manager call back into this instance for ready units and for
			// deactivation.
			return new PlacementAccessor(this, HandleAdUnitReady, DeactivatePlacement);
		}

		protected virtual void Initialize()
		{
			// A null or empty id disables the object before the manager is touched.
			if (string.IsNullOrEmpty(placementId))
			{
				QuarafenLogger.LogWarning("No placement ID was specificed. Please ensure that your placements all have IDs and try again.");
				this.gameObject.SetActive(false);
				return;
			}

			// Uninitialized starts the manager and falls through to subscribe; so does any other
			// state that is neither validated nor fatal.
			if (AdManager.Instance.currentState == AdManager.AdManagerState.Uninitialized) 
			{
				AdManager.Instance.Initialize();
			} 
			else if (AdManager.Instance.currentState == AdManager.AdManagerState.Validated) 
			{
				HandleAdManagerValidated();
				return;
			}
			else if (AdManager.Instance.currentState == AdManager.AdManagerState.FatalError)
			{
				QuarafenLogger.LogWarning("A Placement has been created, but the AdManager is in a fatal state.");
				return;
			}

			// Reached only for states that still need to change, so validation or failure is
			// handled later in HandleAdManagerStateChange.
			AdManager.Instance.StateChanged += HandleAdManagerStateChange;
		}

		void OnDestroy()
		{
			// A placement gone before the manager settles must not be called back.
			AdManager.Instance.StateChanged -= HandleAdManagerStateChange;
		}

		protected void DeactivatePlacement()
		{
			this.gameObject.SetActive(false);
			return;
		}

		protected void OnAssetReady()
		{
			// With no subscribers, nothing is raised.
			if(AssetReady != null)
			{
				AssetReady();
			}
		}

		/// <summary>
		/// Intermediate states keep the subscription; a validated or fatal state is handled once
		/// and then unsubscribes.
		/// </summary>
		void HandleAdManagerStateChange()
		{
			if (AdManager.Instance.currentState == AdManager.AdManagerState.Validated) 
			{
				HandleAdManagerValidated();
			}
			else if (AdManager.Instance.currentState == AdManager.AdManagerState.FatalError)
			{
				DeactivatePlacement();
			}
			else
			{
				return;
			}
			
			AdManager.Instance.StateChanged -= HandleAdManagerStateChange;
		}
	}
}
