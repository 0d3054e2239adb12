using UnityEngine;

public partial class FMassObjectHandler<TObject> where TObject : class
{
	/// <summary>
	/// The main camera's view on the ground plane: a triangle from the camera to the left and right
	/// ends of its far plane, seen from above. False (no FOV culling) without a camera, or when the
	/// camera looks straight down or its horizontal view is 180 degrees or wider.
	/// </summary>
	protected virtual bool GetWorldFOV(out Triangle worldFov)
	{
		worldFov = new Triangle();
		Camera cam = Camera.main;
		if (!cam)
			return false;

		Transform camTr = cam.transform;
		Vector3 forward = camTr.forward;
		forward.y = 0f;
		if (forward.sqrMagnitude < 1e-6f)
			return false;
		forward.Normalize();

		float halfFov = Mathf.Atan(Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * cam.aspect);
		if (halfFov >= Mathf.PI * 0.5f - 1e-3f)
			return false;

		float edgeLength = cam.farClipPlane / Mathf.Cos(halfFov);
		Vector3 origin = camTr.position;
		float halfFovDeg = halfFov * Mathf.Rad2Deg;
		worldFov = new Triangle(origin,
			origin + Quaternion.Euler(0f, -halfFovDeg, 0f) * forward * edgeLength,
			origin + Quaternion.Euler(0f, halfFovDeg, 0f) * forward * edgeLength);
		return true;
	}
}
