/// <summary>
/// FNetStatus thresholds named by role: a peer is a Client once it is in a networked match
/// (Connected and above) and has Authority once the match data is set up.
/// </summary>
public static class FNetworkStatus
{
	public const FNetStatus Client = FNetStatus.Connected;
	public const FNetStatus Authority = FNetStatus.ConnectedDataSetup;
}
