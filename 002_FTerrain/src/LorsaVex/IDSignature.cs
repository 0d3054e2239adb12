using UnityEngine;

namespace LorsaVex
{
	/// <summary>
	/// A social platform's proof of the player's identity, sent with SPLogin and LinkToSocialPlatform.
	/// A failed signature request leaves error / humanReadableError set.
	/// </summary>
	public abstract class IDSignature
	{
		public string error;
		public string humanReadableError;

		public string Error { get { return error; } }
		public string HumanReadableError { get { return humanReadableError; } }

		/// <summary>Key under which the account keeps this platform's player id.</summary>
		public string PlatformName { get { return SocialPlatformName(Platform); } }
		public abstract string PlatformPlayerID { get; }
		protected abstract SocialPlatform Platform { get; }

		public static string SocialPlatformName(SocialPlatform platform)
		{
			return platform == SocialPlatform.None ? string.Empty : platform.ToString();
		}

		/// <summary>Adds "sp" (platform) and "spid" (player id), then the platform's own proof fields.</summary>
		public virtual void WriteToWWWForm(WWWForm form)
		{
			form.AddField("sp", PlatformName);
			form.AddField("spid", PlatformPlayerID ?? string.Empty);
		}
	}
}
