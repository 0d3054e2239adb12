// Stand-in: the game's wrapper of the Facebook SDK, which is not here; it never has Facebook to call.
using UnityEngine;

/// <summary>
/// Facebook features. No Facebook SDK is part of this game's build, so an invite is reported as
/// not done, with the reason.
/// </summary>
public static class FFacebookController {
	const string kNotAvailableMessage = "Facebook is not available on this platform.";

	/// <summary>
	/// Calls back with (success, error); error is null only when the user cancelled.
	/// </summary>
	public static void ShowAppInviteDialog(System.Action<bool, string> callback) {
		Debug.Log("FFacebookController: app invite not done, " + kNotAvailableMessage);
		if (callback != null) {
			callback(false, kNotAvailableMessage);
		}
	}
}
