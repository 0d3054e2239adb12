/*
 * Each physics step, messages rechargeRate to touching objects tagged EnergyReceiver.
 */
using UnityEngine;

public class ChargingPad : MonoBehaviour {

	public float rechargeRate;
	GameObject og;

	// Use this for initialization
	void Start () {

	}

	public void OnCollisionStay(Collision other) {
		// Several contact points with one object send it several messages.
		foreach (ContactPoint contact in other.contacts) {
			og = contact.otherCollider.gameObject;
			if (og.CompareTag ("EnergyReceiver")) {
				og.SendMessage ("ReceiveEnergy", rechargeRate);
			}
		}

	}
}
