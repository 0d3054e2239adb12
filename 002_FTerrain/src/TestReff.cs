using UnityEngine;

public class TestReff : MonoBehaviour {
	/// <summary>
	/// Spawned by TestRefGUI buttons; entries must be non-null, since each name labels a button.
	/// </summary>
	public GameObject[] references;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
