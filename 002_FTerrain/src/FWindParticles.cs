using UnityEngine;

/// <summary>
/// Defines an F wind particles.
/// </summary>
public class FWindParticles : MonoBehaviour {
	/// <summary>
	/// True to get wind position.
	/// </summary>
	public bool getWindAtPosition;
	/// <summary>
	/// The update rate.
	/// </summary>
	public float updateRate;
	/// <summary>
	/// The minimum emission.
	/// </summary>
	public int minEmission;
	/// <summary>
	/// The maximum emission.
	/// </summary>
	public int maxEmission;
	/// <summary>
	/// The emitter.
	/// </summary>
	public ParticleEmitter emitter;
	/// <summary>
	/// The actual wind.
	/// </summary>
	private Vector3 actualWind;
	/// <summary>
	/// The wind mag.
	/// </summary>
	private float windMag;
	/// <summary>
	/// The next update time.
	/// </summary>
	private float nextUpdateTime;
	/// <summary>
	/// The down vector.
	/// </summary>
	private Vector3 downVector = new Vector3(0, -2f, 0);
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Reads wind only every updateRate seconds; a zero or negative rate makes it read every
		// frame.
		if(nextUpdateTime < Time.time)
		{
			nextUpdateTime = Time.time + updateRate;
			
			if(getWindAtPosition)
			{
				actualWind = WeatherController.GetWind(transform.position);
				windMag = WeatherController.NormalizeWindmagnitude(actualWind.magnitude);
			}
			else
			{
				actualWind = WeatherController.actualWind;
				windMag = WeatherController.normalizedWindSpeed;
			}
			
			// Emission grows with normalized wind; for maxEmission 40 and windMag 0.5, max is 20
			// and min is 10.
			emitter.maxEmission = (float)Mathf.RoundToInt((float)maxEmission * windMag);
			// The division is on a float, so the minimum is half the maximum rounded to the
			// nearest whole number.
			emitter.minEmission = (float)Mathf.RoundToInt(emitter.maxEmission / 2);
			// Subtracting the down vector adds 2 upward to the wind, so particles drift up even in
			// still air.
			emitter.worldVelocity = actualWind - downVector;
		}
	}
}
