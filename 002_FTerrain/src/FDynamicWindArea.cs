/*
 * Supplies wind that points along a source transform's rotated axis and is scaled by windStrength
 * and forceMultiplier, with an optional linear fade from full strength at minDistance to zero at
 * maxDistance. In play mode it registers with WeatherController at Start and deregisters on
 * destroy, and the inherited box collider decides which positions it covers.
 */
using UnityEngine;

/// <summary>
/// A wind area that rotates around a source
/// </summary>
public class FDynamicWindArea : FWindArea
{
  public Transform windSource;
	
  public float windStrength;
  public Vector3 sourceAxis = new Vector3(0.0f, 0.0f, 1f);
 
  public float minDistance;
  public float maxDistance;

  public bool lerpWithDistance = true;

    public bool lastIsInArea;

    private Vector3 str;

  public void Start ()
  {
    if (Application.isPlaying && WeatherController._instance != null)
    {   
      WeatherController._instance.RegisterDynamicWindArea(this);
    }
  }

   public void OnDestroy()
   {
		if (Application.isPlaying && WeatherController._instance != null)
		{		
		  WeatherController._instance.DeRegisterDynamicWindArea(this);
		}
   }

   /// <summary>
   /// Stores each result in lastIsInArea; an inactive area or a missing collider always counts as
   /// outside.
   /// </summary>
   public override bool IsInArea (Vector3 position)
   {
     if (isActive && boxCollider != null && FTools.IsPointInBoxOriented(position, boxCollider))
     {
       lastIsInArea = true;
       return lastIsInArea;
     }	 
     lastIsInArea = false;
     return lastIsInArea;
   }

    public override Vector3 GetWind (Vector3 position, Vector3 actualWind)
    {
      return GetWind(position) + actualWind;
    }

   public override Vector3 GetWind(Vector3 position)
   {   
    if (lerpWithDistance)
    {
      // If maxDistance equals minDistance this is zero and the full strength is used.
      float dif=maxDistance-minDistance;
      // Example: minDistance 2, maxDistance 10 and a source 6 m away give dif 8 and a clamped
      // distance of 4, so the factor is 1 - 4/8 = 0.5; anything nearer than 2 m gets full
      // strength.
      float distanceToSource=Vector3.Distance(position, windSource.position)-minDistance;
      distanceToSource=Mathf.Clamp(distanceToSource,0,dif);
      str=windSource.TransformDirection(sourceAxis).normalized * (windStrength * (dif != 0f ? 1-distanceToSource/dif : 1f) * forceMultiplier);
    }
    else
	{
      str=windSource.TransformDirection(sourceAxis).normalized * (windStrength * forceMultiplier);
    }
	return str;
   }
}
