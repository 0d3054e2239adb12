/*
 * Shows a zoomable map panel: on show it makes the minimum map size a square of the panel's height
 * and starts loading the map texture from FMapController.mapGUI in the background. It then builds
 * one marker per active registered map object, plus one for the current mission target, and
 * applies the default zoom centred at (0.5, 0.5). Zooming sets the sprite size between minMapSize
 * and maxMapSize, re-applies the last stored position through MapMove and tells every marker to
 * reposition. Hiding disables the zoom processor, destroys the markers and unloads the texture.
 */
using UnityEngine;
using System.Collections.Generic;

public class FGUIMapController_rcp : FGUIBasePanel
{
	public dfControl mapPanel;
	public dfTextureSprite mainMapSprite;

	public List<FGUIMapElement> mapElements;

	public FGUIMapElement mapElementPrototype;

	public dfScrollPanel mapScrollPanel;

	public Vector2 cMapBorder;

	public Vector2 maxMapSize;
	public Vector2 minMapSize;
	private Vector2 currentMapSize;
	public float mapZoom;
	public float defaultZoom;

	public FGUIMapZoomProcessor zoomProcessor;

	bool loadCached;

	public int mapOffsetMode;

	public Vector2 customMapOffset;

	public int diffFromRootPanelMode;

	public float mapScrollSpeed = 1;



	public bool subtractDiffFromRootPanel = true;

	public override void ShowPanel()
	{
		base.ShowPanel();

		mapPanel.PerformLayout();
		// The layout pass runs first so Height is current; at zoom 0 the map then fits the panel
		// vertically.
		minMapSize = new Vector2(mapPanel.Height, mapPanel.Height);

		DestroyMapElements();
		SetupMap();
		// The border is copied before ShowPanelStep2 so markers placed during the first zoom use
		// the current scenario's border.
		cMapBorder = FMapController.mapImage_border;

		ShowPanelStep2();
		zoomProcessor.enabled = true;
	}

	public override void HidePanel()
	{
		zoomProcessor.enabled = false;
		base.HidePanel();
		DestroyMapElements();
		UnloadMap();
	}

	public void ShowPanelStep2()
	{

		GatherObjects();

		MapZoom(defaultZoom);
		MapMove(0.5f, 0.5f);

	}

	public void DestroyMapElements()
	{
		if (mapElements != null)
		{
			for (int i = 0; i < mapElements.Count; i++)
				Destroy(mapElements[i].gameObject);

			mapElements = null;

		}
	}

	public void SetupMap()
	{
		// Loads only when a map resource exists and no texture is assigned; UnloadMap clears the
		// texture on hide, so each show starts a new load.
		if (FMapController.mapGUI != null && mainMapSprite.Texture == null)
		{
			// If the general loading screen is already up, this is remembered so MapLoaded does
			// not hide a screen this panel did not open.
			loadCached =
				MainController.persistantGUI.generalLoadingScreen.actualStatus;

			if (!loadCached)
				MainController.persistantGUI.ShowLoadingScreen();
			FMapController.mapGUI.LoadAsync(MapLoaded);
		}
	}

	public void UnloadMap()
	{
		if (FMapController.mapGUI != null)
		{
			mainMapSprite.Texture = null;
			FMapController.mapGUI.Unload();
		}
	}

	/// <summary>
	/// Callback passed to LoadAsync; the loaded object is cast to Texture2D and shown as the map.
	/// </summary>
	public void MapLoaded(Object map)
	{
		mainMapSprite.Texture =  (Texture2D)map;

		if (!loadCached)
			MainController.persistantGUI.HideLoadingScreen();
	}

	public void GatherObjects()
	{
		if (mapElements == null)
		{
			mapElements = new List<FGUIMapElement>();
		}

		if (FMapController.mapObjects != null)
		{
			// The prototype is active only while it is being cloned, so the copies start active;
			// it is deactivated again after the loop.
			mapElementPrototype.gameObject.SetActive(true);
			for (int i = 0; i<FMapController.mapObjects.Count;i++)
			{
				// Objects whose GameObject is null or inactive, or whose component is disabled,
				// get no marker.
				if(FMapController.mapObjects[i].gameObject != null &&
				   FMapController.mapObjects[i].gameObject.activeSelf &&
					FMapController.mapObjects[i].enabled)
				{
					dfControl control =
						mainMapSprite.AddPrefab
							(mapElementPrototype.gameObject, false);

					FGUIMapElement el =
						control.gameObject.GetComponent<FGUIMapElement>();

					el.Setup(FMapController.mapObjects[i]);

					(el.transform).parent = (mainMapSprite.transform);

					mapElements.Add(el);
				}
			}
		}

		if (GameController.actualTarget != null)
		{
			dfControl control =
				mainMapSprite.AddPrefab(mapElementPrototype.gameObject, false);

			FGUIMapElement el =
				control.gameObject.GetComponent<FGUIMapElement>();
			// The mission target marker is built from a computed UV position, not from a
			// registered map object, so null is passed for the object.
			el.Setup(FMapController.GetScenarioUV(GameController.actualTarget.transform.position),
				FMapObject.Type.MissionTarget, null);
			(el.transform).parent = (mainMapSprite.transform);
			mapElements.Add(el);
		}
		mapElementPrototype.gameObject.SetActive(false);

		//reorder displayed objects according to their depth from map
		mapElements.Sort(delegate(FGUIMapElement x1, FGUIMapElement x0)
			{
				// Ascending sortDepth; each element's ZOrder is then set to its list index, so
				// lower sortDepth gets a lower ZOrder.
				return x1.sortDepth.CompareTo(x0.sortDepth);
			});

		for (int i = 0; i < mapElements.Count; i++)
		{
			mapElements[i].control.ZOrder = i;
		}
	}

	/// <summary>
	/// Last normalized position passed to MapMove, kept so MapZoom can re-apply it after resizing;
	/// it is (0,0) until MapMove first runs.
	/// </summary>
	Vector2 cMovePos;

	public void MapMove(float x, float y)
	{
		cMovePos.x = x;
		cMovePos.y = y;

		Vector2 movePos = Vector2.zero;

		movePos.x = currentMapSize.x * x;
		movePos.y = currentMapSize.y * y;

		// Net offset is size*(x-0.5) + (panel-size)/2: with size 1000, panel 400 and x 0.5 this
		// gives 0 + (-300) = -300, so the map's centre sits on the panel's centre.
		movePos.x -= currentMapSize.x / 2;
		movePos.y -= currentMapSize.y / 2;

		movePos.x += (mapPanel.Size.x - currentMapSize.x) / 2;
		movePos.y += (mapPanel.Size.y - currentMapSize.y) / 2;

		Vector2 old =
			(Vector2)mainMapSprite.RelativePosition;

		mainMapSprite.RelativePosition = movePos;
	}

	public void MapZoom(float vl)
	{
		// Example: min 400, max 1200, zoom 0.5 gives a size of 400 + 800*0.5 = 800; inputs outside
		// 0..1 are clamped first.
		mapZoom = Mathf.Clamp(vl, 0, 1);
		Vector2 diffVec = maxMapSize - minMapSize;

		currentMapSize = minMapSize + (diffVec * mapZoom);

		if (mainMapSprite != null)
		{
			mainMapSprite.Size = currentMapSize;
			if (mapScrollPanel != null)
				mapScrollPanel.PerformLayout();
		}

		// The position is recomputed because the offset depends on the new map size.
		MapMove(cMovePos.x, cMovePos.y);

		UpdateMapObjects();
	}

	public void UpdateMapObjects()
	{
		if (mapElements != null)
		{
			for (int i = 0; i < mapElements.Count; i++)
			{
				mapElements[i].UpdatePosition(currentMapSize,
					cMapBorder, mapZoom);
			}
		}
	}
}
