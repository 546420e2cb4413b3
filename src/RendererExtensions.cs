/*
 * Renderer extension that tests whether a renderer's bounding box intersects a camera's view
 * frustum; a null camera counts as not visible.
 */
using UnityEngine;

public static class RendererExtensions
{
	public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
	{
		if (camera == null) return false;

		var planes = GeometryUtility.CalculateFrustumPlanes(camera);
		return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
	}
}
