/*
 * Keeps named debug values, each with an expiry time, and prints the live ones into a label once
 * per second. Static CDebug calls reach the most recently awakened panel through instance. _CDebug
 * then finds or creates the entry by name and refreshes its value and lifetime. LateUpdate drops
 * expired entries before writing one "name = value" line per remaining entry.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class FGUIDebugInfoClass  {
	
	public string name;
	
	public string value;
	
	public float destroyTime;
	
	public float lifeTime 	 = 5;
	
	public FGUIDebugInfoClass( string nm ) {
		
		name			 = nm;
		
		if( lifeTime == 0f ) lifeTime = 5;
		
		destroyTime		 = Time.time + lifeTime;
		
	}
	
	public FGUIDebugInfoClass( string nm, float lt ) {
		
		lifeTime		 = lt;
		name			 = nm;
		
		destroyTime		 = Time.time + lifeTime;
		
	}
	
	public void UpdateValue( string vl ) {
		
		value			 = vl;
		
		// Setting a value also pushes the expiry lifeTime seconds past the current time.
		destroyTime		 = Time.time + lifeTime;
		
	}
	
	public bool StillActive( float tm ) {
		
		// An entry with a negative lifetime never expires. Otherwise it lapses once tm passes
		// destroyTime. For example, an entry set at time 10 with lifetime 5 stays active until 15.
		if( tm > destroyTime && lifeTime >= 0  ) return false;
		
		return true;
		
	}
	
	public void UpdateTime( float lf ) {
		
		lifeTime		 = lf;
		
		destroyTime		 = Time.time + lifeTime;
		
	}
	
}

public class FGUIDebugPanel : FGUIBasePanel
{
	
	public static FGUIDebugPanel instance;
	
	public string debugSceneName;
	
	public dfLabel mainDisplay;
	
	public List<FGUIDebugInfoClass> debugInfos;
	
	private FGUIDebugInfoClass tmpC;
	
	public static void CDebug( string nm, string vl, float tm ) {
		
		// Calls made before any panel has awakened are silently dropped.
		if( instance != null ) instance._CDebug( nm, vl, tm );
		
	}
	
	public static void CDebug( string nm, string vl ) {
		
		if( instance != null ) instance._CDebug( nm, vl, 5 );
		
	}
	
	public override void Awake() {
		
		base.Awake();
		
		instance	 = this;
		
	}
	
	public void _CDebug( string nm, string vl, float time ) {
		
		tmpC	 		 = GetDebugInfo( nm );
		
		tmpC.value		 = vl;
		
		tmpC.UpdateTime( time );
		
	}
	
	public void LoadDebugScene() {
		
		Application.LoadLevel( debugSceneName );
		
	}
	
	public FGUIDebugInfoClass GetDebugInfo( string nm ) {
		
		if( debugInfos == null ) debugInfos	 = new List<FGUIDebugInfoClass>();
		
		// Lookup is a linear search by name. Because an existing entry is reused, each name
		// appears in the list at most once.
		for( int i=0; i < debugInfos.Count; i++ )
			if( debugInfos[i].name == nm  ) return debugInfos[i];
		
		FGUIDebugInfoClass cNew	 = new FGUIDebugInfoClass( nm );
		
		debugInfos.Add( cNew );
		
		return cNew;
		
	}
	
	public void RemoveDebugInfo( string nm ) {
		
		if( debugInfos == null ) return;
		
		FGUIDebugInfoClass cRem	 = null;
		
		for( int i=0; i < debugInfos.Count; i++ )
			if( debugInfos[i].name == nm  ) {
				
				cRem	 = debugInfos[i];
				break;
				
			}
		
		if( cRem != null ) debugInfos.Remove( cRem );
		
	}
	
	float nextUpdateTime	= 0;
	
	public void LateUpdate() {
		
		if( Time.time >= nextUpdateTime ) {
		
			// Limits cleanup and the label rebuild to once per second of game time.
			nextUpdateTime	 = Time.time + 1;
			
			CleanDebugInfos();
			
			UpdateMainDebugdisplay();
			
		}
		
	}
	
	private void CleanDebugInfos() {
		
		if( debugInfos != null ) {
			
			FGUIDebugInfoClass cD	 = null;
			
			for( int i=0; i < debugInfos.Count; i++ ) {
				
				cD	 = debugInfos[i];
				
				if( !cD.StillActive( Time.time ) ) {
					
					debugInfos.Remove( cD );
					
					// Stepping back after Remove keeps the element that shifted into index i from
					// being skipped.
					i--;
					
				}
				
			}
			
		}
		
	}
	
	private void UpdateMainDebugdisplay() {
		
		string cTmpLabel	= string.Empty;
		
		for( int i=0; i < debugInfos.Count; i++ )
			cTmpLabel		+= debugInfos[i].name + "  = " + debugInfos[i].value + "\n";
		
		mainDisplay.Text	 = cTmpLabel;
		
	}
	
	public void MusicDebugChangeTrack() {
		
		GameController.gameMode.gameModeMusic.debugChangeTrack();
		
	}
	
}
