/*
 * Debounces area changes: the camera must stay in a newly found area for areaLoadDelay seconds
 * before SetMainArea is called for it, and then it is called every frame.
 */
using UnityEngine;

public class StreamerCamera : MonoBehaviour {
	[Range(0.1f, 3f)]
	public float areaLoadDelay = 1.0f;
	private float Now { get { return Time.time; } }
	private StreamingArea lastAreaIn;
	private float nextSetTime;
	
	void OnEnable() {
		lastAreaIn = StreamingArea.mainArea;
		nextSetTime = 0f;
	}
	
	void Update () {
		Transform curt = transform;
		
		StreamingArea areaIn = StreamingArea.FindByPosition(curt.position);
		if (areaIn != lastAreaIn) {
			lastAreaIn = areaIn;
			nextSetTime = Now + areaLoadDelay; 
		} else if (Now >= nextSetTime) {
			StreamingArea.SetMainArea(areaIn);
		}
	}
}
