using UnityEngine;

/// <summary>
/// Spins the dish about its local up axis. It keeps spinning with no vehicle assigned and stops
/// once the vehicle's normalized health reaches zero.
/// </summary>
public class VehicleRadar : MonoBehaviour {

    public VehicleController vehicle;
    public float angularVelocity = 500f;

	// Update is called once per frame
	void Update () {
        // rotation
        if (vehicle == null || vehicle.normalizedHealth > 0f)
            this.transform.Rotate(Vector3.up, angularVelocity * Time.deltaTime, Space.Self);
	}
}
