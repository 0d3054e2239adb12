/*
 * Shows a fading achievement pop-up and queues requests that arrive while one is already up.
 * ShowPopUp fills the label and icon and starts a fade-in coroutine. After the show time,
 * HidePopUp fades the pop-up out and hides the panel. ElaborateQueue then replays the oldest
 * queued entry through ShowPopUp, so queued pop-ups appear one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class FAchievementPopUpElement {
	
	public string	text;
	public Texture2D 	icon;
	public float	time;
	
	public FAchievementPopUpElement() {
		
		this.text	 = string.Empty;
		this.icon	 = null;
		this.time	 = 4;
		
	}
	
	public FAchievementPopUpElement( string text, Texture2D icon, float time ) {
		
		this.text	 = text;
		this.icon	 = icon;
		this.time	 = time;
		
		
	}
	
	
}

public class FGUIAchievementPopUp : FGUIBasePanel {
	
	public Texture2D defaultIcon;
	
	public dfTextureSprite icon;
	
	public dfLabel label;
	
	public float defaultShowTime	 = 4;
	
	private float actualShowTime	 = 4;
	
	public float smoothStep			 = 0.1f;
	
	public List<FAchievementPopUpElement> queue;
	
	public void ShowPopUp( string text, Texture2D icon = null, float time = -1 ) {
		
		// While actualStatus is set, the request is stored with its raw time. A time of -1 is
		// therefore resolved to defaultShowTime only when the entry is replayed.
		if( actualStatus ) {
			
			if( queue == null ) queue = new List<FAchievementPopUpElement>();
			
			queue.Add( new FAchievementPopUpElement( text, icon, time ) );
			
			return;
		
		}
		
		label.Text			 = text;
		
		if( icon != null )	this.icon.Texture = icon;
		else				this.icon.Texture = defaultIcon;
		
		if( time < 0 ) time	 = defaultShowTime;
		
		actualShowTime		 = time;
		
		StartCoroutine( "ShowPopUpCoroutine" );
		
	}
	
	public void HidePopUp() {
		
		StartCoroutine( "HidePopUpCoroutine" );
		
	}
	
	IEnumerator ShowPopUpCoroutine() {
		
		dfControl.Opacity	 = 0;
		
		ShowPanel();
	
		// Each frame adds smoothStep to the opacity. A step of 0.1 takes about ten frames to go
		// from 0 to full.
		while( dfControl.Opacity != 1 ) {
			
			dfControl.Opacity += smoothStep;
			
			yield return null;
			
		}		
		
		// The fade-out is scheduled by method name after actualShowTime seconds.
		Invoke( "HidePopUp", actualShowTime );
		
	}
	
	IEnumerator HidePopUpCoroutine() {
		
		dfControl.Opacity	 = 1;
		
		while( dfControl.Opacity != 0 ) {
			
			dfControl.Opacity -= smoothStep;
			
			yield return null;
			
		}	
		
		HidePanel();
		
		ElaborateQueue();
		
	}
	
	private void ElaborateQueue() {
		
		if( queue == null || queue.Count == 0 ) return;
		
		FAchievementPopUpElement cPopUpElement	 = queue[0];
		// The entry is removed before it is replayed, so it is shown only once.
		queue.RemoveAt( 0 );
		
		ShowPopUp( cPopUpElement.text, cPopUpElement.icon, cPopUpElement.time );
		
	}
	
}
