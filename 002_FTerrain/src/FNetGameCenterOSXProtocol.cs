using UnityEngine;

/// <summary>
/// OSX Game Center protocol stub; unlike the plain variant it claims the server role.
/// </summary>
public class FNetGameCenterOSXProtocol : FNetProtocol {

	private const float floatPrecision = 100;

	// Singleton
	private static FNetGameCenterOSXProtocol singleton;

	//	 Known clients
	public FNetPlayer gcPlayer;
	
	//	 Login was perfomed sucessfully
	private bool LoginPerformed = false;
	
	/// <summary>
	/// The first instance wins the singleton slot; later ones keep working but are never reachable
	/// through it.
	/// </summary>
	protected override void Constructor () {
		//	 Singleton stuff
		if(singleton == null) singleton = this;
		
		//	Build local player object
		gcPlayer = new FNetPlayer();
	}
	
	/// <summary>
	/// Only the owning instance clears the singleton.
	/// </summary>
	protected override void Destructor () {
		//	 Destory singleton
		if(singleton == this) singleton = null;
	}
	
	/*
	 * Events that we want to catch
	 */
	protected override void Internal_RegisterEvents () {
	}
	
	protected override void Internal_DeregisterEvents () {
	}
	
	/*
	 * Connection handling
	 */	
	public override bool OverridesServerRole {
		// Returning true tells the protocol stack this protocol decides the server role itself.
		get {
			return true;
		}
	}

	/*
	 * Transport: Game Center is not available here, so it is never connected and sends nothing
	 */
	public override float AveragePing {
		get {
			return 0f;
		}
	}

	public override bool IsConnected {
		get {
			return false;
		}
	}

	public override void NetworkDisconnect () {
	}

	public override void NetworkReliableSend (RawBuffer packet) {
	}

	public override void NetworkUnreliableSend (RawBuffer packet) {
	}
}
