using System;
using System.IO;
using UnityEngine;

namespace FTerrain{
	/// <summary>
	/// This class is a base date structure for maps in FTerrain.
	/// </summary>
	[System.Serializable]
	public class DataMap
	{
		/// <summary>
		/// True, if and only if this data structure has been loaded fully
		/// </summary>
		public bool m_isLoaded;

		/// <summary>
		/// True, if and only if there has been any modification to the map after the last full load.
		/// </summary>
		public bool m_isDirty;

		/// <summary>
		/// Last path used to load the file.
		/// </summary>
		protected string lastLoadPath;

		/// <summary>
		/// Last name used to load the included file. This name is suffixed onto the <see cref="lastLoadPath">load path</see>
		/// to fully access the data stored by the class, consisting generally of a primary header/index file and one or more
		/// subsequent binary files.
		/// </summary>
		protected string lastLoadName;

		/// <summary>
		/// Constructor.
		/// 
		/// Initialize the variables to non-load states.
		/// </summary>
		public DataMap()
		{
			m_isLoaded = false;
			m_isDirty = false;
			lastLoadPath = null;
			lastLoadName = null;
		}

		public virtual bool isLoaded
		{
			get{
				return m_isLoaded;
			}
		}

		/// <summary>
		/// Sets this <see cref="DataMap" /> to dirty state (it should be saved)
		/// </summary>
		public virtual void SetDirty()
		{
			// A map that is not loaded can never become dirty.
			m_isDirty = isLoaded;
		}

		/// <summary>
		/// Un sets the dirty state
		/// </summary>
		protected virtual void UnsetDirty()
		{
			m_isDirty = false;
		}

		public bool isDirty
		{
			get{
				return m_isDirty;
			}
		}
		
		/// <summary>
		/// Returns the name of the last file load
		/// </summary>
		public string name
		{
			get{
				return lastLoadName;
			}
		}

		/// <summary>
		/// Loads the file with as the specified name.
		/// 
		/// Only loads data if tis map is not dirty
		/// 
		/// </summary>
		/// <param name='path'>
		/// Path.
		/// </param>
		/// <param name='name'>
		/// Name.
		/// </param>
		public void Load(string path, string name, bool ignoreDirty = false)
		{
			// A dirty map is only reloaded with ignoreDirty, because loading would overwrite the
			// unsaved changes.
			if(!isDirty || ignoreDirty)
			{
				UnsetDirty();
				Internal_Load(path,name);
				lastLoadPath = path;
				lastLoadName = name;
			}
			else
			{
				Debug.LogError("Loading dirty maps would cause data loss. Save the map first!");
			}

		}

		/// <summary>
		/// Reload the specified ignoreDirty.
		/// </summary>
		/// <param name='ignoreDirty'>
		/// Ignore dirty.
		/// </param>
		public void Reload(bool ignoreDirty=false)
		{
			if(!isLoaded)
			{
				Debug.LogError("Cannot Reload() a map that has not been loaded.");
				return;
			}
			// A dirty map is kept by Unload and refused by Load unless
			// ignoreDirty is true.
			Unload(ignoreDirty);
			Load(lastLoadPath,lastLoadName,ignoreDirty);
		}

		protected virtual void Internal_Load(string path, string name)
		{

		}


		/// <summary>
		/// Saves the map if dirty.
		/// </summary>
		/// <param name='path'>
		/// Path.
		/// </param>
		/// <param name='name'>
		/// Name.
		/// </param>
		public void SaveIfDirty(string path,string name)
		{
			if(isDirty)
			{
				Save(path,name);
			}
		}

		/// <summary>
		/// Saves the map if dirty and unloads the map. Note that this method will not unload
		/// the map is saving fails, e.g. due to no write access or the map being empty.
		/// </summary>
		/// <param name='path'>
		/// Path.
		/// </param>
		/// <param name='name'>
		/// Name.
		/// </param>
		public void SaveIfDirtyAndUnload(string path,string name)
		{
			SaveIfDirty(path,name);
			// If saving failed the map stays dirty and is kept loaded, so the changes are not
			// lost.
			if(!isDirty)
			{
				Unload();
			}
		}

		public void Unload(bool ignoreDirty=false){
			// Dirty maps stay loaded unless ignoreDirty is set; nothing is logged.
			if( isDirty && !ignoreDirty)
			{
				return;
			}
			if(Internal_Unload()){
				m_isLoaded = false;
			}else{
				Debug.LogError( string.Format("Could not unload map {0}/{1}",lastLoadPath,lastLoadName) );
			}


		}
		
		public void Destroy(){
			Unload(true);
		}
		
		protected virtual bool Internal_Unload(){
			return true;
		}
		
		public void Overwrite(){
			if(!isLoaded){
				Debug.LogError("Cannot Overwrite() a map that has not been loaded.");
				return;
			}
			Save(lastLoadPath,lastLoadName);
		}

		/// <summary>
		/// Save the map at the specified (new) path and with the specified (new) name
		/// </summary>
		/// <param name='path'>
		/// Path.
		/// </param>
		/// <param name='name'>
		/// Name.
		/// </param>
		public void Save(string path, string name)
		{
			if(isLoaded)
			{
				// Creates the target folder first so Internal_Save can write into a new path.
				Directory.CreateDirectory(path);
				if(Internal_Save(path,name))
				{
					// The map is marked clean only when Internal_Save reports success.
					UnsetDirty();
				}else{
					Debug.LogError( string.Format("Could not save map path: {0} name: {1}",path,name) );
				}
			}
		}
		
		protected virtual bool Internal_Save(string path, string name)
		{
			return true;
		}

		/// <summary>
		/// Copies only the state flags and load path and name; subclasses copy their own data.
		/// </summary>
		public virtual TMap Copy<TMap>()
		where TMap : DataMap, new()
		{
			// default behaviour
			var map = new TMap();
			map.m_isDirty = m_isDirty;
			map.m_isLoaded = m_isLoaded;
			map.lastLoadName = lastLoadName;
			map.lastLoadPath = lastLoadPath;
			return map;
		}
		
		public long ByteSize{
			get{
				return Internal_GetByteSize();	
			}
		}
		
		protected virtual long Internal_GetByteSize(){
			// Subclasses must override this, or ByteSize throws.
			throw new NotImplementedException("Datamap::Internal_GetByteSize() must be implemented in subclasses!");
		}
	}

}
