/*
 * Turns a scenario camera toward the controller's target with damped yaw and pitch limited by
 * rotationRange, measured from the rotation it had at Start. One of Update, FixedUpdate or
 * LateUpdate drives CUpdate, chosen by updateType. CUpdate runs while the camera is active or
 * constantLookAt is set, and it may wait until the target passes a screen threshold. Turning off
 * restores the start rotation; turning on snaps straight to the target, and look-at is switched
 * off in direct mode when FOculusHandler reports a headset.
 */
using UnityEngine;

public class FScenarioCameraLookAt : FScenarioCameraBase {

	public TargetScreenEnterMode targetScreenEnterMode;
	public float targetScreenEnterRotStartValue = 0.5f;

	protected Quaternion originalRotation;
	protected Quaternion originalLocalRotation;

	public FUpdateType updateType;
	public FDeltaTimeType deltaTimeType;

	public bool lookAtOn = true;
	public bool constantLookAt = false;


	[SerializeField] protected Vector2 rotationRange = new Vector2(130, 60);
	[SerializeField] protected float followSpeed = 10f;
	protected Vector2 completeRotRangeX;
	protected Vector2 completeRotRangeY;

	private float vDeltaTime = 0;

	protected override void Start ()
	{
		base.Start ();

		originalRotation = thisTransform.rotation;
		originalLocalRotation = thisTransform.localRotation;
		UpdateRotRanges ();
	}

	public virtual void UpdateRotRanges(){
	}

	protected virtual void ResetCameraRot(){
		thisTransform.localRotation = originalLocalRotation;
	}

	public override void ToggleDirectMode (bool st)
	{
		base.ToggleDirectMode (st);

		// Without a headset, look-at is always re-enabled; with one, only the active camera
		// disables it and inactive cameras keep their setting.
		if (isActive && FOculusHandler.OculusIsPresent()) {
			lookAtOn = false;
		} else if (!FOculusHandler.OculusIsPresent()) {
			lookAtOn = true;
		}
	}

	public override void Toggle (bool st, RenderTexture rt = null)
	{
		base.Toggle (st, rt);

		if (!isActive) {
			ResetCameraRot();
		}
		else {
			if (actualTarget != null)
				thisTransform.LookAt (actualTarget);

			if (directMode && FOculusHandler.OculusIsPresent()){
				lookAtOn = false;
			}
		}
	}

	public virtual void Update(){
		if (updateType != FUpdateType.Update)
			return;

		CUpdate();
	}

	public virtual void FixedUpdate(){
		if (updateType != FUpdateType.FixedUpdate)
			return;

		CUpdate ();
	}

	public virtual void LateUpdate(){
		if (updateType != FUpdateType.LateUpdate)
			return;

		CUpdate ();
	}

	public virtual void CUpdate(){
		
		if (isActive || constantLookAt) {
			switch (deltaTimeType) {
				case FDeltaTimeType.SuperDeltaTime:
					vDeltaTime = FMonoTools.superDeltaTime;
					break;

				case FDeltaTimeType.unityFixedDeltaTime:
					vDeltaTime = Time.fixedDeltaTime;
					break;
				
				case FDeltaTimeType.unityDeltaTime:
					vDeltaTime = Time.deltaTime;
					break;
				
				case FDeltaTimeType.unitySmoothDeltaTime:
					vDeltaTime = Time.smoothDeltaTime;
					break;
			}
			
			if (lookAtOn) {
				switch (targetScreenEnterMode) {
					case TargetScreenEnterMode.None:
						LookAtTarget (vDeltaTime);
						break;

					case TargetScreenEnterMode.Left:
						// Each enter mode waits for targetRelativeInfo to cross
						// targetScreenEnterRotStartValue on one axis; for example, Left with the
						// default 0.5 starts turning once x reaches 0.5.
						if (targetRelativeInfo.x >= targetScreenEnterRotStartValue) {
							LookAtTarget (vDeltaTime);
						}
						break;

					case TargetScreenEnterMode.Right:
						if (targetRelativeInfo.x <= targetScreenEnterRotStartValue) {
							LookAtTarget (vDeltaTime);
						}
						break;

					case TargetScreenEnterMode.Top:
						if (targetRelativeInfo.y <= targetScreenEnterRotStartValue) {
							LookAtTarget (vDeltaTime);
						}
						break;

					case TargetScreenEnterMode.Bottom:
						if (targetRelativeInfo.y >= targetScreenEnterRotStartValue) {
							LookAtTarget (vDeltaTime);
						}
						break;
				}
			}
		}
	}

	protected virtual void LookAtTarget(float deltaTime) {
		
		if (actualTarget == null)
			return;

		// Resetting first makes the angles below relative to the start rotation rather than to the
		// previous frame's result.
		thisTransform.localRotation = originalLocalRotation;

		// X AXIS MOTION
		Vector3 virtualPos = thisTransform.InverseTransformPoint( actualTarget.position );

		// The yaw limit uses rotationRange.y and the pitch limit uses rotationRange.x. With the
		// default (130, 60), a target at local (1, 0, 1), 45 degrees off, is held at a yaw of 30.
		float angleX = Mathf.Atan2( virtualPos.x, virtualPos.z ) * Mathf.Rad2Deg;

		// constrain angle to maximum heading angle
		angleX = Mathf.Clamp( angleX, -rotationRange.y * 0.5f, rotationRange.y * 0.5f );

		//turn along heading
		thisTransform.localRotation = originalLocalRotation * Quaternion.Euler( 0, angleX, 0 );

		//Y AXIS MOTION
		virtualPos = thisTransform.InverseTransformPoint( actualTarget.position );

		// Measured again after yawing, so the pitch is taken in the turned frame.
		float angleY = Mathf.Atan2( virtualPos.y, virtualPos.z ) * Mathf.Rad2Deg;

		// constrain angle to maximum heading angle
		angleY = Mathf.Clamp( angleY, -rotationRange.x * 0.5f, rotationRange.x * 0.5f );

		// DeltaAngle takes the shortest way round, so going from 350 toward 10 sets the goal to
		// 370 and the damping does not spin back the long way.
		Vector3 follAng = new Vector3( followAngles.x + Mathf.DeltaAngle( followAngles.x, angleY ), followAngles.y + Mathf.DeltaAngle( followAngles.y, angleX ) );
		followAngles = Vector3.SmoothDamp( followAngles, follAng, ref followVelocity, followSpeed );

		//rotate towards desired angle
		thisTransform.localRotation = originalLocalRotation * Quaternion.Euler( -followAngles.x, followAngles.y, 0f );
		Vector3 re = thisTransform.localEulerAngles;
		re.z = 0f;
		thisTransform.localEulerAngles = re;
	}

	protected Vector3 followAngles;
	protected Vector3 followVelocity;
}
