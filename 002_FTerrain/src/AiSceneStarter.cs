/*
 * Lets the user reset a scene with two vehicles, either with the R key or an on-screen Reset
 * button; both call ResetScene, which resets the vehicles and then their paths.
 */
using UnityEngine;

public class AiSceneStarter : MonoBehaviour {

    public FPlayer aiPlayer1;
    public VehicleController aiVehicle1;

    public FPlayer aiPlayer2;
    public VehicleController aiVehicle2;

    public FVSAi cntPl1, cntPl2;
    public FVSAiPath path1, path2;

	// Use this for initialization
	public void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {


        // GetKey is true on every frame the key is held, so holding R resets the scene repeatedly.
        if (Input.GetKey("r"))
        {
            ResetScene();
        }
        
	
	}



    public void ResetScene()
    {
        aiVehicle1.CReset();
        aiVehicle2.CReset();
        cntPl1.ResetPath();
        cntPl2.ResetPath();
    }

    public void OnGUI()
    {

        if (GUILayout.Button("Reset"))
        {
            ResetScene();
        }


    }
}
