/*
 * Folds and unfolds a crane add-on and, while it is unfolded, turns chainElements into a jointed
 * physical chain hanging from the vehicle. OnInput calls Unfold(), which toggles by starting the
 * Unfold coroutine: unfolding plays the animation and then calls EnableChain, while folding calls
 * DisableChain and then plays Fold. SetupRigid, called from MainSetup, must add the element
 * rigidbodies before EnableChain uses them. chainStatus keeps EnableChain and DisableChain from
 * running twice in a row.
 */
using UnityEngine;
using System.Collections;

public class CargoCrane : FVehicleAddonElectric {
	
	public Rigidbody chainEnd;
	public bool loaded;
	
	public Animation anim;
	public string unfoldAnim;
	
	public bool unfolded = false;
	public GameObject[] chainElements;

	public Rigidbody mainRigid;
	public CargoCraneMagnet magnet;

	SoftJointLimit lm;
	JointDrive jd;


	public JointDriveMode md;
	public float limitBounc, limitDamp, limitSpring, limitLimit, mass;


	bool rigidSettedUP;


	public override void CReset() {
		base.CReset();

		Debug.Log("CargoCrane  CReset()");

		DisableChain();

		// Playing, setting time 0, sampling and stopping poses the model at the first frame of
		// Unfold without animating it.
		anim.Play("Unfold");
		anim["Unfold"].time = 0f;
		anim.Sample();
		anim.Stop();
		
		unfolded = false;
		unfolding = false;
	}
	
	public override void MainSetup(FVehicleAddonController cnt, FVehicleAddonBay holder) {
		base.MainSetup(cnt, holder);
		
		if (magnet != null) {
			magnet.vController = controller;
		}
		
		thisTransform.position = controller.centerOfMass.position;

		SetupRigid();
	}

	public void SetupRigid() {

		// Runs once per instance, so SetupRigid adds at most one Rigidbody to each element.
		if (rigidSettedUP) return;

		for (int i = 0; i < chainElements.Length; i++) {
			Rigidbody rig = (Rigidbody )chainElements[i].AddComponent("Rigidbody");

			if (rig != null) {
				rig.mass = 0.01f;
				rig.isKinematic = true;
			} 
			else {
				Debug.LogError("CargoCrane   ERROR SHIT     , apparently there is no rigidbody on chain element " + i);
			}
		}

		rigidSettedUP = true;
	}

	bool chainStatus;

	public void DisableChain() {

		if (!chainStatus) return;

		magnet.UnLoad();
		magnet.active = false;

		
		// Joint removal mirrors EnableChain: the fixed joint on the first element, the
		// configurable joint on the last, and the inner elements' joints in the loop.
		Destroy(chainElements[ 0 ].GetComponent("FixedJoint") );
		Destroy(chainElements[ chainElements.Length - 1 ].GetComponent("ConfigurableJoint" ) );


		for (int i = 0; i < chainElements.Length; i++) {

			chainElements[ i ].rigidbody.isKinematic = true;

			if (i > 0 && i < chainElements.Length - 1) Destroy(chainElements[ i ].GetComponent("ConfigurableJoint" ) );
		}

		// rMass is the sum recorded by the last EnableChain; ten elements at 0.01 add 0.1 and take
		// the same 0.1 back.
		controller.AddMass(-rMass);

		chainStatus = false;
	}

	float rMass;

	public void EnableChain() {
		if (chainStatus) return;

		FixedJoint startJoint = (FixedJoint )chainElements[ 0 ].AddComponent("FixedJoint");
		startJoint.connectedBody =  controller.this_rigidbody;


		lm.bounciness = limitBounc;
		lm.damper = limitDamp;
		lm.spring = limitSpring;
		lm.limit = limitLimit;		
		jd.mode = md;
		jd.maximumForce = float.MaxValue;

		jd.positionSpring = limitSpring;
		jd.positionDamper = limitDamp;


		ConfigurableJoint startCJ;

		rMass = 0;

		for (int i = 0; i < chainElements.Length; i++) {
			
			// Inner elements link to their predecessor with linear motion and Y rotation locked,
			// while X and YZ rotation are driven by jd's spring and damper toward their current
			// pose.
			if (i > 0 && i < chainElements.Length - 1 ) {
				
				Debug.Log("I = " + i);
				startCJ = (ConfigurableJoint )chainElements[ i ].AddComponent("ConfigurableJoint");
				startCJ.connectedBody = chainElements [ i - 1 ].rigidbody;
				
				startCJ.yMotion = ConfigurableJointMotion.Locked;
				startCJ.xMotion = ConfigurableJointMotion.Locked;
				startCJ.zMotion = ConfigurableJointMotion.Locked;
				startCJ.angularYMotion = ConfigurableJointMotion.Locked;

				startCJ.angularXDrive = jd;
				startCJ.angularYZDrive = jd;
				
				startCJ.rotationDriveMode = RotationDriveMode.XYAndZ;
				
				startCJ.targetRotation = chainElements[ i ].transform.localRotation;
			}

			chainElements[ i ].rigidbody.isKinematic = false;
			
			rMass += chainElements[ i ].rigidbody.mass;
		}
		

		// The last element gets the same joint after the loop and connects to element Length-2, so
		// at least two elements are required; with exactly two it links straight to the first.
		startCJ = (ConfigurableJoint )chainElements[ chainElements.Length - 1 ].AddComponent("ConfigurableJoint");
		
		startCJ.yMotion = ConfigurableJointMotion.Locked;
		startCJ.xMotion = ConfigurableJointMotion.Locked;
		startCJ.zMotion = ConfigurableJointMotion.Locked;
		startCJ.angularYMotion = ConfigurableJointMotion.Locked;
		startCJ.angularXDrive = jd;
		startCJ.angularYZDrive = jd;
		
		startCJ.rotationDriveMode = RotationDriveMode.XYAndZ;
		
		startCJ.targetRotation = chainElements[ chainElements.Length - 1 ].transform.localRotation;
		
		
		startCJ.connectedBody = chainElements [ chainElements.Length - 2 ].rigidbody;


		chainEnd = chainElements[ chainElements.Length - 1 ].rigidbody;


		magnet.active = true;

		controller.AddMass(rMass);


		chainStatus = true;
	}

	
	bool unfolding;

	public IEnumerator Unfold(bool st) {
		
		// A toggle during a running animation is dropped, and unfolded changes only after the
		// animation ends.
		if (unfolding) yield break;
		unfolding = true;
		
		Debug.Log("Unfold  st = " + st);
		
		if (st) {
			anim.Play("Unfold");
			while (anim.isPlaying) {
				yield return null;
			}
			
			unfolded = true;
			
			EnableChain();

		}
		else {
			DisableChain();
			
			anim.Play("Fold");
			while (anim.isPlaying) {
				yield return null;
			}
			
			unfolded = false;
		}
		
		unfolding = false;
	}
	
	public void Unfold() {
		StartCoroutine(Unfold(!unfolded));
	}
	
	public override void OnInput(float vl) {
		if (!inputActive) return;
		
		base.OnInput(vl);
		
		Debug.Log("FVehicleAddon  OnInput()");
		
		Unfold();
	}
}
