using UnityEngine;
using FNetExtensions;

/// <summary>
/// Exercises networked events, RPC dispatch and per-object serialization of one float.
/// </summary>
public class FNetRPCTester : MonoBehaviour
{
	public float health;

	void Awake(){
	}
	// Use this for initialization
	void Start () {
		this.EnableNetworkEvents(OnNetworkEvent);
		this.EnableNetworkSerialization(SerializedLength, HandleOnSerialize, HandleOnUnserialize);

		transform.position = Random.insideUnitSphere;
		var rpc = new FNetRPC();
		rpc.Method = "AutoNetRPC";
		
		this.GetFrozenNetView().ProcessRPC(rpc);

		// Triggers the 1337 event locally, which should reach AutoNetEvent through its attribute.
		this.GetFrozenNetView().ProcessEvent(new FNetEvent(0, -1, 1337, null));
	}

	void HandleOnUnserialize(RawBuffer packet){
		packet.Unserialize(ref health);
	}

	void HandleOnSerialize(RawBuffer packet){
		packet.Serialize(health);
	}

	int SerializedLength(){
		// Must match the bytes written by HandleOnSerialize: one float is 4 bytes.
		return 4;
	}

	void OnDestroy(){
		this.DisableNetworkEvents(OnNetworkEvent);
		// Passes the same delegates as Start so the registration can be removed.
		this.DisableNetworkSerialization(SerializedLength, HandleOnSerialize, HandleOnUnserialize);
	}

	void OnNetworkEvent(FNetEvent netEvent)
	{
		// Some base network events are reserved by FrozenNetwork, see FNetworkEvents class
		Debug.Log("NetworkEvent " + netEvent.Method + " args: " + netEvent.ArgsCount);
	}

	// Network Event funcions need to be tagged with an FNetEvent/FNetEventAttribute or inherit from FNetView (or one of its derivations)
	[FNetEvent(1337)]
	void AutoNetEvent()
	{
		Debug.Log("AutoNetEvent(1337)");
	}
	
	[FNetRPC]
	void AutoNetRPC()
	{
		Debug.Log ("AutoNetRPC()");
	}

	// Update is called once per frame
	void Update () {
		// Only the local owner generates values; remote copies receive health through
		// unserialization.
		if(this.IsNetworkLocal()){
			health = Random.value;
		}
	}
}
