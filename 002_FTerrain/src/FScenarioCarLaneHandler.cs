/*
 * Spawns cars along a lane while enabled. Each time the randomised spawn time passes, SpawnCar
 * loads one of the wanted car models from carLibrary and places it at the first waypoint under
 * this transform. It then sends the car messages to drive to the last waypoint. The spawning flag
 * keeps only one spawn in progress while a model loads.
 */
using UnityEngine;
using System.Collections;
 
/*
 * For dynamicly appear cars on lane.
 * */
public class FScenarioCarLaneHandler : MonoBehaviour {
	
	public GameObject[] CarPrefabs;
	public FResourceLibraryMono carLibrary;
	public string[] wantedCarsModels;
	public float spawnRate = 6f;
	public float randomSpawnVariation = 2f;
	private float nextSpawnTime;
	public Transform carRoot;
	public Transform[] waypoints;
	
	public Cubemap cubemapToSet;
	
	bool canSpawn;
	
	GameObject lastCar;
 
	bool spawning;
	
	FResource lastLaodedRes;
	
	
	void Start () {
		
	}
	
	void Update () {
		if (canSpawn && Time.time > nextSpawnTime)
			StartCoroutine (SpawnCar ());
	}
 
    public void OnEnable()
    {
        nextSpawnTime = Time.time + (spawnRate + Random.Range(-randomSpawnVariation, randomSpawnVariation));
        canSpawn = true;
    }

    public IEnumerator SpawnCar()
    {
        if (spawning) yield break;

        spawning = true;
        // This runs before the first yield, so the spawn time is already pushed forward in the
        // same frame that Update started this coroutine. Clearing lastCar stops a failed load from
        // moving the previous car.
        nextSpawnTime = Time.time + (spawnRate + Random.Range(-randomSpawnVariation, randomSpawnVariation));
        if (lastCar != null) lastCar = null;

        yield return StartCoroutine(GetCar(waypoints[0]));
        if (lastCar != null)
        {
            lastCar.transform.position = waypoints[0].position;
            lastCar.transform.rotation = waypoints[0].rotation;
            lastCar.SetActive(true);
            // SetTarget is sent without DontRequireReceiver, so Unity logs an error if no
            // component on the car handles it.
            lastCar.SendMessage("SetTarget", waypoints[waypoints.Length - 1]);
            lastCar.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);

            if (cubemapToSet != null)
            {
                lastCar.SendMessage("SetCubemap", cubemapToSet, SendMessageOptions.DontRequireReceiver);

            }
        }
        spawning = false;
    }
	
 
	public IEnumerator GetCar(Transform pTr)	{
		
		// Starts at a random model and scans forward. After a miss at the last index it wraps to 0
		// once, so with 3 models and a start of 1 the order is 1, 2, 0, 1, 2. If none resolves,
		// lastCar stays null.
		int si = Random.Range(0, wantedCarsModels.Length);
		bool ck = false;
		for (int i=si; i<wantedCarsModels.Length;i++){
			lastLaodedRes = carLibrary.GetResource(wantedCarsModels[i]);
			if (lastLaodedRes != null){
				
				lastLaodedRes.LoadAsync();
				while (lastLaodedRes.loaded == null)
					yield return null;
				
				lastCar = (GameObject)Instantiate((GameObject)lastLaodedRes.loaded, pTr.position, pTr.rotation);
				
				FResourceGO resGO = lastCar.AddComponent<FResourceGO>();
				resGO.SetResource(lastLaodedRes);
				lastCar.transform.parent = transform;
				
				break;
			} else {
				if (i == (wantedCarsModels.Length -1) && ck == false){
					i=-1;
					ck = true;
				}
			}
		}
		
		yield break;
	}
}
