/// <summary>
/// The same FNetStatus thresholds under the name MainController uses.
/// </summary>
public static class NetworkStatus
{
	public const FNetStatus Client = FNetworkStatus.Client;
}
