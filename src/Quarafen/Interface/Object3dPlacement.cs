/*
 * Shows a 3D model ad inside the box given by the placement's scale. After validation it claims
 * its position with the AdManager and disables itself if refused. It then adds a tracker and
 * requests a unit. The first ready unit is instantiated, scaled uniformly to fit the box, aligned,
 * parented to the tracker and given a trigger collider. RevolveAd destroys the current model and
 * requests another, while PrefetchNextAd only requests. The tracker is created before the
 * accessor, and both activation and deactivation use it.
 */
using UnityEngine;
using Quarafen.Internal;

namespace Quarafen.Interface
{
	/// <summary>
	/// A placement that shows a 3D model ad scaled to fit its bounds.
	/// </summary>
	public class Object3dPlacement : Placement 
	{
		/// <summary>
		/// Gizmo colour; gizmoMesh, when set, is drawn instead of the wire box, and modelAlignment
		/// picks the Bottom or Middle placement of the model.
		/// </summary>
		public Color color = Color.cyan;
		public Mesh gizmoMesh;
		public Object3dAlignment modelAlignment;

		PlacementAccessor accessor;
		Object3dAdUnit loadedAdUnit;
		/// <summary>
		/// The instantiated model, destroyed and cleared by TryDeactivateCurrentAdUnit.
		/// </summary>
		GameObject activeAdUnitModel;
		Object3dPlacementTracker tracker;

		protected override void Initialize ()
		{
			base.Initialize ();

			// Destroy the stub child at index 1, if there is one.
			if (transform.childCount > 1)
			{
				Transform stub = transform.GetChild(1);
				Destroy(stub.gameObject);
			}
		}

		protected override void HandleAdManagerValidated ()
		{
			// A refused registration disables this object, so no tracker is added and no unit is
			// requested.
			if (!AdManager.TryRegisterObject3dPlacement(this.transform))
			{
				this.gameObject.SetActive(false);
				QuarafenLogger.LogWarning("An Object3dPlacement has been positioned too close to another placement and has been disabled");
				return;
			}

			// The tracker is added before the accessor exists, so it is ready when the manager
			// delivers a unit to ActivateAdUnit.
			tracker = this.gameObject.AddComponent<Object3dPlacementTracker>();
			tracker.Initialize(placementId);

			accessor = ToAccessor();
			AdManager.RequestNextObject3dAdUnit(accessor);
		}

		/// <summary>
		/// Clearing loadedAdUnit first lets the next ready unit be accepted and shown.
		/// </summary>
		public void RevolveAd()
		{
			TryDeactivateCurrentAdUnit();
			AdManager.RequestNextObject3dAdUnit(accessor);
		}

		/// <summary>
		/// While a unit is still loaded, the unit that arrives from this request only raises
		/// AssetReady and is not shown.
		/// </summary>
		public void PrefetchNextAd()
		{
			AdManager.RequestNextObject3dAdUnit(accessor);
		}

		protected override void HandleAdUnitReady (AdUnit adUnit)
		{
			// A unit is only taken when none is shown, and it is dequeued before its model is
			// built.
			if (this.loadedAdUnit == null) 
			{
				this.loadedAdUnit = (Object3dAdUnit)adUnit;
				AdManager.DequeueObject3dAdUnit(this.placementId, this.loadedAdUnit);
				ActivateAdUnit(loadedAdUnit);
				
			}

			OnAssetReady();

		}

		/// <summary>
		/// Builds the model from the unit's prefab and merges the mesh-space bounds of every mesh.
		/// It scales the model by the tightest axis ratio to the placement box, then aligns it.
		/// Next it parents the model to the tracker, adds a trigger collider matching the bounds,
		/// and starts tracking.
		/// </summary>
		void ActivateAdUnit(Object3dAdUnit adUnit)
		{
			activeAdUnitModel = GameObject.Instantiate(adUnit.Prefab);
			Renderer[] renderers = activeAdUnitModel.GetComponentsInChildren<Renderer>();

			// This is to automagically scale and collider up the model that was created
			Bounds allBounds = new Bounds();
			bool hasBounds = false;
			MeshRenderer meshRenderer;

			// Each renderer is cast to MeshRenderer and read through its MeshFilter; meshes with
			// no shared mesh are logged and left out of the bounds.
			for(int i = 0; i < renderers.Length; i++)
			{
				meshRenderer = (MeshRenderer) renderers[i];
				MeshFilter meshFilter = meshRenderer.gameObject.GetComponent<MeshFilter>();

				if(meshFilter.sharedMesh == null)
				{
					QuarafenLogger.LogError( 
						string.Format("[{0}] has null sharedMesh for gameObject [{1}]", adUnit.Prefab.name, meshFilter.gameObject.name) );
					continue;
				}

				foreach(Material mat in meshRenderer.materials)
				{
					// Each material instance on the mesh gets the shader found under this name.
					mat.shader = Shader.Find("Legacy Shaders/Diffuse");
				}

				Bounds meshBounds = meshFilter.sharedMesh.bounds;
				// The first mesh's bounds start the combined bounds, so the origin is included only
				// when a mesh covers it. Mesh bounds are in local space, ignoring child transforms.
				if (!hasBounds)
				{
					allBounds = meshBounds;
				}
				// A zero-size mesh is merged here before the size check below logs it.
				allBounds.Encapsulate(meshBounds);
				hasBounds = true;

				Vector3 meshSize = meshBounds.max - meshBounds.min;

				if( meshSize.magnitude <= float.Epsilon )
				{
					QuarafenLogger.LogError( 
						string.Format("[{0}] has mesh [{1}] with no bounds! Check asset.", adUnit.Prefab.name, meshFilter.gameObject.name) );
					continue;
				}
			}

			// The placement box is the tracker's localScale, because the tracker sits on this
			// placement's own object.
			Vector3 placementSize = tracker.transform.localScale;
			Vector3 boundsSize = allBounds.max - allBounds.min;

			// The smallest per-axis ratio makes the model fit on every axis: a box of (2,1,2) and
			// bounds of (4,1,1) give min(0.5,1,2) = 0.5.
			float minimumScaleValue = Mathf.Min(placementSize.x/boundsSize.x, placementSize.y/boundsSize.y, placementSize.z/boundsSize.z);

			// The first renderer's object is the root mesh for both alignment and the collider.
			GameObject rootMesh = renderers[0].gameObject;

			activeAdUnitModel.transform.localScale = new Vector3(minimumScaleValue,minimumScaleValue,minimumScaleValue);
			SetModelAlignment(rootMesh.transform, allBounds, minimumScaleValue);

			// SetParent keeps world values by default, so the scale and position set above survive
			// the reparenting.
			activeAdUnitModel.transform.SetParent(tracker.transform);

			// Create a new box collider
			BoxCollider boxCollider = rootMesh.AddComponent<BoxCollider>();
			boxCollider.isTrigger = true;
			// The collider uses the unscaled mesh-space bounds, which the model's scale then sizes
			// to match the visible mesh.
			boxCollider.center = allBounds.center;
			boxCollider.size = allBounds.size;

			tracker.StartTrackingAdUnit(adUnit.info, renderers, activeAdUnitModel);
			activeAdUnitModel.SetActive(true);
		}

		void SetModelAlignment(Transform rootMeshTransform, Bounds assetBounds, float minimumScaleValue)
		{
			// The offset moves the scaled bounds centre onto the placement centre, and each
			// ancestor's local position is subtracted in turn: a centre of (0,1,0) at scale 0.5
			// gives (0,-0.5,0).
			Vector3 unweightedAlignmentOffset = -assetBounds.center * minimumScaleValue;
			Transform parentTransformer = rootMeshTransform.parent;

			while(parentTransformer != null)
			{
				unweightedAlignmentOffset -= parentTransformer.localPosition * minimumScaleValue;
				parentTransformer = parentTransformer.parent;
			}
			
			Vector3 axisOfRotationPosition = Vector3.zero;
			Vector3 centerOfBaseForRotation = Vector3.zero;

			switch( modelAlignment )
			{
				case Object3dAlignment.Bottom:
					// The drop from the box centre to where the model rests: a box height of 2,
					// extents.y of 1 and scale 0.5 give 1 - 0.5 = 0.5 down along the tracker's up.
					float frontBottomPositionOffset = tracker.transform.localScale.y * 0.5f - assetBounds.extents.y * minimumScaleValue;
					centerOfBaseForRotation = tracker.transform.position + unweightedAlignmentOffset - tracker.transform.up * frontBottomPositionOffset;
					axisOfRotationPosition = tracker.transform.position - tracker.transform.up * frontBottomPositionOffset;
					break;

				case Object3dAlignment.Middle:
				default:
					centerOfBaseForRotation = tracker.transform.position + unweightedAlignmentOffset;
					axisOfRotationPosition =  tracker.transform.position;
					break;
			}

			float angle;
			Vector3 axis;

			// The model is placed unrotated, then turned by the placement's rotation about the
			// pivot, which is the box centre or the base point.
			tracker.transform.rotation.ToAngleAxis(out angle, out axis);

			activeAdUnitModel.transform.position = centerOfBaseForRotation;
			activeAdUnitModel.transform.RotateAround(axisOfRotationPosition, axis, angle);
		}

		/// <summary>
		/// Needs the tracker, so it only works after validation; loadedAdUnit is cleared so the
		/// next ready unit is shown.
		/// </summary>
		void TryDeactivateCurrentAdUnit()
		{
			if(activeAdUnitModel != null)
			{
				Destroy(activeAdUnitModel);
				activeAdUnitModel = null;
			}

			tracker.EndTrackingAdUnit();
			this.loadedAdUnit = null;
		}

		void OnDrawGizmos()
		{
			// Draws gizmoMesh when set, or otherwise a wire box the size of the placement's scale,
			// in the chosen colour.
			Gizmos.color = this.color;
			this.transform.localScale = this.transform.localScale;

			if (this.gizmoMesh != null)
			{
				Gizmos.DrawMesh(this.gizmoMesh, this.transform.localPosition, this.transform.localRotation, this.transform.localScale);
			}
			else
			{
				Gizmos.DrawWireCube(this.transform.position, this.transform.localScale);
			}
		}
	}
}
