/*
 * Static hub that the streamer's update coroutine uses to announce the start and end of a lightmap
 * swap. Raising an event with no subscribers does nothing.
 */
using System;
using UnityEngine;

public static class DaytimeLightmapsStreamerEvents
{
	static public event Action onDaytimeLightmapsUpdateStart;
	static public event Action onDaytimeLightmapsUpdateEnd;

	static public void OnDaytimeLightmapsUpdateStart()
	{
		if(onDaytimeLightmapsUpdateStart != null) {
			onDaytimeLightmapsUpdateStart();
		}
	}
	
	static public void OnDaytimeLightmapsUpdateEnd()
	{
		if(onDaytimeLightmapsUpdateEnd != null) {
			onDaytimeLightmapsUpdateEnd();
		}
	}
}
