/*
 * Switches a vehicle's engines between arcade and realistic behaviour. Setup must run first, since
 * it takes the transform, rigidbody and engines from the controller and pushes the power and lift
 * multipliers to it. Activation can override the mass, puts every engine into arcade rotation and
 * force, and scales global gravity. Deactivation restores the engines' realistic rotation and
 * settings.
 */
using UnityEngine;


public class VehicleArcadePhysics : MonoBehaviour
{
	protected VehicleController controller;

	public bool on;

	public Transform this_transform;
	public Rigidbody this_rigidbody;
	public float enginePowerMultiplier = 0.1f;
	public float liftMultiplier = 0.5f;
	public float arcadeGravityMultiplier = 1.0f;

	/// <summary>
	/// A negative value keeps the rigidbody's existing mass on activation.
	/// </summary>
	public float wantedMass=-1;

	public virtual void Setup( VehicleController cnt )
	{
		controller = cnt;
		this_transform = controller.this_transform;
		this_rigidbody = controller.this_rigidbody;
		controller.arcadeModeEnginePowerMultiplier = enginePowerMultiplier;
		controller.arcadeModeLiftMultiplier = liftMultiplier;
	}

	public virtual void CFixedUpdate()
	{

	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Toggle and Activate both set on, so either entry point leaves the flag consistent.
	/// </summary>
	public virtual void Toggle( bool st )
	{
		on = st;
		if ( st ) {
			Activate();	
		} else {
			DeActivate();
		} 
	}

	public virtual void Activate()
	{
		on = true;
		
		if ( wantedMass>=0 )
		{
			this_rigidbody.mass = wantedMass;
		}
		
		this.EngineArcadeOn();
	}

	public virtual void DeActivate()
	{
		Debug.LogError("VehicleArcadePhysics  DeActivate");
		on = false;
		this.EngineArcadeOff();
	}

	protected virtual void EngineArcadeOn()
	{
		if ( controller.engines != null )
		{
			for( int i=0;i<controller.engines.Length; ++i )
			{
				controller.engines[i].SetArcadeRotation();
				controller.engines[i].SetArcadeForce( enginePowerMultiplier );
			}
		}
		// Gravity is changed only in a SceneControllerGame scene, and Physics.gravity is global,
		// so it affects every rigidbody in the scene.
		SceneControllerGame game = MainController.sceneController as SceneControllerGame;
		if ( null!=game )
			Physics.gravity = game.arcadeModeGravity* arcadeGravityMultiplier;
	}

	/// <summary>
	/// Only the engines are reverted here, so mass and gravity keep their arcade values.
	/// </summary>
	protected virtual void EngineArcadeOff()
	{

		if ( controller.engines != null )
		{
			for( int i=0;i<controller.engines.Length; ++i )
			{
				controller.engines[i].SetRealisticRotation();
				controller.engines[i].RestoreRealisticSettings();
			}
		}
	}

}
