/*
 * Links a Terrain, by default the one on this GameObject, to four inspector-set neighbor terrains
 * once at Start, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode ()]
public class FUnityTerrainNeighbors : MonoBehaviour
{
	public Terrain target;
	public Terrain left;
	public Terrain top;
	public Terrain right;
	public Terrain bottom;
	// Use this for initialization
	void Start ()
	{
		if(target == null)
		{
			target = (Terrain) GetComponent (typeof(Terrain));
		}

		if(target != null)
		{
			target.SetNeighbors (left, top, right, bottom);
		}
	}
}
