using UnityEngine;

/// <summary>
/// A player's sign on the map camera (FGUICameraMap): follows the player's vehicle on X and Z and its
/// heading, kept distanceBelowCamera under the map camera it hangs from, in the player's colour.
/// </summary>
public class FGUIMapPlayerSign : MonoBehaviour
{
	public FPlayer player;

	public float distanceBelowCamera = 10f;
	public bool rotateWithVehicle = true;

	public TextMesh nameDisplay;
	public Renderer[] coloredRenderers;

	Transform thisTransform;

	public void Awake()
	{
		thisTransform = transform;
	}

	public void SetPlayer(FPlayer pl)
	{
		player = pl;

		if(pl == null)
		{
			return;
		}

		if(nameDisplay != null)
		{
			nameDisplay.text = pl.PlayerName;
		}

		if(coloredRenderers != null)
		{
			for(int i = 0; i < coloredRenderers.Length; i++)
			{
				if(coloredRenderers[i] != null)
				{
					coloredRenderers[i].material.color = pl.chosenColor;
				}
			}
		}

		UpdatePosition();
	}

	public void LateUpdate()
	{
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		if(player == null)
		{
			return;
		}
		if(thisTransform == null)
		{
			thisTransform = transform;
		}

		Transform tr = player.actualVehicle != null ? player.actualVehicle.transform : player.transform;

		Vector3 pos = tr.position;
		if(thisTransform.parent != null)
		{
			pos.y = thisTransform.parent.position.y - distanceBelowCamera;
		}
		thisTransform.position = pos;

		if(rotateWithVehicle)
		{
			thisTransform.rotation = Quaternion.Euler(0f, tr.eulerAngles.y, 0f);
		}
	}
}
