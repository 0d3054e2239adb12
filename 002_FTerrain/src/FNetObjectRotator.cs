/*
 * Spins the object about its local up axis at speed degrees per second, only on the server in
 * Server mode or only on clients in Client mode.
 */
using UnityEngine;


public class FNetObjectRotator : MonoBehaviour
{
	public enum Mode
	{
		Server,
		Client,
	}

	public Mode mode = Mode.Server;

	public float speed = 100;

	bool rotate = false;

	// Update is called once per frame
	void Update () {

		if(mode == Mode.Server){
			rotate = FNetwork.IsServer;
		}
		else if(mode == Mode.Client){
			rotate = !FNetwork.IsServer;
		}

		if(rotate){
			transform.Rotate(Vector3.up, speed * Time.deltaTime, Space.Self);
		}
	}
}
