using UnityEngine;

/// <summary>
/// A Wind area that contains an image map
/// </summary>
public class FWindAreaMap : FWindArea
{  
  /// <summary>
  /// The game world area that this map ocuppies.
  /// (Might aswell get this from the collider)
  /// </summary>
  public Rect area;
  /// <summary>
  /// the maping tools
  /// </summary>
  public FMultidimensionalMap intensityMap;  
  
  float actualIntesity;
  
  public Transform debugTransform;

	//to avoid conversions at runtime
	private float xSideEnd;
	private float ySideEnd;
	
	//debug res
	public int debugSideRes=64;
	public int debugVerticalRes=5;
	
  public static void PostProcessClear ()
  {
    // FindObjectsOfType returns only active objects.
    FWindAreaMap [] windAreas = GameObject.FindObjectsOfType <FWindAreaMap>() as FWindAreaMap[];
    if (windAreas != null && windAreas.Length > 0)
    {
      for (int i = 0; i < windAreas.Length; i++)
      {        
        windAreas[i].ProcessAndClear();
      }
    }
  }
  
  
  private void ComputeAreaFromBoxCollider ()
  {
    // Collider bounds are world-aligned, so a rotated box gives its enclosing rectangle. The
    // Rect's y holds world z.
    Bounds bounds = boxCollider.bounds;
    area.x = bounds.center.x - bounds.extents.x;
    area.y = bounds.center.z - bounds.extents.z;
    area.width = bounds.size.x;
    area.height = bounds.size.z;
  }

  private void ProcessRect ()
  {
    // Far edges are cached so that IsInArea and GetUV avoid additions on every query.
    xSideEnd = area.x + area.width;
    ySideEnd = area.y + area.height;
  }

       
  /// <summary>
   /// Used for runtime map processing, as well as at designtime (to setup them-selves)
  /// </summary>
  public override void Awake ()
  {
    base.Awake();
    ProcessMaps();
  }
  
  public void ProcessAndClear ()
  {
    ProcessMaps();
    ClearImageMaps();
  }

  
  public void ProcessMaps()
  {
    // Without a collider, the area set in the inspector is used as it stands.
    if (boxCollider != null)
    {
      ComputeAreaFromBoxCollider ();
    }    
    ProcessRect();
    // The map must receive the final rect before Setup, because Setup is run against it.
    intensityMap.mapRect = area;
    intensityMap.Setup();
 }
  
  public void ClearImageMaps ()
  {
    // After this only processed data remains, which is why PostProcessClear processes first.
    intensityMap.ClearImages();
  }

  public override float GetWindIntensityAtPosition (Vector3 pos)
  {
    actualIntesity = intensityMap.ReadAtWorldPosition(pos, WeatherController.actualWind, false);
    return actualIntesity;
  }

  public override Vector3 GetWind (Vector3 pos,Vector3 originalWind)
   {
    actualIntesity = intensityMap.ReadAtWorldPosition(pos, WeatherController.actualWind, false);
    // The map only scales the incoming wind; a zero intensity cancels the wind inside the area.
    return originalWind * actualIntesity;
   }

  /// <summary>
  /// Whether or not a point is inside the area.
  /// </summary>
  public override bool IsInArea (Vector3 position)
  {
	 if (!isActive)return false;
     // Bounds are inclusive on every side; only x and z are tested, so height is ignored.
     if (position.x >= area.x && position.x <= xSideEnd && position.z >= area.y && position.z <= ySideEnd)
     {
       return true;
     }
     return false;
   }

  private Vector2 GetUV (Vector3 position)
  {
    // Vector3.one converts to (1,1). Outside the area the result is (-1,-1), which marks a miss.
    Vector2 uv = Vector3.one;
    if (position.x >= area.x && position.x <= xSideEnd && position.z >= area.y && position.z <= ySideEnd)
    {
       uv.x = (position.x - area.x) / area.width;
       uv.y = (position.z - area.y) / area.height;
       return uv;

    }
    return -uv;
  }
  
  /// <summary>
  /// Displays the debug infor - compares the wind map instensity values and actual wind.
  /// </summary>
  public override void DisplayDebugInfo ()
  {
    base.DisplayDebugInfo();
    int i = 0;
    int j = 0;
    int k = 0;    
    float actualIntensity;
    // A single step is used for both axes, taken from width, so a non-square area is sampled past
    // or short of its depth. With width 64 and resolution 64 the step is 1.
    float distance = area.width / debugSideRes;
    float height = intensityMap.mapMaxHeight / debugVerticalRes;
    Vector3 position = Vector3.zero;
    for (i = 0; i < debugSideRes; i ++)
    {
      for (j = 0; j < debugSideRes; j ++)
      {
        for (k = 0;k<debugVerticalRes;k++)
        {
          position.x = area.x + distance * i;
          position.z = area.y + distance * j;
          position.y = intensityMap.mapMinHeight+height * k;
          actualIntensity = GetWindIntensityAtPosition(position);
          if (actualIntensity != 0)
          {
            // Ray length is twice the intensity along the global wind direction; red unit rays
            // mark points where the intensity is zero.
            Debug.DrawRay(position, WeatherController.actualWind.normalized * 2 * actualIntensity, Color.green);
          }
          else
          {
            Debug.DrawRay(position, Vector3.one, Color.red);
          }
        }
      }
    }
  }
}
