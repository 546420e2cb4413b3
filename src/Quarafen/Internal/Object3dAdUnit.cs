/*
 * Ad unit for a 3D object placement in the scene. The constructor takes the placement ID from the
 * given PlacementAccessor and starts the data request. LoadData accepts only Object3d data, after
 * which RemoteConnectionManager downloads the prefab under the ad ID. A non-null prefab is stored
 * and the unit becomes Ready, which notifies the placement accessor; a null result moves the unit
 * to Error.
 */
using System;
using UnityEngine;

namespace Quarafen.Internal
{
    [Serializable]
    public class Object3dAdUnit : AdUnit
    {
        public PlacementAccessor PlacementInScene { get; set; }

        private GameObject _prefab;
        public GameObject Prefab
        {
            get { return _prefab; }
        }

        public Object3dAdUnit(PlacementAccessor placementAccessor)
        {
            PlacementInScene = placementAccessor;
            _placementId = placementAccessor.placement.placementId;
            Initialize();
        }

        public override void LoadData(AdUnitInfo data)
        {
            // Null or mismatched data leaves the unit in AcquiringData with info unchanged.
            if (data == null || data.placementType != PlacementType.Object3d)
            {
                QuarafenLogger.LogWarning("Invalid configuration for placement (ID: "+PlacementId+"). Check the placement ID to ensure it matches a 3DObject ID and try again.");
                return;
            }

            info = data;
            
            SetState(AdUnitState.AcquiringAsset);
        }

        protected override void AcquireAsset()
        {
            Singleton<RemoteConnectionManager>.Instance.SubmitPrefabDownload(info.adId, info.resourceUrl, LoadPrefab);
        }

        void LoadPrefab(GameObject prefab)
        {
            if (prefab != null)
            {
                QuarafenLogger.LogInfo("Asset bundle loaded for placement: "+PlacementId);
                
                _prefab = prefab;

                SetState(AdUnitState.Ready);
            }
            else
            {
                QuarafenLogger.LogError("Acquired asset came back null");
                SetState(AdUnitState.Error);
            }
        }

        protected override void HandleReady()
        {
            PlacementInScene.HandleAdUnitReady(this);

        }
    }
}
