/// <summary>
/// String constants naming network messages and RPC methods, plus byte codes tagging packet kinds.
/// </summary>
public static class FNetConstants {
	public const string MSG_NET_AWAKE = "OnNetworkAwake";
	public const string MSG_NET_RIGIDCOLLISION = "OnNetRigidbodyCollision";
	public const string RPC_NET_COLLISION = "OnNetworkCollision";
	public const string RPC_NET_DESTROY = "OnNetworkDestroy";
	public const string RPC_NET_VIEWIDCHANGED = "NetViewIDChanged";
}

public static class FNetPacketType {
	public const byte NetworkPlayer = 0;
	public const byte NetworkStart = 1;
	public const byte NetworkInstantiateEvent = 2;
	public const byte NetworkRPC = 3;
	public const byte NetworkEvent = 4;
	public const byte NetworkState = 5;
	/// <summary>
	/// Custom takes 255, the largest byte value, well apart from the built-in kinds 0 to 5.
	/// </summary>
	public const byte Custom = 255;
}
