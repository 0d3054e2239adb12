/*
 * Turns device accelerometer readings into roll and pitch control values in the range -1 to 1, for
 * landscape screens only. Turning processing on through precessAcceleration calls Calibrate, which
 * points gravityTransform along the current gravity and copies its axes into storedGravity as the
 * reference frame. While processing is on, Update re-reads gravity every frame and recalibrates
 * whenever the screen orientation changes. roll and pitch project the live gravity onto the stored
 * up and right axes, scale the result by speed and clamp it.
 */
using UnityEngine;
using System;

#pragma warning disable 0108, 0219, 0162, 0164, 0168

[Serializable]
public class AccelerometerHandler : MonoBehaviour
{
	protected bool p_processAccelerometer;
	protected UnityEngine.ScreenOrientation screenOrientation;
	/// <summary>
	/// Reference axes from the last calibration; Start creates a default one, and until then the
	/// precessAcceleration setter refuses to turn processing on.
	/// </summary>
	protected AccelerometerHandler.GravityInfo storedGravity;
	public UnityEngine.Transform gravityTransform = default(UnityEngine.Transform);
	public float minSpeed = 1f;
	public float speed = 2f;
	public float maxSpeed = 10f;
	protected UnityEngine.Vector3 gravity;
	
	public virtual void Start()
	{
		if (storedGravity == null)
		{
			storedGravity = new AccelerometerHandler.GravityInfo();
		}
		
		// Keeps an inspector value inside the range, e.g. speed 15 with the defaults becomes 10.
		this.speed = UnityEngine.Mathf.Clamp(speed, minSpeed, maxSpeed);
		
		UnityEngine.Debug.Log("AccelerometerHandler: speed == " + this.speed);
	}
	
	public virtual void Update()
	{
		if (this.p_processAccelerometer)
		{
			// The stored axes are only valid for the orientation they were taken in, so a rotation
			// of the screen forces a new calibration before gravity is used.
			if (UnityEngine.Screen.orientation != screenOrientation)
			{
				this.Calibrate();
			}
			
			this.UpdateGravity();
		}
	}
	
	protected virtual void UpdateGravity()
	{
		this.gravity.x = UnityEngine.Input.acceleration.x;
		this.gravity.y = UnityEngine.Input.acceleration.y;
		// This vector feeds both the calibration in Calibrate and the roll and pitch projections,
		// so any change to its signs shifts all three together.
		this.gravity.z = -UnityEngine.Input.acceleration.z;
	}
	
	/// <summary>
	/// The value is cast to bool, so anything that is not a bool throws; when storedGravity or
	/// gravityTransform is missing, the setter only logs and the processing state stays as it was.
	/// </summary>
	public virtual  object precessAcceleration
	{
		set
		{
			if (storedGravity != null && gravityTransform != null)
			{
				this.p_processAccelerometer = ((bool)(value));
				
				if ((bool)(value))
				{
					this.Calibrate();	
				}
			}
			else
			{
				UnityEngine.Debug.Log("AccelerometerHandler: not setted up correctly!");
			}
		}
	}
	
	public virtual void SetSensitivity(float sensRange)
	{
		if (!this.p_processAccelerometer)
		{
			return;
		}
		
		// Maps 0..1 linearly onto minSpeed..maxSpeed, e.g. 0.5 with the defaults gives 1 + 0.5 * 9
		// = 5.5; input outside 0..1 is clamped, and calls are ignored while processing is off.
		speed = minSpeed + UnityEngine.Mathf.Clamp01(sensRange) * (maxSpeed - minSpeed);
	}
	
	public virtual void Calibrate()
	{
		if ((this.p_processAccelerometer && storedGravity != null) && gravityTransform != null)
		{
			this.screenOrientation = UnityEngine.Screen.orientation;
			this.UpdateGravity();
			// The transform's forward axis is aligned with gravity, so its up and right axes
			// become the baseline that roll and pitch measure tilt against.
			gravityTransform.rotation = UnityEngine.Quaternion.LookRotation(gravity);
			storedGravity.Store(gravityTransform);
		}
	}
	
	public virtual void Reset()
	{
		if (!this.p_processAccelerometer)
		{
			return;
		}
		
		// Recalibrates only while processing is on; otherwise it does nothing.
		Calibrate();
	}
	
	public virtual float roll
	{
		get
		{
			// Tilt along the stored up axis, times speed, with the sign flipped between
			// LandscapeRight and LandscapeLeft; e.g. a dot of 0.3 at speed 2 gives 0.6, and a dot
			// of 0.7 gives 1.4, clamped to 1. Any other orientation, or processing off, yields 0.
			return this.p_processAccelerometer ? UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeRight ? UnityEngine.Mathf.Clamp(UnityEngine.Vector3.Dot(this.gravity, this.storedGravity.up) * this.speed, (-1f), 1f) : UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft ? UnityEngine.Mathf.Clamp((-UnityEngine.Vector3.Dot(this.gravity, this.storedGravity.up)) * this.speed, (-1f), 1f) : 0.0f : 0.0f;
		}
	}
	
	public virtual float pitch
	{
		get
		{
			// Same scheme as roll but along the stored right axis, with the signs the other way
			// round: negative for LandscapeRight.
			return this.p_processAccelerometer ? UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeRight ? UnityEngine.Mathf.Clamp((-UnityEngine.Vector3.Dot(this.gravity, this.storedGravity.right)) * this.speed, (-1f), 1f) : UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft ? UnityEngine.Mathf.Clamp(UnityEngine.Vector3.Dot(this.gravity, this.storedGravity.right) * this.speed, (-1f), 1f) : 0.0f : 0.0f;
		}
	}
	
	public AccelerometerHandler()
	{
		minSpeed = 1f;
		speed = 2f;
		maxSpeed = 10f;
	}
	
	/// <summary>
	/// A snapshot of a transform's three axes; the parameterless constructor starts from the world
	/// axes.
	/// </summary>
	[Serializable]
	public class GravityInfo
	{
		public UnityEngine.Vector3 up;
		public UnityEngine.Vector3 forward;
		public UnityEngine.Vector3 right;
		
		public GravityInfo()
		{
			up = UnityEngine.Vector3.up;
			forward = UnityEngine.Vector3.forward;
			right = UnityEngine.Vector3.right;
		}
		
		public GravityInfo(UnityEngine.Transform t)
		{
			this.Store(t);
		}
		
		public virtual void Store(UnityEngine.Transform t)
		{
			up = t.up;
			forward = t.forward;
			right = t.right;
		}
	}
	
}
