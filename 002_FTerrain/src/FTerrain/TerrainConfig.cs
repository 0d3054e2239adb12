/*
 * XML-serialisable snapshot of an FTerrain's settings: name, quality, unadjusted size and centre,
 * creation modes and LOD setups. A config is built from a terrain, written to the directory path
 * plus "/<name>_config.xml", read back by name and applied to a terrain. Setups are copied element
 * by element in both directions, so the config and the terrain do not share setup objects.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace FTerrain
{
	[Serializable]
	[XmlRoot("TerrainConfiguration")]
	public class TerrainConfig
	{
		public string terrainName = "Terrain";
		public int quality = 0;
		public Vector2 size = Vector2.one;
	    public double centerCoordX = 0;
	    public double centerCoordY = 0;
	    public FTerrain.CreationMode terrainCreationMode;
        public FTerrain.MeshCreationMode meshCreationMode;
		[XmlArray("Setups")]
        [XmlArrayItem("Setup")]
        public TerrainSetup[] terrainSetups;
	
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to deserialise.
		/// </summary>
		public TerrainConfig(){}

		public TerrainConfig(FTerrain terrain)
		{	
			terrainName = string.Copy(terrain.terrainName);
			quality = terrain.quality;
			size = terrain.notAdjustedSize;
			centerCoordX = terrain.notAdjustedCenterWorlCoordinates.x;
			centerCoordY = terrain.notAdjustedCenterWorlCoordinates.y;
			terrainCreationMode = terrain.creationMode;
			meshCreationMode = terrain.meshCreationMode;
            terrainSetups = new TerrainSetup[terrain.setups.Length];
			for( int i=0; i<terrainSetups.Length; i++ )
				terrainSetups[i] = new TerrainSetup(terrain.setups[i]);
		}

		public void SaveToDirectory(string saveDirPath)
		{
			Directory.CreateDirectory(saveDirPath);
			// getSaveName supplies the leading "/", so the directory path is joined to it
			// directly.
			string saveName = saveDirPath + getSaveName(terrainName);
 
	        FileStream  fileStream    = new FileStream(saveName, FileMode.Create);

			XmlSerializer  serializer = new XmlSerializer(typeof(TerrainConfig));
			serializer.Serialize(fileStream, this);
	        fileStream.Close();
		}

		public static string getSaveName(string terrainName)
		{
			return "/"+terrainName +"_config.xml";
		}

		/// <summary>
		/// Returns null when no file exists for that terrain name.
		/// </summary>
		public static TerrainConfig newWithDirectoryAndTerrainName(string loadDirPath, string terrainName)
		{
			String loadName = loadDirPath + getSaveName(terrainName);
			TerrainConfig config = null;

	        if( File.Exists(loadName) )
	        {
	        	FileStream fileStream = new FileStream(loadName, FileMode.Open, FileAccess.Read, FileShare.Read);
				
				XmlSerializer serializer = new XmlSerializer(typeof(TerrainConfig));
				XmlReaderSettings settings = new XmlReaderSettings();
				// A null resolver stops the reader from fetching external entities or DTDs
				// referenced by the file.
				settings.XmlResolver = null;
				XmlReader reader = XmlReader.Create(fileStream, settings);
				config = serializer.Deserialize(reader) as TerrainConfig;

				reader.Close();
				fileStream.Close();
		    }
		    return config;
		}

		public void ApplyToTerrain(FTerrain terrain)
		{
			terrain.terrainName = string.Copy(terrainName);
			terrain.quality = quality;
			terrain.notAdjustedSize = size;
			terrain.notAdjustedCenterWorlCoordinates = new Vector2d(centerCoordX, centerCoordY);
			terrain.creationMode = terrainCreationMode;
			terrain.meshCreationMode = meshCreationMode;
			
			// terrainSetups must be non-null here; the terrain's setups array is replaced by
			// copies.
			terrain.setups = new TerrainSetup[terrainSetups.Length];
			for( int i=0; i<terrainSetups.Length; i++ )
				terrain.setups[i] = new TerrainSetup(terrainSetups[i]);
		}
	}
}
