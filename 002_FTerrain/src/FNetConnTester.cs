/*
 * Runs the legacy Unity network connection test once at start. StartTest points
 * Network.connectionTesterIP at testerHost. Update then polls Network.TestConnection until the
 * status leaves Undetermined, logs the result and stops.
 */
using UnityEngine;

public class FNetConnTester : MonoBehaviour
{
	bool isTesting = false;
	ConnectionTesterStatus m_connStatus = ConnectionTesterStatus.Undetermined;

	public bool testRunning { get{ return isTesting; }}
	public ConnectionTesterStatus connectionStatus { get { return m_connStatus; }}

	public string defaultTesterIp = string.Empty;
	public string testerHost      = "127.0.0.1";

	void Start()
	{
		StartTest();
	}

	public void StartTest()
	{
		isTesting = true;

		// Keeps the previous tester IP in defaultTesterIp before it is overwritten.
		defaultTesterIp = Network.connectionTesterIP;
		Network.connectionTesterIP = testerHost;
	}

	void Update()
	{
		if(isTesting){
			if(m_connStatus == ConnectionTesterStatus.Undetermined) {
				m_connStatus = Network.TestConnection();
			}
			else{
				Debug.Log("Status: "+m_connStatus);
				Debug.Log("Connection capabilities: "+FUnityNetProtocol.ConnectionCapabilitiesByConnectionStatus(m_connStatus));
				StopTest();
			}
		}
	}

	public void StopTest()
	{
		isTesting = false;
	}
}
