/*
 * Holds the tunable network timings and turns the send interval into the rate that Unity's Network
 * class expects.
 */
using UnityEngine;

/// <summary>
/// FNetConfig
/// 
/// Configuration values for the network system.
/// </summary>
[System.Serializable]
public struct FNetConfig
{
    public static FNetConfig DefaultConfig()
    {
        // Default send 15 per second
        FNetConfig defaultConfig = new FNetConfig();
        // sendRate holds seconds between sends, so 1/15 is about 0.0667 s; ApplyConfiguration
        // inverts it back to 15 sends per second.
        defaultConfig.sendRate = 1.0f / 15.0f;
        defaultConfig.timeout = 50.0f;

        defaultConfig.displayDebugFindMatchGui = false;

        defaultConfig.checkDeadPlayersEvery = 10.0f;
        defaultConfig.playerIsDeadAfter = 15.0f;

        return defaultConfig;
    }

	public float sendRate;
	public float timeout;

    // Discouraged, old debugging
    public bool displayDebugFindMatchGui;

    public float checkDeadPlayersEvery;
    public float playerIsDeadAfter;
	
	public void ApplyConfiguration()
	{
		// Network.sendRate is in sends per second, the inverse of the interval kept in sendRate.
		Network.sendRate = 1.0f / sendRate;
	}
}
