/*
 * Scrolls texture offsets on the listed materials every frame by speed times globalSpeedMultiplier
 * times frame time, wrapping each offset into the range 0 to 1.
 */
using UnityEngine;

public class MaterialOffsetAnimator : MonoBehaviour
{
    public enum MaterialOperation { TextureOffset, FloatProperty }

    [System.Serializable]
	public class AnimatedMaterial
	{
		public Material material;
		/// <summary>
		/// Matched by index with animSpeeds, which needs at least as many entries as propertyNames.
		/// </summary>
		public string[] propertyNames;
		public Vector2[] animSpeeds;

		public AnimatedMaterial()
		{
			this.material = null;
			this.propertyNames = new string[0];
			this.animSpeeds = new Vector2[0];
		}
	}
    
    public float globalSpeedMultiplier = 1f;
	public AnimatedMaterial[] materials = new AnimatedMaterial[0];

	private AnimatedMaterial cMat;
	private Vector2 cOffset;

	/// <summary>
	/// Editor reset hook: it only fills an empty list, one entry per shared material, each
	/// scrolling _MainTex at (0, 1).
	/// </summary>
	private void Reset () 
{
		if (this.GetComponent<Renderer>() != null && this.renderer.sharedMaterials != null) {
			if (materials == null || materials.Length == 0) {
				materials = new AnimatedMaterial[this.renderer.sharedMaterials.Length];

				for (int i = 0; i < materials.Length; i++) {
					materials [i] = new AnimatedMaterial ();
					materials [i].material = this.renderer.sharedMaterials [i];
					materials [i].propertyNames = new string[]{ "_MainTex" };
					materials [i].animSpeeds = new Vector2[materials [i].propertyNames.Length];

					for (int j = 0; j < materials [i].animSpeeds.Length; j++) {
						materials [i].animSpeeds [j] = new Vector2 (0, 1);
					}
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
{
		// A zero multiplier skips every read and write, freezing the offsets where they are.
		if (globalSpeedMultiplier != 0) {
		    for (int i = 0; i < materials.Length; i++) {
			    cMat = materials[i];
			
			    for (int j = 0; j < cMat.propertyNames.Length; j++) {
				    cOffset = cMat.material.GetTextureOffset(cMat.propertyNames[j]);
				    
				    // Mathf.Repeat wraps the sum, e.g. 0.95 + 1 * 1 * 0.1 = 1.05 becomes 0.05, so
				    // offsets never grow without bound.
				    cOffset.x = Mathf.Repeat(cOffset.x + cMat.animSpeeds[j].x * globalSpeedMultiplier * Time.deltaTime, 1f);
				    cOffset.y = Mathf.Repeat(cOffset.y + cMat.animSpeeds[j].y * globalSpeedMultiplier * Time.deltaTime, 1f);
				    
				    cMat.material.SetTextureOffset(cMat.propertyNames[j], cOffset);
			    }
		    }
	    }
	}
}
