/*
 * Inspector test harness for FMesh. Ticking createMesh builds a flat mesh of res grid points
 * spanning size and hands it to the MeshFilter. Ticking substract turns each corner (a fraction of
 * size) plus its size into an FArea, draws its diagonal for one second, and passes all areas to
 * SubstractNonOverlappingAreas. Each flag clears itself, so every action runs once; the FMesh
 * lives from Awake to OnDestroy and is marked not to be saved.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode()]
public class FMeshTester : MonoBehaviour
{
	public FMesh fmesh;
	public Vector2 res= new Vector2(11.0f, 11.0f);
	public Vector2 size= new Vector2 (900.0f, 900.0f);
	public bool createMesh;
	
	public Vector2[] areaCornerUv;
	public Vector2[] areaSize;
	public bool substract;

	void Awake()
	{
		fmesh= ScriptableObject.CreateInstance<FMesh>();
		fmesh.hideFlags= HideFlags.DontSave;
	}
	
	void OnDestroy()
	{
		GameObject.DestroyImmediate(fmesh);
	}
	
	void Update ()
	{
		if (createMesh)
		{
			createMesh= false;
			// The height array is all zeros, with res.x·res.y entries, so the mesh is flat.
			fmesh.CreateMesh(new float[(int)res.x* (int)res.y], res, new Vector3(size.x, 0.0f, size.y), false, null, FMesh.TriangulationMode.TopToBottom);
			this.gameObject.GetComponent<MeshFilter>().sharedMesh= fmesh.mesh;
		}
		
		if (substract)
		{
			substract= false;
			
			// areaSize is read at the same indices, so it needs at least as many entries as
			// areaCornerUv.
			FArea[] areas= new FArea[areaCornerUv.Length];
			for (int i= 0; i < areas.Length; i++)
			{
				Vector2 origin= new Vector2(size.x* areaCornerUv[i].x, size.y* areaCornerUv[i].y);
				Vector2 end= origin+ areaSize[i];
				areas[i]= new FArea(origin, areaSize[i]);
				// The mesh is centred on the transform, so world positions are shifted back by
				// half the size.
				Vector3 meshOffset= new Vector3(size.x* 0.5f, 0.0f, size.y* 0.5f);
				Vector3 minimumPosition= this.transform.position- meshOffset+ new Vector3(origin.x, 0.0f, origin.y);
				Vector3 maximumPosition= this.transform.position- meshOffset+ new Vector3(end.x, 0.0f, end.y);
				Debug.DrawLine(minimumPosition, maximumPosition, Color.blue, 1.0f);
			}
			fmesh.SubstractNonOverlappingAreas(res, size, areas, areas.Length);
		}
	}
}
