using UnityEngine;

public class AllocationTest : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Test();
	}
	
	/// <summary>
	/// Allocates, retains, fills and releases a 15-byte buffer every frame, so per-frame allocation
	/// behaviour can be observed.
	/// </summary>
	void Test(){
		var buffer = (new RawBuffer(15)).Retain();
		
		FNetTools.StringSerialize("123456789", buffer);
		buffer.Serialize(4);
		
		buffer.Release();
	}
}
