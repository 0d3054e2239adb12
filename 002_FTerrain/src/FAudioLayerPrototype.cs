/*
 * Holds one audio layer's volume as three multiplied factors. Only the player-set layerVolume is
 * persisted, through FPlayerPrefs, under a key built from the layer name.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class FAudioLayerPrototype
{

		public FAudioLayer layer;
		public float layerVolume = 1f;
		public float baseVolume = 1f;
		public float scriptableVolume = 1f;
		private float startScriptableVolume = 1f;
		
		public FAudioLayerPrototype()
		{
			this.layerVolume = 1f;
			this.baseVolume = 1f;
			this.scriptableVolume = 1f;
			this.startScriptableVolume = this.scriptableVolume;
		}
		public FAudioLayerPrototype(FAudioLayer aLayer)
		{
			this.layer = aLayer;
		}
		public void Setup()
		{
			
		}
		public void Load()
		{
			if(FPlayerPrefs.HasKey("LYS_" + this.layer.ToString(),false))
			{
				this.layerVolume = FPlayerPrefs.GetFloat("LYS_" + this.layer.ToString(),false);
			}
		}
		public void Save()
		{
			FPlayerPrefs.SetFloat("LYS_" + this.layer.ToString(), this.layerVolume,false,LorsaVex.GameDatumMergeCondition.Always);
		}
		public float GetVolume()
		{
			// Example: base 0.5, layer 0.8 and scriptable 1 give 0.4; setting the scriptable
			// factor to zero mutes the layer without touching the saved layerVolume.
			return this.baseVolume * this.layerVolume * this.scriptableVolume;
		}
		public void ToggleZeroMode(bool status)
		{
			if(status)
			{
				this.scriptableVolume = 0f;
			}else{
				// Restores the constructor-time value of 1, not any value passed to
				// SetScriptableVolume.
				this.scriptableVolume = this.startScriptableVolume;
			}
		}
		public void SetScriptableVolume(float vl)
		{
			this.scriptableVolume = vl;
		}
}
