/*
 * Loads the objects in cargoToLoad one at a time into the vehicle cargo bay standing in this
 * trigger. OnTriggerStay starts the LoadCargo coroutine once CheckIsPlayer accepts the collider.
 * Each frame the coroutine calls OnLoadArea on the bay, and each time loadTime passes it hands the
 * next cargo to the bay's LoadCargo and hides the source object. OnTriggerExit stops loading,
 * calls LeftLoadArea and schedules RestoreCargo. currentCargoBay holds the first accepted bay
 * until exit clears it.
 */
using UnityEngine;
using System.Collections;

public class CargoCollectZone : MonoBehaviour {

	public GameObject[] cargoToLoad;
	CargoPayload cargoToLoad_pl;
	public VehicleCargoBay vehicleLoading;
	VehicleCargoBay tmpVehicleCargoBay;
	public bool loading = false;

	float loadStartTime = 0f;
	float loadEndTime = 0f;
	public float loadTime = 0f;

	public FGameModeMissionCargo gameModeController = null;
	
	public CargoDropZone dropZone;
	
	int collectedCargo = 0;
	
	
	public VehicleCargoBay currentCargoBay;
	Collider[] allChildColliders;


	public float cargoRestoreTime = 3f;
	
	private bool firstMissionCargoLoading = true;
	
	void OnEnable () {
		allChildColliders = this.gameObject.GetComponentsInChildren<Collider>();
		
		if (allChildColliders != null) {
			for (int i = 0; i < allChildColliders.Length; i++) {
				if (this.collider != null && this.collider.enabled) {
					if (allChildColliders[i] != null && allChildColliders[i].enabled) {
						Physics.IgnoreCollision(collider, allChildColliders[i]);
					}
				}
			}
		}
	}


	public void Setup(FGameMode gameMode) {
		gameModeController = (FGameModeMissionCargo) gameMode;
		
	}
	
	public void SetupCargoToLoad(GameObject[] newCargoToLoad) {
		cargoToLoad = newCargoToLoad;
	}

	public void OnTriggerStay(Collider other) {
		// CheckIsPlayer also latches currentCargoBay, so it must run before the next line reads
		// that field; loading keeps a second coroutine from starting every frame.
		if (!loading && CheckIsPlayer( other )) {
			if (currentCargoBay.controller.player.isLocal) {
				FConsole.LogGameMode("Loading Cargo");
			}
			
			StartCoroutine(LoadCargo());
		}
	}

	public IEnumerator LoadCargo() {
		//taki cargoToLoad kadar dönenceye kadar
		if (collectedCargo < cargoToLoad.Length && !loading) {
			CancelInvoke("RestoreCargo");
			
			loadStartTime = Time.time;
			// With loadTime 2 and entry at time 10, items load at 12, 14, 16 and so on; with
			// loadTime 0 one item loads per frame.
			loadEndTime = Time.time + loadTime;
			
			
			loading = true;
			
			
			while(loading) {
				
				//cargoyu yukleyen biri var mý
				if (currentCargoBay != null) {
					currentCargoBay.OnLoadArea(this); //loaderdaki load Area fonksiyonu
				}
				
				
				if (Time.time >= loadEndTime) {
					
					// Leaving here, or after the last item, ends the coroutine with loading still
					// true, so OnTriggerStay cannot restart it until OnTriggerExit resets the
					// flag.
					if (currentCargoBay == null) {
						break;
					}
					//yukle
					GameObject cargoToLoadInstance = currentCargoBay.LoadCargo(gameModeController, cargoToLoad[collectedCargo]);
					if (firstMissionCargoLoading == true) {
						firstMissionCargoLoading = false;
					}


					// The source object is hidden before the index advances, because
					// collectedCargo is what selects it.
					cargoToLoad[collectedCargo].gameObject.SetActive(false);
					collectedCargo++;

					loadEndTime = Time.time + loadTime;

				}
				
				////cargo bitiyorsa cik
				if (collectedCargo == cargoToLoad.Length) {
					break;
				}
				
				yield return null;
			}
		}
	}
	
	public void OnTriggerExit(Collider other) {
		if (CheckIsPlayer( other )) {
			loading = false;
			
			StopAllCoroutines();
			
			// currentCargoBay is non-null here because CheckIsPlayer returns true only when it is
			// set.
			currentCargoBay.LeftLoadArea(this);
			currentCargoBay = null;
			
			CancelInvoke("RestoreCargo");
			Invoke("RestoreCargo",cargoRestoreTime);
		}
	}
	
	bool CheckIsPlayer(Collider other) {
		tmpVehicleCargoBay = other.gameObject.GetComponent<VehicleCargoBay>();
		
		if (currentCargoBay == null && tmpVehicleCargoBay != null) {
			currentCargoBay = tmpVehicleCargoBay;
		}
		
		//cargo alacak noktaya gelince
		if (currentCargoBay != null && currentCargoBay == tmpVehicleCargoBay) {
			if (currentCargoBay.active == true) {
				return true;
			}

		}
		return false;
	}
	
	public void RestoreCargo() {
		// Only a fully emptied zone is refilled; with three items and two taken, nothing changes.
		if (collectedCargo == cargoToLoad.Length) {
			for (int i = 0; i < cargoToLoad.Length; i++) {
				cargoToLoad[i].SetActive(true);
			}
			
			collectedCargo = 0;
		}  
	}
}
