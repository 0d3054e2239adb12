/*
 * Keeps a name tag at an offset from another player's vehicle, following it smoothly on each
 * physics step. The tag shows only when the current camera is between minDist and maxDist away
 * with nothing on hideLayerMask in between, and while shown it turns to face that camera. The
 * camera is fetched again on each camera-change event.
 */
using UnityEngine;

public class FGUIPlayerNameFloatingDisp : MonoBehaviour
{
		public FGameModePlayer player;
		public TextMesh nameDisp;
		public TextMesh rankDisp;
		public Camera refCamera;
		public Vector3 positionOffset;
		private Transform thisTransform;
		public LayerMask hideLayerMask;
		public bool billboard = true;
		public GameObject[] graphics;
		public bool isVisible;
		private Ray ray;
		private float dist;
		public float lerpSpeed = 20;
		public float minDist = 10;
		public float maxDist = 100;
		
		private void Awake()
		{
				thisTransform = transform;
				RegisterEvents();
				// Called once with a dummy id so the current camera is taken at start; the
				// argument is never read.
				HandleonCameraChange(0);
		}
		
		private void OnDestroy()
		{
				DeRegisterEvents();
		}
		
		private void RegisterEvents()
		{
				GameController.onCameraChange += HandleonCameraChange;
		}
		
		private void DeRegisterEvents()
		{
				GameController.onCameraChange -= HandleonCameraChange;
		}
		
		private void HandleonCameraChange(int obj)
		{
				if(GameController.cameraController != null && GameController.cameraController.actualCamera != null)
				{
						refCamera = GameController.cameraController.actualCamera.GetMainCamera();
				}
		}
		
		public void ToggleGraphics(bool st)
		{
				if(graphics != null)
				{
						for (int i = 0; i < graphics.Length; i++)
						{
								graphics[i].SetActive(st);
						}
				}
		}
		
		public void SetPlayer(FGameModePlayer pl)
		{
				player = pl;
				if(pl.player.isLocal)
				{
						// The local player's own tag is switched off, which also stops its
						// FixedUpdate; the name is still filled below.
						gameObject.SetActive(false);
				}
				UpdateDisplay();
		}
		
		public void UpdateDisplay()
		{
				nameDisp.text = player.player.PlayerName;
		}
		
		public void FixedUpdate()
		{
				if(player!=null && player.player!=null && refCamera != null)
				{
						UpdatePosition();
						CheckVisibility();
						
						ToggleGraphics(isVisible);
						
						
						if(isVisible && billboard && refCamera != null)
						{
								thisTransform.LookAt(refCamera.transform);
						}
				}
				
				
		}
		
		private void CheckVisibility()
		{
				
				// Example with the defaults 10 and 100: at 5 or 150 units the tag hides; at 50 it
				// shows unless the linecast hits something.
				dist = ( refCamera.transform.position - thisTransform.position).magnitude;
				
				if( dist > maxDist)
				{
						isVisible = false;
						return;
				}
				else if(dist < minDist)
				{
						isVisible = false;
						return;
				}
				
				
				if(Physics.Linecast(thisTransform.position,refCamera.transform.position,hideLayerMask))
				{
						isVisible = false;
				}
				else
				{
						isVisible = true;
				}
		}
		
		private void UpdatePosition()
		{
				if(player != null && player.player != null && player.player.actualVehicle != null)
				{
						// Each step moves a fraction deltaTime*lerpSpeed of the way toward
						// positionOffset taken in the vehicle's local space, e.g. 0.02*20 = 0.4 at
						// a 0.02 s fixed step.
						thisTransform.position = Vector3.Slerp(thisTransform.position,player.player.actualVehicle.this_transform.TransformPoint(positionOffset),Time.deltaTime*lerpSpeed);
				}
		}
		
}
