/*
 * Turns on one list of GameObjects in Awake and a second list in Start, so each group switches on
 * at its own startup stage.
 */
using UnityEngine;

public class FObjectSequenceEnabler : MonoBehaviour {
	public GameObject[] onAwakeObjects;
	public GameObject[] onStartObjects;
	
	public void Awake () {
		if(onAwakeObjects == null) return;
		for(int i=0; i<onAwakeObjects.Length; ++i){
			onAwakeObjects[i].SetActive(true);
		}
	}

	public void Start () {
		if(onStartObjects == null) return;
		for(int i=0; i<onStartObjects.Length; ++i){
			onStartObjects[i].SetActive(true);
		}
	}
}
