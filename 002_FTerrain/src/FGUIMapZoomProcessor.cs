using UnityEngine;

/// <summary>
/// Turns one-finger drags into pan and two-finger pinches into zoom, and pushes values to the map
/// controller only when they change.
/// </summary>
public class FGUIMapZoomProcessor : MonoBehaviour 
{
	public FGUIMapController_rcp mapController;
	
	float currentZoom;

	float prevZoom;
	
	public float zoomSpeed_touch = 1f;
	public bool forceScrollWheel = true;
	
	public float moveSpeed = 3f;
	public float touchMoveSpeedMultiplier = 3f;
	
	public float movX = 0.5f;
	public float movY = 0.5f;
	
	float prevMovX;
	float prevMovY;
	public void OnEnable()
	{
		if(mapController == null)
		{
			mapController = gameObject.GetComponent<FGUIMapController_rcp>();
		}

		// Starts from the controller's zoom so the first frame does not jump.
		currentZoom = mapController.mapZoom;
	}
	
	private void Update () 
	{
		if(mapController == null)
		{
			return;
		}
		
		//TOUCH
		if(Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			
			//Swiping screen
			Vector2 wMapSize = mapController.mapPanel.Size;
			
			Vector2 dirVector = Vector2.zero;
			// Drag delta becomes a fraction of the panel size, clamped to plus or minus one panel
			// per frame.
			dirVector.x = Mathf.Clamp(touch.deltaPosition.x, -wMapSize.x, wMapSize.x) / wMapSize.x;
			dirVector.y = Mathf.Clamp(touch.deltaPosition.y, -wMapSize.y, wMapSize.y) / wMapSize.y;
			
			movX += dirVector.x * (moveSpeed * Time.unscaledDeltaTime);
			// Screen Y grows upward while the pan value grows downward, hence the subtraction.
			movY -= dirVector.y * (moveSpeed * Time.unscaledDeltaTime);
		}
		else if (Input.touchCount == 2)
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

			// Pinch distance change becomes a fraction of the panel diagonal before scaling.
			currentZoom += (deltaMagnitudeDiff / mapController.mapPanel.Size.magnitude) * zoomSpeed_touch;
		}

		// Pan and zoom always stay within 0..1 before being sent.
		movX = Mathf.Clamp01(movX);
		movY = Mathf.Clamp01(movY);
		
		if(prevMovX != movX || prevMovY != movY)
		{
			mapController.MapMove(movX, movY);
			prevMovX = movX;
			prevMovY = movY;
		}
		
		currentZoom = Mathf.Clamp01(currentZoom);
		
		if(prevZoom != currentZoom)
		{
			mapController.MapZoom(currentZoom);
			prevZoom = currentZoom;
		}
	}
}
