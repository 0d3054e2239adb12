using UnityEngine;

/// <summary>
/// Game Center protocol stub that keeps a single shared instance and leaves the server role to the
/// default networking.
/// </summary>
public class FNetGameCenterProtocol : FNetProtocol {

	private const float floatPrecision = 100;

	// Singleton
	private static FNetGameCenterProtocol singleton;

	//	 Known clients
	public FNetPlayer gcPlayer;
	
	/// <summary>
	/// Only the first instance becomes the singleton; later instances still build their own player
	/// object.
	/// </summary>
	protected override void Constructor () {
		//	 Singleton stuff
		if(singleton == null) singleton = this;
		
		//	Build local player object
		gcPlayer = new FNetPlayer();
	}
	
	/// <summary>
	/// Clears the singleton only if this instance owns it, so destroying a second instance leaves
	/// the first registered.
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
		get {
			return false;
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
