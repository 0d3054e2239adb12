/*
 * Draws an immediate-mode debug panel on each OnGUI pass, with buttons to unload unused assets,
 * load listed scenes, list loaded textures with their widths, and instantiate the prefabs held by
 * a TestReff found in the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestRefGUI : MonoBehaviour {
	
	public string[] scenes;
	string[] textureNames;
	TestReff refTest;
	
	public void OnGUI()
	{
		if(GUILayout.Button("UnloadUnusedAssets"))
		{
			Resources.UnloadUnusedAssets ();
		}
		GUILayout.Space(30);
		for(int i = 0; i < scenes.Length; i++)
		{
			if(GUILayout.Button("Load Scene" +scenes[i]))
			{
				GUILayout.Space(10);
				Application.LoadLevel(scenes[i]);
			}
		}
		if(GUILayout.Button("Print Textures"))
		{
			Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
			// Taken only on click, so the list stays fixed until pressed again.
			textureNames = new string[textures.Length];
			for(int i = 0; i < textures.Length; i++)
			{
				textureNames[i] = textures[i].name + " ___ w: "+textures[i].width;
			}
		}
		GUILayout.Space(30);
		if(GUILayout.Button("Clear Names"))
		{
			textureNames = null;
		}
		if(textureNames != null && textureNames.Length > 0)
		{
			for(int i = 0; i < textureNames.Length; i++)
			{
				GUILayout.Label("-"+textureNames[i]);
			}
		}
		
		if(refTest != null && refTest.references != null)
		{
			for(int i = 0; i < refTest.references.Length; i++)
			{
				if(GUILayout.Button("load "+refTest.references[i].name))
				{
					Instantiate(refTest.references[i]);
				}
			}
		}
		
	}
	
	void OnLevelWasLoaded(int id)
	{
		if(refTest != null)
		{
			refTest = null;
		}
		// Null when the new scene has no TestReff, hiding its buttons.
		refTest = FindObjectOfType<TestReff>();
	}
	
}
