using UnityEngine;

/// <summary>
/// This sensor considers a frustum in 3d space
/// </summary>
public class FTSysSensorFrustum:FTSysSensorBase
{
	[Header("Frustum Sensor")]
	public float nearPlane=0.01f;
	public float farPlane=1000f;
	[Range(0f,150f)]
	public float fieldOfView=60f;
	public float aspectRatio=4f/3f;
	//if true, the frustum will be the same as the main camera
	public bool syncWithMainCamera=false;
	//used by both sensors, cache for performance purposes.
	protected Matrix4x4 projectionMatrix;
	protected Plane[] frustumPlanes;
	
	
	/// <summary>
	/// Instead of detecting targets inside the frustum, detects all targets in range but outside the frustum.
	/// </summary>
	[Tooltip("Instead of detecting targets inside the frustum, detects all targets in range but outside the frustum.")]
	public bool inverseTargetingMode=false;
	
	/*
	 * TransformSensor interface
	 */	
	protected override void RegisterEvents(){
		// The subscription is made only when syncing is on at registration time, so turning
		// syncWithMainCamera on later does not start listening for camera changes.
		if(syncWithMainCamera){
			GameController.onCameraChange+=OnCameraChange;
		}
	}
	
	/// <summary>
	/// Removing a handler that was never added is harmless for C# events, so this runs without
	/// checking the flag.
	/// </summary>
	protected override void DeregisterEvents(){
		GameController.onCameraChange-=OnCameraChange;
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		if(syncWithMainCamera){
			// Pulls the camera values right away instead of waiting for the first camera change;
			// the argument is not read.
			OnCameraChange(0);
		}
	}
	
	void OnCameraChange(int cId){
		if(syncWithMainCamera && GameController.actualGameCamera!=null){
			fieldOfView=GameController.actualGameCamera.fieldOfView;
			// Aspect comes from the screen, not from the camera, so a camera that renders to a
			// sub-rect gets a different frustum.
			aspectRatio=(float)Screen.width/Screen.height;
		}
	}
		
	/// <summary>
	/// Initializes the sensor.
	/// </summary>
	public override void InitializeSensor(){
		ResetProjectionMatrix();
	}
	
    void ResetProjectionMatrix(){
		CameraUtils.ProjectionMatrix(nearPlane, farPlane, fieldOfView, aspectRatio, out projectionMatrix);
        frustumPlanes=GeometryUtility.CalculateFrustumPlanes(projectionMatrix);			
	}
	
    /// <summary>
    /// test a specific entity regarding this sensor
    /// </summary>
    public override bool TestSensor(Transform relativeTo, FTarget testTarget){
		if(syncWithMainCamera){
			if(GameController.actualGameCamera!=null){
				fieldOfView=GameController.actualGameCamera.fieldOfView;
			}
			// While syncing, the matrix and planes are rebuilt on every test, because the field of
			// view may have changed since the last one.
			ResetProjectionMatrix();
		}
		Bounds testBounds=testTarget.GetRelativeSpaceBounds(relativeTo);
		//flip z
		Vector3 center=testBounds.center;
		// The relative-space bounds look down +z while the projection frustum looks down -z, so
		// the center is mirrored to match.
		center.z*=-1;
		testBounds.center=center;
		if(inverseTargetingMode){
			//only if close enough
			if(testBounds.center.magnitude<=farPlane){
				if(!GeometryUtility.TestPlanesAABB(frustumPlanes, testBounds)){
					return true;
				}
			}
		}else{
			if(GeometryUtility.TestPlanesAABB(frustumPlanes, testBounds)){
				return true;
			}
		}
		return false;
    }
}
