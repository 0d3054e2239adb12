/*
 * Each frame samples WeatherController's wind at this position and stores the vector, its
 * magnitude and normalized magnitude for inspection, optionally drawing it as a green ray.
 */
using UnityEngine;

public class FWindTester : MonoBehaviour
{
  
  public Vector3 actualWind;
  public float actualWindSpeed = 0.0f;
  public float actualWindSpeedNorm = 0.0f;
  public bool debugDisplay = false;
  public float rayMultiplier;

  void  Update ()
  {
    actualWind = WeatherController.GetWind(transform.position);
    actualWindSpeed = actualWind.magnitude;
    actualWindSpeedNorm = WeatherController.NormalizeWindmagnitude (actualWindSpeed);
    if (debugDisplay)
    {
      Debug.DrawRay(transform.position, actualWind, Color.green);
    }
  }
}
