/*
 * Unity component that owns one CGameObjectStreamer and runs its load and unload coroutines from
 * lifecycle events and from Toggle.
 */
using UnityEngine;

public class GameObjectStreamer : MonoBehaviour {

	public bool loadOnEnable;
	public bool unloadOnDisable;

	[ContextMenuItem("Recalculate Bundle Path","RecalculateBundlePath")]
	public CGameObjectStreamer core;
	
	private bool m_AppQuit = false;
	
	/**
	 * computes the bundlePath from the game object's name
	 */
	public void RecalculateBundlePath() {
		core.CalculateBundlePath ( gameObject.name );
	}
	
	/// <summary>
	/// Creates the core if it is absent and fills an empty bundle path from the object's name
	/// before any optional load.
	/// </summary>
	protected void OnEnable() {
		if ( core == null ) {
			core = new CGameObjectStreamer ();
		}
		
		if ( string.IsNullOrEmpty ( core.bundlePath ) ) {
			RecalculateBundlePath();
		}
		
		
		if ( loadOnEnable ) {
			LoadGameObjectAsync ();
		} 
	}
	
	protected void OnDisable() {
		if ( unloadOnDisable && ! m_AppQuit ) {
			// Unity sometimes lose coroutine once a GameObject is starting to be destroyed on game exit
			FMonoTools.FStartCoroutine ( core.UnloadAsync() ); 
		}
	}
	
	/// <summary>
	/// Uses the synchronous unload, since coroutines started on this component stop when it is
	/// destroyed.
	/// </summary>
	protected void OnDestroy() {
		if ( ! m_AppQuit ) {
			UnloadNow ();
		}
	} 
	
	public void UnloadNow() {
		core.UnloadNow ();
	}
	
	private void OnApplicationQuit () {
		m_AppQuit = true;
	}
	
	/// <summary>
	/// A load in progress counts as loaded, so toggling during loading starts an unload that aborts
	/// it.
	/// </summary>
	public void Toggle() {
		if ( core.m_isLoaded || core.m_isLoading ) {
			UnloadGameObjectAsync();
		} else {
			LoadGameObjectAsync();
		}
	}
	
	public void LoadGameObjectAsync () {
		StartCoroutine ( core.LoadAsync () );
	}
	
	public void UnloadGameObjectAsync () {
		StartCoroutine ( core.UnloadAsync () );
	}
	

}
