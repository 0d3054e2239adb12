using UnityEngine;
using System;
using FTerrain;

/// <summary>
/// Constructor takes latitude first even though longitude is declared first.
/// </summary>
[System.Serializable]
public struct GeoCoords
{
	/// <summary>
	/// Longitude between -180° (West) and 180° (East).
	/// </summary>
	/// <value>The longitude.</value>
	public double longitude;
	
	/// <summary>
	/// Latitude between 90° (North) and -90° (South).
	/// </summary>
	/// <value>The latitude.</value>
	public double latitude;
	
	public GeoCoords(double _latitude, double _longitude)
	{
		this.longitude= _longitude;
		this.latitude= _latitude;
	}
}
