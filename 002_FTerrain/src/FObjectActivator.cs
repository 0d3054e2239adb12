/*
 * Switches a list of GameObjects on or off together, and can also turn them off at Start or on for
 * a set time.
 */
using UnityEngine;

public class FObjectActivator : MonoBehaviour {
	public GameObject[] objects;
	public bool disableOnStart = true;
	
	// Use this for initialization
	void Start () {
		if(disableOnStart) CDeActivate();
	}
	
	public void CActivate(){
		Toggle(true);
	}
	
	public void CDeActivate (){
		Toggle(false);
	}

	public void ActivateForTime(float tm){
		Toggle(true);
		// Invoke looks the method up by name, so renaming CDeActivate would break the timed
		// switch-off.
		Invoke("CDeActivate", tm);
	}
	
	public void Toggle(bool st){
		if(objects != null){
			for(int i =0; i < objects.Length; i++){
				if(objects[i] != null){
					objects[i].SetActive(st);
				}
			}
		}
	}

}
