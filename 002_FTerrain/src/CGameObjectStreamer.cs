/*
 * Streams one game object from an asset bundle and tracks its state with the loading, unloading
 * and loaded flags plus a private abort request. LoadAsync runs as a coroutine: it first waits for
 * the shared-assets loader, then downloads the bundle through WWW, and then either loads a level
 * additively and finds its root by name, or instantiates the bundle's main asset. UnloadAsync and
 * UnloadNow destroy the root and release the bundle through ResourcesStreamer. A load is stopped
 * by setting the abort flag, which LoadAsync checks after its yields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;

[System.Serializable]
public class CGameObjectStreamer {

	public string bundlePath;
	public bool cacheBundleURL = true;
	public bool useLoadLevelAsync;
	public string levelName;
	public bool m_isLoading = false;
	public bool m_isUnloading = false;
	public bool m_isLoaded = false;
	private bool m_AbortLoading = false;
	public AssetBundle bundle = null;
	public GameObject m_Root = null;
	private WWW www;
	private string m_CompleteBundleURL;


	public static System.Text.StringBuilder hiccupReport = null;
	public static void PrintHiccupReport () {
		SaveHiccupReport();
		System.Console.Write("Disabled");
	}
	public static void ClearHiccupReport () {
		System.Console.Write("Disabled");
	}
	public static void SaveHiccupReport () {
		System.Console.Write("Disabled");
	}



	/// <summary>
	/// bundlePath becomes the given name unchanged; the format string adds nothing.
	/// </summary>
	public void CalculateBundlePath(string gameObjectName) {
		bundlePath = string.Format("{0}",gameObjectName);
	}
	
	/// <summary>
	/// Synchronous teardown. When a load is running it sets the abort flag but clears m_isLoading
	/// itself, so the running coroutine only notices at its next abort check.
	/// </summary>
	public void UnloadNow() {
		if ( m_isLoading ) {
			m_AbortLoading = true;
		} 
		
		if ( www != null ){
			www.Dispose();
			www = null;
		}
		if ( m_Root ) {
			m_Root.SetActive(false);
			GameObject.Destroy ( m_Root );
		}
		if ( bundle ) {
			ResourcesStreamer.UnloadBundleCustom ( ref bundle , true );
		}
		
		m_isLoaded = false;
		m_isLoading = false;
		m_isUnloading = false;
	}
	
	/// <summary>
	/// Resolves the URL through the active config on first read. With cacheBundleURL false the
	/// result is recomputed on every read and never stored.
	/// </summary>
	private string CompleteBundleURL {
		get {
			if ( string.IsNullOrEmpty ( m_CompleteBundleURL ) ) {
				string completeBundleURL =  StreamedSceneConfig.activeConfig.BundleURL( bundlePath );
				if ( ! cacheBundleURL ) {
					return completeBundleURL;
				}
				m_CompleteBundleURL = completeBundleURL;
			} 
			return m_CompleteBundleURL;
		}
	}
	
	
	public IEnumerator LoadAsync ( bool unloadBundleImmediate = false ) {
		return LoadAsync ( null , null , unloadBundleImmediate );
	}

	/// <summary>
	/// onLoadFinish runs only when callbackHandler is a live Unity object, and then on every exit,
	/// including errors and aborts. Callers must read m_isLoaded to learn the outcome.
	/// </summary>
	public IEnumerator LoadAsync ( Component callbackHandler , System.Action<CGameObjectStreamer> onLoadFinish , bool unloadBundleImmediate ) {
		if ( m_isLoaded ) {
			if ( m_isUnloading ) {
				Debug.LogError ( "Cannot load while unloading" );
			} else {
				Debug.LogError ( "Already loaded" );
			}
			if ( callbackHandler ) onLoadFinish ( this );
			yield break;
		}
		if ( m_isLoading ) {
			Debug.LogError ( "Already loading" );
			if ( callbackHandler ) onLoadFinish ( this );
			yield break;
		}
		
		m_isLoading = true;
		
		// This one-frame gap lets an unload issued right after the start set the abort flag before
		// any work begins.
		yield return null;
		
		
		if ( m_AbortLoading ) {
			m_AbortLoading = false;
			m_isLoading = false;
			if ( callbackHandler ) onLoadFinish ( this );
			
			yield break;
		}
		
		// LOAD SHARED ASSETS FROM SHARED BUNDLE
		FSharedAssetsLoader sharedAssetsLoader = FSharedAssetsLoader.singleton;
		if ( sharedAssetsLoader != null ) {
			// If no one has started the shared loader, this coroutine drives it inline by stepping
			// its enumerator. Otherwise it polls each frame until the other run finishes.
			if ( ! sharedAssetsLoader.isLoaded && ! sharedAssetsLoader.m_isLoading ) {
				IEnumerator ie = sharedAssetsLoader.LoadAsync();
				while ( ie.MoveNext() ) {
					yield return ie.Current;
				}
				
				if ( m_AbortLoading ) {
					m_AbortLoading = false;
					m_isLoading = false;
					if ( callbackHandler ) onLoadFinish ( this );
					
					yield break;
				}
			} else {
				while ( sharedAssetsLoader.m_isLoading ) {
					yield return null;
					if ( m_AbortLoading ) {
						m_AbortLoading = false;
						m_isLoading = false;
						if ( callbackHandler ) onLoadFinish ( this );
						
						yield break;
					}
				}
			}
			// Without the shared assets the routine ends here with m_isLoaded still false.
			if ( ! sharedAssetsLoader.isLoaded ) {
				m_isLoading = false;
				if ( callbackHandler ) onLoadFinish ( this );
				
				yield break;
			}
		}
		
		// LOAD GAME OBJECT
		
		string bundleURL = CompleteBundleURL;
		
		bundle = null;
		
		// The config's priority is applied globally when it differs and is not restored
		// afterwards.
		ThreadPriority tp = Application.backgroundLoadingPriority;
		ThreadPriority loadingPriority = ResourcesStreamer.sharedStreamer.config.backgroundLoadingPriority;
		if ( tp != loadingPriority ) {
			Application.backgroundLoadingPriority = loadingPriority;
		}
		
		if ( www != null ) {
			Debug.LogError("CGOStreamer: www != null, should not happen at this point.");
			www.Dispose();
		}
		// While this request runs, an unload may dispose it and null the field, which the null
		// check below treats as an abort. The using block disposes it at the end, which is why the
		// field is cleared afterwards.
		using ( www = new WWW ( bundleURL ) ) {
			www.threadPriority = loadingPriority;
			
			yield return www;
			
			if ( ! m_AbortLoading ) {
				if ( www != null ) {
					// On a failed download the bundle stays null, so the routine later finishes
					// with m_isLoaded false.
					if ( www.error == null && www.isDone ) {
						yield return null; // wait a frame to "unlock" thread priority (otherwise there will be hiccups)

						bundle = www.assetBundle;
					} else {
						if ( Debug.isDebugBuild ) {
							Debug.LogError(string.Format("Streaming: BUNDLE COULD NOT BE LOADED! URL: {0} isDone: {1}, wwwError: {2}" , www.url , www.isDone , www.error ));
							if ( ! www.isDone && www.error == null ) {
								Debug.LogError("\tDid you use StartCoroutine()?");
							}
						}
					}
				} else {
					m_AbortLoading = true;
				}
			} 
			
		} 
		www = null; // after "using" it's automatically disposed
		
		if ( ! m_AbortLoading ) {
			
			// Another frame gap so a pending abort is seen before the object is built. From this
			// point an abort leaves m_isLoaded true exactly when a bundle was obtained.
			yield return null;
			
			
			if ( m_AbortLoading ) {
				m_AbortLoading = false;
				m_isLoading = false;
				m_isLoaded = bundle ? true : false;
				if ( callbackHandler ) onLoadFinish ( this );
				
				yield break;
			}
			
			if ( bundle ) { // can be null if bundle loading failed
				// The root is looked up at the top of the hierarchy under exactly levelName. For
				// example, levelName "Town" is searched as "/Town".
				if ( useLoadLevelAsync ) {
					
					Application.backgroundLoadingPriority = loadingPriority;
					
					AsyncOperation op = Application.LoadLevelAdditiveAsync(levelName); 
					
					yield return op; 
					
					m_Root = GameObject.Find(string.Format("/{0}", levelName));
					if ( ! m_Root ) {
						Debug.LogError(string.Format("Cannot find root object '{0}' in streamed scene." , levelName));
					}
					
					m_isLoaded = true;
					m_AbortLoading = false;
					
				} else {
				
					UnityEngine.Object mainAsset = null;
					
					mainAsset = bundle.mainAsset;
					
					yield return null;
				
					// A null main asset ends loading like an abort, with m_Root left unset.
					if ( m_AbortLoading || ! mainAsset ) {
						m_AbortLoading = false;
						m_isLoading = false;
						m_isLoaded = bundle ? true : false;
						if ( callbackHandler ) onLoadFinish ( this );
						
						yield break;
					}
					
					m_Root = (GameObject)GameObject.Instantiate ( mainAsset ); 
					
					// Waits up to ten frames for pending FResource requests before unloading the
					// bundle. With LodGrid.fastLoading set, the loop exits after one frame and the
					// bundle is unloaded. If the count stays positive, wait goes 10→0 on the tenth
					// frame and the bundle is kept for a later unload.
					if ( unloadBundleImmediate ) {
						bool unloadbundle = true; 
						int wait = 10;
						do {
							yield return null;
							if ( m_AbortLoading ) {
								m_AbortLoading = false;
								m_isLoading = false;
								m_isLoaded = bundle ? true : false; 
								if ( callbackHandler ) onLoadFinish ( this );
								
								yield break;
							}
							if ( --wait <= 0 ) {
								unloadbundle = false;
								break;
							}
						} while ( FResource.m_ResourceRequestCount > 0 && ! LodGrid.fastLoading ); 
						
						if ( unloadbundle ) {
							ResourcesStreamer.UnloadBundleCustom( ref bundle , true );
						} else if ( Debug.isDebugBuild ) {
							Debug.Log ( "<b>CGOStreamer</b>: will unload bundle later because FResource is loading.");
						}
					}
					
					if ( m_Root ) {
						
						// A root that arrives inactive is activated one frame later.
						if ( ! m_Root.activeSelf ) { // could be already active if it's a fully-prefab GO
							yield return null;
							m_Root.SetActive(true);
						}
						
					} else {
						Debug.LogError("Main Asset is NULL? " + bundlePath );
					}
					
					m_isLoaded = true;
				} 
				
			}
			
			
		} else {
			// Abort during the download stage; the bundle is usually null here, so m_isLoaded ends
			// false.
			m_AbortLoading = false;
			m_isLoaded = bundle ? true : false;
		}
		
		m_isLoading = false;
		if ( callbackHandler ) onLoadFinish ( this);
		
		yield break;
	}
	
	public IEnumerator UnloadAsync () {
		return UnloadAsync ( null , null );
	}
	/// <summary>
	/// Only a second concurrent unload is rejected. A load in progress is stopped by disposing the
	/// request and setting the abort flag, then this waits until LoadAsync clears m_isLoading
	/// before tearing down.
	/// </summary>
	public IEnumerator UnloadAsync ( Component callbackHandler, System.Action<CGameObjectStreamer> onUnloadFinish) {
		if ( m_isUnloading ) {
			Debug.LogError ( "Already unloading" );
			if ( callbackHandler ) onUnloadFinish ( this );
			yield break;
		}
		
		m_isUnloading = true;
		
		yield return null;
		
		
		if ( m_isLoading ) {
			Debug.LogWarning ( "<b>Unloading while Loading, will try to abort loading</b>" );
			
			if ( www != null ) {
				www.Dispose();
				www = null;
			}
			m_AbortLoading = true;
		
			// wait for CGO object to end loading and remove itself
			do {
				yield return null;
			} while ( m_isLoading ); 
			
		} else if ( ! m_isLoaded ) {
			Debug.LogError ( "Already unloaded" );
			m_isUnloading = false;
			if ( callbackHandler ) onUnloadFinish ( this );
			yield break;
		}
		
		// othewise it will leave a "ghost" model when toggling
		if ( m_Root ) {
			m_Root.SetActive(false);
			GameObject.Destroy ( m_Root );
			
			// Destroy completes at frame end, so this waits until the reference compares as null
			// before the bundle is released.
			do {
				yield return null;
			} while ( m_Root ); 
		}
		
		if ( bundle ) {
			
			// Waits at most 100 frames for FResource requests. If they never drain, wait ends at
			// -1, so the debug error is logged and the bundle is unloaded anyway.
			int wait = 100;
			while ( wait-- > 0 && FResource.m_ResourceRequestCount > 0 ) {
				yield return null;
			}
			
			if ( wait <= 0 && Debug.isDebugBuild ) {
				Debug.LogError( "CGOStreamer: aooo ma sto FResource quanto ce mette a caricà? Io scarico lo stesso!" );
			}
			ResourcesStreamer.UnloadBundleCustom ( ref bundle , true );
		}
		
		m_isLoaded = false;
		m_isUnloading = false;
		if ( callbackHandler ) onUnloadFinish ( this);
		yield break;
	}

}
