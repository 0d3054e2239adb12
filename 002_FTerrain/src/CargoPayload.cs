/*
 * A cargo crate that is hooked or loaded into a vehicle, dropped, damaged by hard impacts and
 * counted once when it enters the named drop area. Loaded saves the current layer, moves the crate
 * to NoPlayerCollision and disables its collider. UnHook frees it, and Drop schedules ResetLayer a
 * second later to restore the saved layer. Delivery and a crash both schedule SelfDestroy when
 * selfDestroyTime is positive, and Start readies the four message handlers before any Communicate
 * call.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CargoPayload : MonoBehaviour {
	
	public FixedJoint joint;
	public LayerMask dropAreaLayer;
	public string dropAreaName;


	public FGeneralObjMessageHandler onHookedMessage;
	public FGeneralObjMessageHandler onUnHookedMessage;
	public FGeneralObjMessageHandler onLandedOnDropArea;
	public FGeneralObjMessageHandler onCargoCrashed;


	public Vector3 hookedRotation;
	public Collider thisCollider;
	public float mass;
	
	public string originalLayer;
	public bool dead;
	
	public FParachuteObj parachute  = null;
	public bool stopRigibodyOnCrash;
	
	public FGameModeMissionCargo gameModeController = null;

	bool delivered = false;

	float collForce;

	public float selfDestroyTime = 3f;


	public FPlayer owner = null;

	public float life = 20f;
	public float maxLife = 20f;
	public float minCollisionForce = 5f;

	bool isLoaded = false;

	public FSound loadingSound;


	public VehicleCargoBay cargoBay = null;







	public void PlayerSetup(FPlayer pl) {
		owner = pl;
	}

	public void GameModeSetup(FGameModeMissionCargo gameMode) {
		gameModeController = gameMode;
	}


	public void Start() {
		onHookedMessage.Setup();
		onUnHookedMessage.Setup();
		onLandedOnDropArea.Setup();
		onCargoCrashed.Setup();
		
		ResetLife();
	}
	
	public void ResetLife() {
		life = maxLife;
		dead = false;
	}
	
	public void UnHook() {
	
		if (joint != null) {
			// The body is detached at once, since Destroy removes the joint only later in the
			// frame.
			joint.connectedBody = null;
			Destroy( joint );
		}
		
		rigidbody.isKinematic = false;
		
		if (thisCollider != null) thisCollider.enabled = true;

		onUnHookedMessage.Communicate();
	}

	public void Drop() {
		UnHook();

		Invoke("ResetLayer", 1f);
	}


	public void Drop2( VehicleCargoBay cargo ) {
		UnHook();
		
		Invoke("ResetLayer", 1f);
		
		if (cargoBay == null) {
			cargoBay = cargo;
		}
	}

	public void ResetLayer() {
		this.gameObject.layer = LayerMask.NameToLayer(originalLayer);
		
		if (thisCollider != null) thisCollider.gameObject.layer = LayerMask.NameToLayer(originalLayer);
	}
	
	public void Loaded() {

		// Cancelling a pending ResetLayer keeps a quick reload from being moved back to the old
		// layer a second later.
		CancelInvoke("ResetLayer");
		originalLayer = LayerMask.LayerToName(this.gameObject.layer);
		this.gameObject.layer = LayerMask.NameToLayer("NoPlayerCollision");

		if (owner != null) {
			if (owner.isLocal) {
				FConsole.LogGameMode("Cargo Loaded");
				if (loadingSound != null) {
					FMainAudioController.PlayClipAtPosition(loadingSound.clip, Vector3.zero, FAudioLayer.GUI, 1f);
				}
				// isLoaded is set only for a local owner, so only that player gets the missed-drop
				// feedback.
				isLoaded = true;
			}	
		}

		if (thisCollider != null) {
			thisCollider.enabled = false;
			thisCollider.gameObject.layer = LayerMask.NameToLayer("NoPlayerCollision");
		}

		onHookedMessage.Communicate();
	}
	
	// Hook the cargo into the vehicle
	public void Hook( Transform hookPos, Rigidbody connectedRigidbody) {

		onHookedMessage.Communicate();

		joint = (FixedJoint) this.gameObject.AddComponent("FixedJoint");

		
		this.transform.position = hookPos.position;
		this.transform.localEulerAngles = hookedRotation;
		
		
		joint.connectedBody = connectedRigidbody;
		this.rigidbody.isKinematic = false;
		this.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
	}
	


	public void OnTriggerEnter(Collider other) {

		Debug.Log ("CargoPayload OnTriggerEnter " + other.gameObject.name, other.gameObject);
		// A delivery needs a matching layer and an exact name, and the crate must be neither dead
		// nor already delivered. Owner may be unset.
		if (!dead && FTools.IsInLayerMask(other.gameObject, dropAreaLayer) && !delivered && other.gameObject.name == dropAreaName) {
			onLandedOnDropArea.Communicate( owner != null ? owner.gameObject : null );
			// Set right away so further trigger contacts with the area are not counted again.
			delivered = true;

			// Only a local owner with a game mode reports to the zone, through the CargoDropZone
			// on the entered object.
			if (owner != null && owner.isLocal && gameModeController != null) {
				CargoDropZone dropZone = other.gameObject.GetComponent<CargoDropZone>();
				dropZone.AddCargo(this);
			}
			
			if (selfDestroyTime > 0f) {
				Invoke("SelfDestroy", selfDestroyTime);
			}

			if (cargoBay != null) {
				cargoBay.DeliveredCargo();
				GuiSoundController.PlayClip("DeliverySuccess");
			}
		}
	}
	
	public void OnCollisionEnter(Collision other) {
		
		if (dead) return;
		
		// The impact speed is the damage: with life 20 and minCollisionForce 5, an impact of 8
		// leaves 12, an impact of 4 does nothing, and three impacts of 8 reach -4 and destroy the
		// crate.
		collForce = other.relativeVelocity.magnitude;
		
		if (collForce > minCollisionForce) {
			life -= collForce;
		}
		
		if (life <= 0) {
			CargoDestroyed();
		}
		else {
			// Every collision a loaded, undelivered crate survives plays the failure sound, even
			// one below the damage threshold.
			if (!delivered && isLoaded) {
				FConsole.LogGameMode("Cargo has missed the drop area!");
				GuiSoundController.PlayClip("DeliveryFail");
			}
		}
		
		
		
	}

	public void CargoDestroyed() {
		// dead stops further damage and blocks delivery in OnTriggerEnter.
		dead = true;
		
		if (stopRigibodyOnCrash) {
			rigidbody.isKinematic = true;
		}
		
		onCargoCrashed.Communicate();
		
		if (owner != null) {
			if (owner.isLocal) {
				FConsole.LogGameMode("Cargo Crashed");
			}	
		}
		

		
		if (selfDestroyTime > 0f) {
			Invoke("SelfDestroy", selfDestroyTime);
		}
	}

	public void SelfDestroy() {
		Destroy(gameObject);
	}

	public void ActivateRigidbody() {
		rigidbody.isKinematic = false;
	}
	
	public void LockRigidbody() {
		rigidbody.isKinematic = true;
	}
}
