/*
 * Hooks a payload tagged CollectablePayload to the crane's holder point and adds its rigidbody
 * mass to the vehicle; UnLoad unhooks it and subtracts that mass again. Contact can load the
 * payload directly on collision, or through the LoadCargoAnim coroutine on trigger entry. The
 * loaded, active and animLock flags gate both paths, so a new payload is taken only after UnLoad.
 */
using System.Collections;
using UnityEngine;

public class CargoCraneMagnet : MonoBehaviour
{
    public CargoCrane crane;
    public Transform  holderPosition;
    public CargoPayload payload;
    public VehicleController vController;

    public bool loaded;
    public bool active;
    /// <summary>
    /// Set for the whole run of LoadCargoAnim; it also stops a second coroutine from starting.
    /// </summary>
    bool animLock; //blocks onTriggerEnter

	private void OnCollisionEnter(Collision other) {
		// Ignored while holding a payload, while switched off, or while the coroutine runs.
		if(loaded == true || active == false || animLock == true)return;
		if(other.gameObject.CompareTag("CollectablePayload")){
			Debug.Log("CargoCrane OnCollisionEnter   PAYLOAD DETECTED !");
			payload = other.gameObject.GetComponent<CargoPayload>();
			LoadCargo();
		} 
	}

    public void OnTriggerEnter(Collider other)
    {
        if (animLock || loaded || !active) return;
        Debug.Log("CargoCraneMagned  OnTriggerEnter");
        if (other.gameObject.CompareTag("CollectablePayload"))
        {
            Debug.Log("CargoCrane OnTriggerEnter   PAYLOAD DETECTED !");
            payload = other.gameObject.GetComponent<CargoPayload>();
            StartCoroutine(LoadCargoAnim());
        }
    }

    public IEnumerator LoadCargoAnim()
    {
        if (animLock) yield break;
        animLock = true;

        while (!loaded)
        {
            payload.transform.position = Vector3.Slerp(payload.transform.position, holderPosition.position, Time.deltaTime * 3f);
            if (payload.transform.position == payload.transform.position)
            {
                LoadCargo();
            }
            yield return null;
        }
        animLock = false;
    }

    public void LoadCargo()
    {
        payload.Hook(holderPosition, crane.chainEnd);
        // This added mass must match what UnLoad subtracts, so the payload's mass should not
        // change while hooked.
        vController.AddMass(payload.rigidbody.mass);
        loaded = true;

    }

	public void UnLoad()
    {
        // Without this guard, a second call would subtract the mass twice.
        if (!loaded) return;

        payload.UnHook();
        vController.AddMass(-payload.rigidbody.mass);
        loaded = false;
	}
}
