/*
 * Gives the terrain a viewer position and direction at most once every updateRate seconds. It also
 * keeps the camera near the origin by moving it back and broadcasting that shift through
 * GameController, which FTerrainController listens to. In Transform mode the sample is the
 * camera's own pose; outside the editor Start switches to Touch mode, where the sample is the
 * raycast hit under the first touch.
 */
using UnityEngine;

namespace FTerrain
{
public class TerrainCameraController : MonoBehaviour {
	public enum MoveMode
	{
		Transform,
		Touch
	}
	
	public TerrainCameraController.MoveMode moveMode = TerrainCameraController.MoveMode.Transform;
	public float updateRate = 0.03f;

	public FTerrainController terrainController; 
	protected float		nextUpdateTime = 0f;
	protected Vector3	direction;
	
	Vector3 wPos;
	Vector3 wDir;

	//cached
	Transform cTr;
	
	public Vector3 resetEvery = new Vector3(100f, 0f, 100f);
	public bool enableBreak = false;
	bool breaked = false;
	Vector3 pos;
// Use this for initialization
	void Start () {
		cTr = transform;
		if( !Application.isEditor )
			moveMode = TerrainCameraController.MoveMode.Touch;


		if (terrainController == null)
		{
			Debug.LogWarning(this + " no terrain controller assigned, choosing one.");
			terrainController = (FTerrainController)(Object.FindObjectOfType(typeof(FTerrainController)));
			if (terrainController == null)
			{
				Debug.LogError("TerrainCameraController: a terrain camera controller with no terrain is useless.");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ((terrainController != null) && (Time.time >= nextUpdateTime))
		{
			// Throttles streaming updates to one per updateRate seconds.
			nextUpdateTime = Time.time + updateRate;
			SamplePosition();
			terrainController.terrain.UpdateTerrain(wPos, wDir, int.MaxValue);
		}
	}

	void LateUpdate ()
	{	
		if( terrainController == null )
			return;

		pos = cTr.position;
		if (Mathf.Abs(pos.x) > resetEvery.x || Mathf.Abs(pos.z) > resetEvery.z)
		{
			// With enableBreak, the first crossing pauses the editor and the next frame still past
			// the limit does the shift.
			if (!breaked && enableBreak)
			{
				Debug.Break();
				breaked = true;
			}
			else
			{
				breaked = false;
				// Zeroing y keeps the shift horizontal, so the camera height is unchanged.
				pos.y = 0;
				GameController.OnGeneralPositionOffsetUpdate(pos);
				cTr.position = cTr.position - pos;
			}
		}
	}
	
	void SamplePosition()
	{
		switch( moveMode )
		{
			case MoveMode.Transform:
				if (cTr == null)
				{
					return;
				}
				wPos = cTr.position;
				wDir = cTr.forward;
				break;
			case MoveMode.Touch:
				// Touch mode sets only wPos; wDir keeps its last value.
				if (Input.touchCount > 0)
				{
					RaycastHit hit;
					Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
					if (Physics.Raycast(ray, out hit))
					{
						wPos = hit.point;
						Debug.Log("wPos = "+ wPos);
					}
				}
				break;
		}
	}
}
}
