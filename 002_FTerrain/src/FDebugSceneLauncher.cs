/*
 * Debug menu that shows each scene name as a button and loads a scene one second after a click.
 * Awake first destroys every HighlanderGameObject in the scene that is not listed in
 * toSaveObjects.
 */
using UnityEngine;
using System.Collections.Generic;
public class FDebugSceneLauncher : MonoBehaviour
{

    public string[] availableScenes;
    bool myLock;

    public List<HighlanderGameObject> toSaveObjects;

    void OnGUI()
    {
        // myLock is set on the first click and hides every button, so only one load is ever
        // scheduled.
        if (!myLock)
        {
            for (int i = 0; i < availableScenes.Length; i++)
            {
                GUILayout.Space(25);
                if (GUILayout.Button(availableScenes[i]))
                {
                    MainController.SceneToLoadAfterNeutral = availableScenes[i];
                    myLock = true;
                    Debug.Log("will load scene in 1 sec");
                    Invoke("LoadNextScene", 1);

                }
            }
        }
    }
    public void Awake()
    {
        HighlanderGameObject[] h = FindObjectsOfType<HighlanderGameObject>();

        for (int i = 0; i < h.Length; i++)
        {
            if (!toSaveObjects.Contains(h[i]))
            {
                Destroy(h[i].gameObject);
            }
        }
    }




    void LoadNextScene()
    {

        // The current scene name is stored before the switch. The scene at build index 1 is always
        // the one loaded, and the chosen name is left in MainController.SceneToLoadAfterNeutral.
        MainController.mainMenuSceneName = Application.loadedLevelName;

        Debug.Log("Loading Next scene " + MainController.SceneToLoadAfterNeutral);
        Application.LoadLevel(1);



    }
}
