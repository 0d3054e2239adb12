/*
 * Places and styles one marker on a 2D map GUI. A Setup overload stores the marker's normalized
 * map coordinates, name and label choice, then SetupSprite picks sprite, colour, size and
 * sortDepth by marker type. UpdatePosition turns the coordinates into a pixel position inside the
 * map border, shows or hides the name against a zoom threshold, scales the control when
 * scaleWithZoom is set and turns the icon to follow the tracked object. ZoomLevelToggle keeps
 * lastSt so it only changes visibility when its state changes.
 */
using UnityEngine;
using System;


public class FGUIMapElement : MonoBehaviour
{
	
	public string name;
	public int sortDepth;
	public FMapObject.Type type;
	public dfLabel nameLabel;
	public dfSprite iconSprite;
	public Vector2 iconSprite_defaultPosition;
	
	public dfSprite iconSprite2; //Cow and stuff. These are made of 2 icons

	public dfPanel control;
	
	public FGUIMapController_rcp mapController;

	public Vector2 scenarioUV;

	public dfSprite iconSprite_internal;
	public dfSprite labelSprite;

	public bool scaleWithZoom; //Airport
	Vector2 finalSize; //Airport
	public Vector2 minSize; //Airport
	public Vector2 maxSize; //Airport

	FMapObject mapObj;
	
	public bool displayName;
	
	public float displayLabelAfterZoomLevel = 0.15f;

	public Vector2 defaultMainControlSize = new Vector2(60,60);

	Vector2 tmpPos = Vector2.zero;
	/// <summary>
	/// Last state ZoomLevelToggle applied, as 0 or 1; -1 means none yet, so the first call always
	/// acts.
	/// </summary>
	int lastSt = -1;
	
	public void Setup(FMapObject obj)
	{
		mapObj = obj;
		
		scenarioUV = obj.GetScenarioUV();
		
		displayName = obj.displayName;
		
		name = obj.nameToDisplay;
		
		// A zero vector means no offset was given, so the label and sprite keep their existing
		// positions.
		if(obj.labelLocalPos != Vector2.zero) nameLabel.RelativePosition = obj.labelLocalPos;
		if(obj.spritePos != Vector2.zero) iconSprite.RelativePosition = obj.spritePos;


		
		SetupSprite(obj.type, obj);
	}

	public void Setup(Vector3 uvPos, FMapObject.Type wT, string nm = null)
	{
		displayName = string.IsNullOrEmpty(nm) ? false : true;
		
		// The world position's x and z become map u and v, and height is ignored; no FMapObject is
		// kept, so UpdatePosition never rotates this marker.
		scenarioUV.x = uvPos.x;
		scenarioUV.y = uvPos.z;

		name = nm;
		
		SetupSprite(wT);
	}
	

	
	public void SetupSprite(FMapObject.Type wT, FMapObject wO = null)
	{
		//---INIT
		control.Size = new Vector2 (60,60);
		
		// Only the runway case uses this; it stays white when no FMapObject is passed.
		Color wantedColor = Color.white;
		
		control.BackgroundColor = Color.white;
		control.BackgroundSprite = string.Empty;
		
		iconSprite_internal.IsVisible = false;
		labelSprite.IsVisible = false;
		
		iconSprite.Anchor = dfAnchorStyle.CenterHorizontal | dfAnchorStyle.CenterVertical;

		//Color
		if(wO != null) switch(wO.wantedColor)
		{
			case FMapObject.WColor.Green:
				wantedColor = Color.green;
				break;
			case FMapObject.WColor.Red:
				wantedColor = Color.red;
				break;
			case FMapObject.WColor.Yellow:
				wantedColor = Color.yellow;
				break;
			case FMapObject.WColor.White:
				wantedColor = Color.white;
				break;
		}
		
		type = wT;
		
		switch(type)
		{
			case FMapObject.Type.Airport:
				labelSprite.IsVisible = true;
				labelSprite.SpriteName = "AirplaneIcon_sign";
				labelSprite.Color = Color.white;
				labelSprite.Size = new Vector2(23,26);
				labelSprite.RelativePosition = new Vector2(0,0);
				labelSprite.Anchor = dfAnchorStyle.CenterVertical;

				nameLabel.BackgroundSprite = "AirportSign_background";

				sortDepth = 0;
				break;
				
			case FMapObject.Type.LocalPlayer:
				iconSprite.SpriteName = "PlayerSign";
				iconSprite.Color = Color.green;
				iconSprite.Size = new Vector2(20,38);

				sortDepth = 4;
				break;
				
			case FMapObject.Type.Player:
				iconSprite.SpriteName = "PlayerSign";
				iconSprite.Color = Color.blue;
				iconSprite.Size = new Vector2(20,38);

				sortDepth = 5;
				break;
				
			case FMapObject.Type.MissionTarget:
				iconSprite.SpriteName = "FireIcon";
				iconSprite.Color = Color.green;
				iconSprite.Size = new Vector2(40,40);

				sortDepth = 3;
				break;
				
			case FMapObject.Type.Cow:
				iconSprite.SpriteName = "CowSign";
				iconSprite.Color = Color.white;
				iconSprite.Size = new Vector2(70,70);

				sortDepth = 2;
				break;


			case FMapObject.Type.AirportRunway:
				iconSprite.SpriteName = "AirstripIcon_2";
				iconSprite.Color = wantedColor;
				iconSprite.Size = new Vector2(17,80);

				sortDepth = 1;
				break;

			
			case FMapObject.Type.Town:
				iconSprite.SpriteName = "TownSign";
				iconSprite.Color = Color.white;
				iconSprite.Size = new Vector2(30,30);

				nameLabel.BackgroundSprite = "StreetSignBackground";
				
				sortDepth = 0;
				break;
	
				
				
			case FMapObject.Type.Archeo:
				iconSprite.SpriteName = "ArcheoSign";
				iconSprite.Color = Color.white;
				iconSprite.Size = new Vector2(30,30);

				sortDepth = 2;
				break;
		}

		if(displayName)
		{
			nameLabel.IsVisible = true;
			nameLabel.Text = name;
		}
		else
		{
			nameLabel.IsVisible = false;
		}
	}
	
	
	public void UpdatePosition(Vector2 mapSize, Vector2 mapBorder, float zoomLevel)
	{
		
		if(control != null && mapSize != Vector2.zero)
		{
			//Main position
			tmpPos.x = (mapSize.x * mapBorder.x) + (scenarioUV.x * (mapSize.x - (mapSize.x * (mapBorder.x * 2))));
			tmpPos.y = (mapSize.y * mapBorder.y) + ((1-scenarioUV.y) * (mapSize.y - (mapSize.y * (mapBorder.y * 2))));
			
			control.RelativePosition = tmpPos;
			
			//LABEL
			if(displayName && zoomLevel < displayLabelAfterZoomLevel)
			{
				ZoomLevelToggle(true);

				if(nameLabel.IsVisible) nameLabel.IsVisible = false;
			}
			else
			{
				ZoomLevelToggle(true);
				
				if(displayName && !nameLabel.IsVisible) nameLabel.IsVisible = true;
			}

			
			//Scale
			if(scaleWithZoom)
			{
				Vector2 diffVector = maxSize - minSize;
				
				// Linear in zoom. With minSize (30,30) and maxSize (90,90), zoom 0.5 gives
				// (60,60); zoom 0 gives minSize and 1 gives maxSize.
				finalSize = minSize + (diffVector * zoomLevel);
				
				control.Size = finalSize;
			}
			
			
			//Orientation
			if(mapObj != null && mapObj.requiresOrientation)
			{
				// The icon's z rotation is the negated yaw of the object's forward, so yaw 90
				// gives z -90.
				Vector3 finalRot = new Vector3(0,0,-Quaternion.LookRotation(mapObj.thisTransform.forward).eulerAngles.y);
				
				iconSprite.transform.localEulerAngles = finalRot;
			}
		}
	}
	
	public void ZoomLevelToggle(bool st)
	{
		int wSt = 0;
		
		if(st) wSt = 1;
		else wSt = 0;
		
		if(lastSt == wSt) return;
		
		lastSt = wSt;
		
		switch(type)
		{
		case FMapObject.Type.Airport:
			iconSprite.IsVisible = st;
			
			break;

		}
	}
}
