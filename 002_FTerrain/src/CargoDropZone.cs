/*
 * Counts delivered cargo and, once receivedCargo reaches wantedCargos, completes the area
 * objective for the crate's owner; Setup must run first because it fetches areaObjective.
 */
using UnityEngine;

public class CargoDropZone : MonoBehaviour {
	
	public int wantedCargos;
	public int receivedCargo;
	public string cargoTag;
	public FGameModeMissionCargo gameModeController;

	public FGameModeCheckpoint checkpoint;
	public FGameModeAreaObjective areaObjective;

	public CargoCollectZone collectZone;


	void Awake () {
		receivedCargo = 0;
	}

	public void Setup(FGameMode gameMode) {
		gameModeController = (FGameModeMissionCargo) gameMode;
		

		areaObjective = GetComponent<FGameModeAreaObjective>();
	}
	
	public void OnTriggerEnter(Collider other) {

		if (other.gameObject.CompareTag(cargoTag)) {
		
		}
	}
	
	public void AddCargo(CargoPayload cargo) {
		if (cargo == null) {
			return;
		}
		
		receivedCargo++;
		FConsole.LogGameMode("Delivered Cargo: " + receivedCargo + " / " + wantedCargos);
		
		// With wantedCargos 3, the third and every later delivery call Completed.
		if (receivedCargo >= wantedCargos) {
			areaObjective.Completed( cargo.owner );
		}
	}
}
