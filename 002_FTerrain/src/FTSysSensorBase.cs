using UnityEngine;

/// <summary>
/// Base class for Targeting Sensors.
/// </summary>
public abstract class FTSysSensorBase : MonoBehaviour
{
	/// <summary>
	/// Initializes the sensor.
	/// </summary>
	/// <remarks>
	/// Called by <see cref="FTargetingSystem.ResetSystem()"/>.
	/// </remarks>
	public abstract void InitializeSensor();

	/// <summary>
	/// Tests the sensor.
	/// </summary>
	/// <returns>
	/// True if the test target is detectable.
	/// </returns>
	/// <param name='relativeTo'>
	/// Relative to transform.
	/// </param>
	/// <param name='testTarget'>
	/// Test target.
	/// </param>
	public abstract bool TestSensor(Transform relativeTo, FTarget testTarget);

	/// <summary>
	/// Event handlers are bound from Start to OnDestroy, not enable to disable, so they stay bound
	/// while the sensor is disabled.
	/// </summary>
	protected virtual void Start()
	{
		_RegisterEvents();
	}

	protected virtual void OnDestroy()
	{
		_DeregisterEvents();
	}

	private void _RegisterEvents()
	{
		RegisterEvents();
	}

	private void _DeregisterEvents()
	{
		DeregisterEvents();
	}

	protected virtual void OnEnable()
	{

	}

	protected virtual void RegisterEvents()
	{

	}

	protected virtual void DeregisterEvents()
	{

	}
}
