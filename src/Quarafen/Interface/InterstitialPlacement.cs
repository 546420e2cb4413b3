/*
 * Holds at most one interstitial video ad unit per placement and passes it to the AdManager's
 * player scene, along with the name of the scene to return to. Once the manager is validated, the
 * placement registers an accessor. The manager then calls HandleAdUnitReady, which keeps the first
 * unit and dequeues it. EnqueueVideo asks the manager to queue a unit for this placement id.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Quarafen.Internal;

namespace Quarafen.Interface
{
	public class InterstitialPlacement : Placement 
	{
		PlacementAccessor accessor;
		InterstitialAdUnit loadedAdUnit;

		/// <summary>
		/// True only when the manager is validated and a unit has been stored; nothing in this
		/// class sets loadedAdUnit back to null.
		/// </summary>
		public bool VideoIsReady
		{
			get
			{
				if (AdManager.Instance.currentState != AdManager.AdManagerState.Validated)
				{
					return false;
				}

				return loadedAdUnit != null;
			}
		}

		/// <summary>
		/// Loads the player scene and plays the loaded video ad.
		/// </summary>
		/// <param name="returningSceneName">The name of the screen you want to return to after this interstitial finishes.</param>
		public void PlayVideo(string returningSceneName = "")
		{
			Scene currentScene = SceneManager.GetActiveScene();
			// An active player scene means a video is already in progress, so this call does
			// nothing but warn.
			if (currentScene.name == "QuarafenPlayer")
			{
				QuarafenLogger.LogWarning("Unable to play video, as there is currently a video in progress. Please ensure that the video has finished by checking VideoIsPlaying or by subscribing to OnVideoFinishedPlaying.");
				return;
			}

			// An empty string means return to the current scene: PlayVideo() called from a scene
			// named Menu comes back to Menu.
			string sceneNameToLoadBack = returningSceneName != string.Empty ? returningSceneName : SceneManager.GetActiveScene().name;

			// The request event is submitted before the load is tried, whatever TryLoadPlayerScene
			// then does.
			RemoteConnectionManager.SubmitRemoteEvent(new RequestEvent(this.placementId));
			AdManager.Instance.TryLoadPlayerScene(this.placementId, loadedAdUnit, sceneNameToLoadBack);
		}

		protected override void HandleAdManagerValidated ()
		{
			accessor = ToAccessor();
			AdManager.RegisterInterstitialPlacement(accessor);
		}

		protected override void HandleAdUnitReady (AdUnit adUnit)
		{
			// Only the first unit is kept; later ready calls still raise AssetReady but leave the
			// stored unit unchanged.
			if (this.loadedAdUnit == null) 
			{
				this.loadedAdUnit = (InterstitialAdUnit)adUnit;
				AdManager.DequeueInterstitialAdUnit(this.placementId);
			}

			OnAssetReady();
		}

		public void EnqueueVideo()
		{
			AdManager.TryEnqueueInterstitialAdUnit(this.placementId);
		}
	}
}
