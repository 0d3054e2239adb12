/*
 * Converts device tilt from Input.acceleration into per-axis control values between -1 and 1. Each
 * axis getter advances one shared low-pass filter, subtracts the calibration vector, applies
 * direction and sensitivity, clamps, and zeroes small values. Awake must run first to set the
 * filter factor and effective sensitivity.
 */
using UnityEngine;

public class FAccelerometerHandler : MonoBehaviour {

    private Vector3 _axisSensitivity;
    public float sensibility = 1f;
    public Vector3 calVector = Vector3.zero;

    public Vector3 axisDirMultiplers = -Vector3.one;
    public Vector3 axisDeadZones = new Vector3(0.05f, 0.05f, 0.05f);
    public Vector3 axisSensitivity = Vector3.one;

    public float AccelerometerUpdateInterval = 1.0f / 60.0f;
    public float LowPassKernelWidthInSeconds = 1.0f;
    private Vector3 lowPassValue = Vector3.zero;
    float LowPassFilterFactor;

    public void Awake() {
        SetSensibility(sensibility);
        // The defaults give (1/60)/1, about 0.0167, so each filter step moves the smoothed value
        // about 1.7% toward the current reading.
        LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds;
    }

    private float rVl;
    public float GetXInput() {
        rVl = Mathf.Clamp((LowPassFilterAccelerometer().x - calVector.x) * _axisSensitivity.x * axisDirMultiplers.x, -1f, 1f);
        // Dead zone example: with 0.05, a clamped 0.03 returns 0, while 0.05 passes through.
        if (rVl > -axisDeadZones.x && rVl < axisDeadZones.x) rVl = 0f;
        return rVl;
    }
    public float GetYInput() {
        rVl = Mathf.Clamp((LowPassFilterAccelerometer().y - calVector.y) * _axisSensitivity.y * axisDirMultiplers.y, -1f, 1f);
        if (rVl > -axisDeadZones.y && rVl < axisDeadZones.y) rVl = 0f;
        return rVl;
    }
    public float GetZInput() {
        rVl = Mathf.Clamp((LowPassFilterAccelerometer().z - calVector.z) * _axisSensitivity.z * axisDirMultiplers.z, -1f, 1f);
        if (rVl > -axisDeadZones.z && rVl < axisDeadZones.z) rVl = 0f;
        return rVl;
    }
	public void CalibrateAccelerometer()
	{
		calVector = Input.acceleration;
		// Seeding the filter with the same reading makes filtered values start at the new zero
		// without lag.
		lowPassValue = Input.acceleration;
	}
    public void SetSensibility(float vl) {
        _axisSensitivity = axisSensitivity * vl;
        sensibility = vl;
    }

    public Vector3 GetAccelerometer(Vector3 accelerator) {
        Vector3 accel = (Input.acceleration - calVector);
        return accel * sensibility;
    }

    Vector3 LowPassFilterAccelerometer() {
        lowPassValue = Vector3.Lerp(lowPassValue, Input.acceleration, LowPassFilterFactor);
        return lowPassValue;
    }
}
