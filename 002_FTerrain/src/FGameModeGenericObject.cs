/*
 * A trigger object that can be saved and restored through a nested state class holding its world
 * position, rotation and game object name. ToXMLString builds that state and serializes it with
 * XmlSerializer. LoadFrom applies only position and rotation, so prefabName is left for the caller
 * to use.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public class FGameModeGenericObject : FTrigger {
	
	public void LoadFrom(FGameModeGenericObjectSerializedState obj){
		transform.position = obj.position;
		transform.rotation = obj.rotation;
	}
	
	public FGameModeGenericObjectSerializedState ToSerializedState(){
		return new FGameModeGenericObjectSerializedState(this);
	}
	
	/// <summary>
	/// Returns the state object serialized as XML.
	/// </summary>
	public string ToXMLString(){
		FGameModeGenericObjectSerializedState sd = this.ToSerializedState();
		// A new XmlSerializer is built on each call, and the StringWriter is disposed once the XML
		// text has been taken.
		XmlSerializer serializer = new XmlSerializer(typeof(FGameModeGenericObjectSerializedState));
		using (StringWriter writer = new StringWriter()){
			serializer.Serialize(writer, sd);
			return writer.ToString();
		}
	}

	[System.Serializable]
	[XmlRoot("FGameModeGeneicObjectSerializedState")]
	public class FGameModeGenericObjectSerializedState {
		
		public Vector3 position;
		public Quaternion rotation;
		public string prefabName;
		
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances when
		/// deserializing.
		/// </summary>
		public FGameModeGenericObjectSerializedState (){
			
		}
		
		public FGameModeGenericObjectSerializedState (FGameModeGenericObject c){
			position = c.transform.position;
			rotation = c.transform.rotation;
		    prefabName = c.gameObject.name;
		}
	}
}
