/*
 * Hides a placeholder graphic when the Object3dPlacement on the same object raises AssetReady,
 * which is only caught after Awake subscribes.
 */
using UnityEngine;
using Quarafen.Interface;
using UnityEngine.UI;

namespace Quarafen.Interface
{
    [RequireComponent(typeof(Object3dPlacement))]
	public class PartAd : MonoBehaviour 
    {

		public GameObject deaultGraphic;
		private Object3dPlacement _object3dPlacement;

		void Awake()
		{
			_object3dPlacement = GetComponent<Object3dPlacement> ();
			_object3dPlacement.AssetReady += HandleAssetReady;
		}

		void HandleAssetReady ()
		{
			deaultGraphic.SetActive (false);
		}
	}
}
