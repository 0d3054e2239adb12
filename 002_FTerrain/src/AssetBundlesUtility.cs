/*
 * Loads assets from bundles in the streaming assets folder using Unity's WWW and AssetBundle APIs.
 * A caller builds a URL from a file name, streams it with StreamBundle, takes the bundle with
 * GetBundle once the download is done, starts an async load with LoadAsset, instantiates the
 * result and finally unloads the bundle. Most steps return null or do nothing when given null, so
 * a failed download carries through as null.
 */
using UnityEngine;

public class AssetBundlesUtility : MonoBehaviour 
{
	public static readonly string BundleExt = ".unity3d";
	private static string m_StreamingAssetsPath;
	public static string StreamingAssetsPath
	{
		get 
		{
			// The path is read from Unity only on first use. The setter can override it, and
			// setting it to null makes the next read fetch it again.
			if ( m_StreamingAssetsPath == null ) 
			{
				m_StreamingAssetsPath = Application.streamingAssetsPath;
			}
			return m_StreamingAssetsPath;
		}
		
		set
		{
			m_StreamingAssetsPath = value;
		}
	}
	
	public static string BuildBundleURL( string bundleFileName )
	{
		// The extension is added only when missing, so "terrain" and "terrain.unity3d" both end in
		// "terrain.unity3d".
		if( !bundleFileName.EndsWith( BundleExt ) )
		{
			bundleFileName += BundleExt;
		}
		return string.Format("file:///{0}/{1}", StreamingAssetsPath, bundleFileName);
	}
	
	public static string BuildBundlePath( string bundleFileName )
	{
		if( !bundleFileName.EndsWith( BundleExt ) )
		{
			bundleFileName += BundleExt;
		}
		return string.Format("{0}/{1}", StreamingAssetsPath, bundleFileName);
	}
	
	public static WWW StreamBundle( string sURL )
	{
		WWW www = new WWW( sURL );
		
		return www;
	}
	
	public static AssetBundle GetBundle( WWW www )
	{
		// If the download failed or is unfinished, this returns null and leaves the WWW
		// undisposed.
		if( www == null || www.error != null || !www.isDone )
		{
			return null;
		}
		AssetBundle bundle = www.assetBundle;
		// The WWW is disposed once its bundle is taken, so the caller must not reuse it.
		www.Dispose();
        return bundle;
	}
	
	public static AssetBundleRequest LoadAsset( AssetBundle assetBundle , string name , System.Type t )
	{				
		if ( assetBundle == null )
		{
			return null;
		}
		
		AssetBundleRequest request = assetBundle.LoadAsync( name, t );
		
		return request;
	}
	
	public static Object InstantiateAsset( AssetBundleRequest request )
	{    
		if ( request == null ) 
		{ 
			return null; 
		}
		
		Object obj = (Object)Instantiate( request.asset );

		return obj;
	}
	
	public static Object InstantiateAsset( AssetBundleRequest request , Vector3 pos , Quaternion rot )
	{    
		if ( request == null ) 
		{ 
			return null; 
		}
		
		Object obj = Instantiate( request.asset , pos , rot );
		
		return obj;
	}
	
	public static void UnloadBundle( AssetBundle assetBundle , bool unloadObjs )
	{
		if( assetBundle == null )
		{
			return;
		}
		assetBundle.Unload( unloadObjs );
	}
	
}
