/*
 * Alternates ten-second phases: one starts 300 short coroutines every frame, the next starts none.
 */
using UnityEngine;
using System.Collections;

public class IEnumeratorMemTester : MonoBehaviour {
	private int state;
	private float time;

	// Use this for initialization
	void Start () {
		state = 0;
		time = Time.time + 10f;
		Debug.Log("Allocating...");
	}
	
	// Update is called once per frame
	void Update () {
		if (state == 0) {
			for (int i = 0; i < 300; i++) {
				StartCoroutine(Test());
			}
			if (Time.time >= time) {
				Debug.Log("Deallocating...");
				state = 1;
				time = Time.time + 10f;
			}
		} else if (state == 1) {
			if (Time.time >= time) {
				Debug.Log("Allocating...");
				state = 0;
				time = Time.time + 10f;
			}
		}
	}
	
	private IEnumerator Test() {
		// Each coroutine lives one frame plus one second, so many frames' worth of coroutines
		// overlap during the starting phase.
		yield return null;
		yield return new WaitForSeconds(1f);
	}
}
