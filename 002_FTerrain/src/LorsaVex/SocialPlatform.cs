namespace LorsaVex
{
	/// <summary>
	/// Social platform that signs a player's identity for SPLogin / LinkToSocialPlatform.
	/// </summary>
	public enum SocialPlatform
	{
		None = 0,
		GameCenter = 1,
		GooglePlay = 2
	}
}
