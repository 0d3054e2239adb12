/*
 * Pushes the camera's position and forward vector into FGridStreamer's shared viewer state from
 * LateUpdate, at most once per updateRate seconds. With autoUpdate it unlocks LOD activation at
 * start and always pushes; otherwise it pushes only in Camera mode once LOD is already active.
 */
using UnityEngine;

public class FGridStreamerPositionUpdater : MonoBehaviour
{
	public bool autoUpdate;
	public Transform cameraTransformOverride;
	
	#region streamer update optimization (to limit refreshing)
	private float nextUpdateTime;
	public float updateRate = 0.3f;
	#endregion


	protected void Start()
	{
		if (autoUpdate)
		{
			FGridStreamer.ToggleLODLock(false);
		}
	}


	public void LateUpdate()
	{
		if (autoUpdate)
		{
			UpdatePostion();
		}
		else
		{
			switch (FGridStreamer.updateType)
			{
			case FGridStreamer.UpdateType.Camera:
				if (FGridStreamer.LodActive)
				{
					UpdatePostion();
				}
				break;
			}
		}
	}

	private void UpdatePostion()
	{
		Transform camTr = cameraTransformOverride;
		if (camTr == null)
		{
			camTr = GameController.actualCameraTransform;
		}
		if (camTr != null)
		{
			// nextUpdateTime starts at 0, so the first call pushes at once.
			if (Time.time >= nextUpdateTime)
			{
				nextUpdateTime = Time.time + updateRate;
				FGridStreamer.SetPlayerPosition(camTr.position, camTr.forward);
			}
		}
	}
}
