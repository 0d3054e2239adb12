/*
 * Finds where a camera may be placed for this area. It uses the assigned cameraSafePosition, else
 * a descendant named "fixedCamera_holder", else the StreamingArea's transform;
 * noCameraSafePosition turns the search off.
 */
using UnityEngine;

public class FAreaInfo : MonoBehaviour
{
	public Transform cameraSafePosition;
	
	public StreamingArea streamingArea;

	public bool noCameraSafePosition;

	/// <summary>
	/// Editor callback that fills streamingArea when the component is added or reset.
	/// </summary>
	void Reset()
	{
		streamingArea=GetComponent<StreamingArea>();
	}

	public void Start()
	{
		Setup();
	}

	public void Setup()
	{
		if (streamingArea == null) {
			streamingArea=gameObject.GetComponent<StreamingArea>();
		}

		// cameraSafePosition
		if (!noCameraSafePosition && cameraSafePosition == null) {
			
			// This list includes the object's own transform, so the object itself can match the
			// name.
			Transform[] tarray= gameObject.GetComponentsInChildren<Transform>();
			if (tarray!= null)
			{
				for (int i=0; i< tarray.Length; i++)
				{
					if (tarray[i].gameObject.name == "fixedCamera_holder" ) 
					{
						cameraSafePosition=tarray[i];
						break;
					}
				}
			}
		
			if (cameraSafePosition == null && streamingArea!= null)	{
				cameraSafePosition= streamingArea.transform;	
			}

		}
		
	}
}
