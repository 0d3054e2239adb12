/*
 * Debug helper that lets the local player cycle through a fixed list of vehicles: Start waits for
 * the vehicle-spawned status and selects the first vehicle, and a button registered with the debug
 * GUI advances to the next one, wrapping to the start. Switching detaches the player from the
 * current vehicle before attaching it to the new one.
 */
using UnityEngine;
using System.Collections;

public class SimpleVehicleSwitcher : MonoBehaviour 
{

	public VehicleController[] availableVehicles;

	public VehicleController actualVehicle;

	public int actualVehicleId = 0;

	public GameObject mainCamera;

    VehicleController previousVehicle;

    public FDebugGUITicket debugGUIDelegate;

    #region internals


    /// <summary>
    /// Drawn by the debug GUI controller through the ticket set up in DebugGUISetup.
    /// </summary>
    public void COnGUI()
    {

        GUILayout.BeginVertical();
        GUILayout.Space(20);
        
            
            if (GUILayout.Button("Switch Vehicle"))
            {
                SwitchVehicle();
            }

        


        GUILayout.EndVertical();
    }

    public void Awake()
    {
        


    }
    #endregion
    public void DebugGUISetup()
    {
        debugGUIDelegate = new FDebugGUITicket( FDebugGUITicketType.FixedOn);

        debugGUIDelegate.name = "Vehicle Switcher";
        debugGUIDelegate.active = true;

        debugGUIDelegate.onGUIDelegate = COnGUI;

        // Without a debug GUI controller the ticket is built but not registered, so no button
        // appears.
        if(GameController.debugGUIController != null)
        {
            GameController.debugGUIController.RegisterDebugSpace(debugGUIDelegate);
        }
    }


	/// <summary>
	/// Runs as a coroutine, polling each frame until the start status reaches VehicleSpawned; with
	/// no local player nothing is selected.
	/// </summary>
	public IEnumerator Start()
	{
		while(GameController.startStatus < FGameStartStatus.VehicleSpawned)
		{
			yield return null;
		}
		if(GameController.localPlayer != null)
		{
			SwitchToVehicle(0);
		}
	}

	public void SwitchVehicle()
	{
		
		actualVehicleId ++;
		
		// Wraps around: with three vehicles, id 2 advances to 3 and is reset to 0.
		if( actualVehicleId >= availableVehicles.Length )
		{
			actualVehicleId = 0;
		}
		SwitchToVehicle(actualVehicleId);
	}

	public void SwitchToVehicle(int id)
	{
        // Out-of-range ids and empty slots only log; the current vehicle stays attached.
        if(id >= 0 && id < availableVehicles.Length && availableVehicles[id] != null)
		{
            if (actualVehicle != null)
            {
                actualVehicle.SetPlayer(null);
            }

            // The player is removed from the old vehicle first so two vehicles never hold it at
            // once.
            previousVehicle = actualVehicle;
            actualVehicleId = id;
            actualVehicle = availableVehicles[id];

            if (actualVehicle != null)
            {
                actualVehicle.SetPlayer(GameController.localPlayer);
            }
        }
		else
		{
			Debug.Log("SwitchToVehicle "+id+" failed, no such vehicle !!");
		}
	}
}
