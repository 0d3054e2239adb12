/*
 * Forwards this renderer's visibility callbacks to other scripts. It can relay OnBecameVisible and
 * OnBecameInvisible through SendMessage, send an extra configured message, and disable scripts
 * while unseen. SendMessage ignores targets that have no receiver.
 */
using UnityEngine;






public class FOnBecameVisibleCommunicator : MonoBehaviour {

	public MonoBehaviour[] targetScripts;
	
	public string onVisibleMessage;
	public string onInvisibleMessage;
	
	public bool disableScriptOnInvisible;
	public bool relayOnVisibleEvents = true;

	public virtual void OnBecameVisible(){
		if(targetScripts != null){
			for(int i=0; i<targetScripts.Length; ++i){
				if(targetScripts[i] != null){
					if(relayOnVisibleEvents){
						targetScripts[i].SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
					}
					if(disableScriptOnInvisible){
						// The disable flag also re-enables the scripts on becoming visible, so
						// scripts switched off by OnBecameInvisible come back.
						targetScripts[i].enabled = true;
					}
					if(!string.IsNullOrEmpty(onVisibleMessage)){
						targetScripts[i].SendMessage(onVisibleMessage, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}




	public virtual void OnBecameInvisible(){
		if(targetScripts != null){
			for(int i=0; i<targetScripts.Length; ++i){
				if(targetScripts[i] != null){
					if(relayOnVisibleEvents){
						targetScripts[i].SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
					}
					if(disableScriptOnInvisible){
						targetScripts[i].enabled = false;
					}
					if(!string.IsNullOrEmpty(onInvisibleMessage)){
						targetScripts[i].SendMessage(onInvisibleMessage, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
}
