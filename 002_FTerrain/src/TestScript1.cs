/*
 * Fills the FMassPoolObjectHandler on this object with random instances spread over the given
 * pools. It then pushes viewDistance to the handler whenever the value changes.
 */
using UnityEngine;

public class TestScript1 : MonoBehaviour {
	FMassPoolObjectHandler moh;
	public int[] poolIds;
	public int totalnum = 1000;
	public float range = 10000f;
	public float viewDistance = 1000f;

	public int  priority;

	float lastViewDist;

	void Start() {
		moh = GetComponent<FMassPoolObjectHandler>();

		for(int j=0; j< poolIds.Length; j++) {
			int pid = poolIds[j];
			// Integer division drops the remainder, so 1000 over 3 pools inserts 333 each.
			for(int i=0; i<totalnum/poolIds.Length; i++) {
				Vector2 rnd = (Random.insideUnitCircle);
				Vector3 rnd3 = new Vector3(rnd.x, 0f, rnd.y);

				// A point inside the unit circle is scaled again by Random.value, giving positions
				// on the XZ plane within range of the world origin.
				Vector3 pos = rnd3 * Random.value * range;
				
				var newp = new FPoolInstancePatchManager.PrototypeInstance();
				newp.poolId = pid;
				newp.position = pos;
				if(!moh.InsertObjectInGrid(newp, priority)) {
					Debug.LogError("Could not insert object at position " + pos);
				}
			}
		}
	}

	void Update() {
		if(lastViewDist != viewDistance) {
			lastViewDist = viewDistance;
			moh.SetViewDistance(viewDistance);
		}
	}
}
