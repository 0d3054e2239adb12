/*
 * Static owner of the LightmapData array that is handed to LightmapSettings. Slots below
 * reservedLightmaps are cleared as a block, and ReplaceLightmap writes any valid index directly.
 * EnableLightmap hands out the first free slot at or above reservedLightmaps, and DisableLightmap
 * frees such slots. The array is created on the first write at defaultLightmapArrayLength. Changes
 * reach the engine only when ApplyLightmaps assigns it.
 */
using System;
using UnityEngine;

public class FLightmapsManager  
{
	public const int MAX_LIGHTMAPS = 254; // 253 usable for actual texture storage. (0-253->254)
	public const int ID_NOLIGHTMAP = 255; // Renderers that aren't mapped to a lightmap.
	public const int ID_LASTLIGHTMAP = 253; // Last possible lightmap ID.

	public static LightmapData[] lightmaps;
	public static int enabledMaps;

	public static int defaultLightmapArrayLength = MAX_LIGHTMAPS;

	// reservedLightmaps is a number of lightmaps to skip before dynamic lightmaping starts.

	public static int reservedLightmaps = 25;

	private static int m_LightmapEditorCounter;

	/// <summary>
	/// Throws when nlength is not above reservedLightmaps, before the range check. The length must
	/// therefore lie from reservedLightmaps+1 to 254. An array of the same length is reused, but
	/// every slot gets a fresh empty LightmapData.
	/// </summary>
	protected static bool InitializeLightmapArray(int nlength)
	{
		if(nlength <= reservedLightmaps) throw new ArgumentException(string.Format("nlength <= reservedLightmaps ({0})", reservedLightmaps));

		m_LightmapEditorCounter = 0;
		if(nlength > 0 && nlength <= MAX_LIGHTMAPS) {
			if(lightmaps == null || lightmaps.Length != nlength) {
				lightmaps = new LightmapData[nlength];
			}
			for(int i = 0; i < nlength; i++) {
				lightmaps[i] = new LightmapData();
			}
			return true;
		} else {
			Debug.LogError(string.Format("Initializing lightmaps array of length: {0} FAILED!", nlength));
			return false;
		}
	}

	/// <summary>
	/// Returns true only when the array has at least reservedLightmaps slots. With 25 reserved and
	/// 254 slots, it clears 0..24 and returns true. A null array returns false.
	/// </summary>
	public static bool ClearReservedLightmaps()
	{
		bool allSucceeded = false;
		if(lightmaps != null) {
			int length = Mathf.Min(lightmaps.Length, reservedLightmaps);
			allSucceeded = length == reservedLightmaps;
			for(int i = 0; i < length; i++) {
				lightmaps[i].lightmapNear = null;
				lightmaps[i].lightmapFar = null;
			}
		}
		return allSucceeded;
	}

	/// <summary>
	/// Copies the two texture references into the existing slot object. Data with no texture, or an
	/// index outside the array, returns false and leaves the slot untouched.
	/// </summary>
	public static bool ReplaceLightmap(LightmapData data, int index)
	{
		if(data == null) return false;
		if(data.lightmapFar == null && data.lightmapNear == null) return false;

		if(lightmaps == null || lightmaps.Length == 0) {
			if(!InitializeLightmapArray(defaultLightmapArrayLength)) return false;
		}

		if(0 > index || index >= lightmaps.Length) {
			return false;
		}

		lightmaps[index].lightmapNear = data.lightmapNear;
		lightmaps[index].lightmapFar = data.lightmapFar;
		return true;
	}

	/// <summary>
	/// Linear scan for the first slot with both textures null. For example, with 25 reserved and
	/// slots 25 and 26 occupied, it returns 27. It returns 255 when the data is empty or no slot is
	/// free.
	/// </summary>
	public static int EnableLightmap(LightmapData data)
	{
		int i = reservedLightmaps;		// Starting checkpoint index (reserved ones aren't checked).
		int index = ID_NOLIGHTMAP; // Unlit index as default.

		if(data == null) {
			return index;
		}

		if(data.lightmapFar == null && data.lightmapNear == null) {
			return index;
		}

		if(lightmaps == null || lightmaps.Length == 0) {
			if(!InitializeLightmapArray(defaultLightmapArrayLength)) return index;
		}
		
		for(; i < lightmaps.Length; ++i) {
			if(lightmaps[i] != null && lightmaps[i].lightmapNear == null && lightmaps[i].lightmapFar == null) {
				lightmaps[i].lightmapNear = data.lightmapNear;
				lightmaps[i].lightmapFar = data.lightmapFar;
				index = i;
				enabledMaps++;
				break;
			}
		}
		if(index == ID_NOLIGHTMAP) {
			if(defaultLightmapArrayLength < MAX_LIGHTMAPS) {
				Debug.LogError("The lightmap array is too short to load more lightmaps.");
			} else {
				Debug.LogError("The maximum number of lightmaps has been reached.");
			}
		}

		return index;
	}

	/// <summary>
	/// Indices inside the reserved range or past the array end are only logged. Only dynamic slots
	/// can be freed here.
	/// </summary>
	public static void DisableLightmap(int index)
	{
		if(lightmaps != null) {
			if(index >= reservedLightmaps && index < lightmaps.Length) {
				lightmaps[index].lightmapNear = null;
				lightmaps[index].lightmapFar = null;
				enabledMaps--;
			} else {
				Debug.Log("FLightmapsManager::DisableLightmap() index: " + index + " is out of reserved range");
			}
		}
	}

	public static void ApplyLightmaps()
	{
		LightmapSettings.lightmaps = lightmaps;
	}

	/// <summary>
	/// Drops the array entirely. The next ReplaceLightmap or EnableLightmap call rebuilds it at the
	/// default length.
	/// </summary>
	public static void ClearLightmapArray()
	{
		if(lightmaps != null) {
			for(int i = 0; i < lightmaps.Length; i++) {
				lightmaps[i].lightmapNear = null;
				lightmaps[i].lightmapFar = null;
				lightmaps[i] = null;
			}
			lightmaps = null;
		}
	}

	/// <summary>
	/// Each start adds one and each stop subtracts one. InitializeLightmapArray resets the count to
	/// zero.
	/// </summary>
	public static void StartLightmapEditing()
	{
		m_LightmapEditorCounter++;
	}

	public static void StopLightmapEditing()
	{
		m_LightmapEditorCounter--;
	}

}
