using UnityEngine;

/// <summary>
/// This is the base Wind Area class.
/// </summary>
[ExecuteInEditMode()]
public class FWindArea : MonoBehaviour
{
  /// <summary>
  /// Specifies if the wind area is active or not on runtime.
  /// </summary>
  public bool isActive = true;
  /// <summary>
  /// A forces multiplier that simplifies the editing process.
  /// </summary>
  public float forceMultiplier = 1.0f;
  /// <summary>
  /// This field hides Object.name, so code that reaches the component through the field sees this
  /// value, not the GameObject's name.
  /// </summary>
  public string name;
  /// <summary>
  /// The box collider that defines this Wind Area.
  /// </summary>
  public BoxCollider boxCollider = null;
  public bool displayDebug = false;
  float originalForceMultiplier;
  public virtual void Awake ()
  {
		// Stored once at Awake so that CReset can undo any SetForce calls.
		originalForceMultiplier = forceMultiplier;
		if (boxCollider == null)
		{
		  boxCollider = gameObject.GetComponent<BoxCollider>();
		}
  }

  public virtual void SetForce(float vl)
   {
     forceMultiplier = vl;
     // A zero force also deactivates the area, so IsInArea reports false and the area is skipped.
     // Any non-zero value reactivates it.
     if (forceMultiplier == 0.0f)
     {
       CDisable();
     }
     else if (!isActive)
     {
       CEnable();
     }

   }
   /// <summary>
   /// Resets the wind area
   /// </summary>
   public virtual void CReset()
   {
     forceMultiplier = originalForceMultiplier;     
     // Reset does not re-enable; an area that was disabled stays inactive unless the original
     // multiplier is zero or CEnable is called.
     if (forceMultiplier == 0.0f)
     {
       CDisable();
     }
   }

   public virtual void CEnable()
   {
     isActive = true;     
   }

   public virtual void CDisable()
   {
     isActive = false;     
   }

  /// <summary>
  /// Gets the wind intensity at a position.
  /// </summary>
  public virtual float GetWindIntensityAtPosition (Vector3 pos)
   {
     return 0.0f;
   }

  /// <summary>
  /// Gets the wind at a position.
  /// </summary>
  public virtual Vector3 GetWind (Vector3 pos, Vector3 originalWind)
   {
     return Vector3.zero;
   }

  /// <summary>
  /// Whether or not a position is in the wind area.
  /// </summary>
   public virtual bool IsInArea (Vector3 position)
   {
     return false;
   }
    
   /// <summary>
   /// Gets the wind at a position, discarding the original wind.
   /// </summary>
   public virtual Vector3 GetWind(Vector3 pos)
   {
		return Vector3.zero;
   }

   public virtual void DisplayDebugInfo ()
   {
   }
}
