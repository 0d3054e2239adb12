/*
 * Holds Game Center identity verification data and adds it to a WWWForm after the base identity
 * fields.
 */
using System;
using System.Text;
using UnityEngine;

namespace LorsaVex
{
	/// <summary>
	/// Game Center identity verification (generateIdentityVerificationSignature): the server checks
	/// signature over playerID + bundleID + timestamp + salt with the key at publicKeyURL.
	/// </summary>
	public class GameCenterIDSignature : IDSignature
	{
		public byte[] playerID;
		public byte[] bundleID;
		public string publicKeyURL;
		public byte[] signature;
		public byte[] salt;
		public ulong timestamp;

		public override string PlatformPlayerID
		{
			// The player id bytes are decoded as UTF-8; null stays null.
			get { return playerID == null ? null : Encoding.UTF8.GetString(playerID); }
		}

		protected override SocialPlatform Platform { get { return SocialPlatform.GameCenter; } }

		public override void WriteToWWWForm(WWWForm form)
		{
			base.WriteToWWWForm(form);
			// The bundle id is decoded from UTF-8 text, while the signature and salt are binary
			// and sent as Base64. Missing values are sent as empty strings, and the timestamp is
			// sent as decimal text.
			form.AddField("gcbid", bundleID == null ? string.Empty : Encoding.UTF8.GetString(bundleID));
			form.AddField("gcpk", publicKeyURL ?? string.Empty);
			form.AddField("gcsig", signature == null ? string.Empty : Convert.ToBase64String(signature));
			form.AddField("gcsalt", salt == null ? string.Empty : Convert.ToBase64String(salt));
			form.AddField("gcts", timestamp.ToString());
		}
	}
}
