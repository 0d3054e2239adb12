/*
 * Calls Unload on the assigned FResource when its GameObject is destroyed, releasing one
 * reference.
 */
using UnityEngine;

public class FResourceGO : MonoBehaviour {

	public FResource res;
	public void SetResource(FResource r){
		res = r;
	}
	
	public void OnDestroy(){
		if(res != null){
			res.Unload();
		}
	}
}
