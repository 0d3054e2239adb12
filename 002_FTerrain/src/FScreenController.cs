using UnityEngine;

/// <summary>
/// Overrides Screen.sleepTimeout and restores the value that was in use before the first override.
/// </summary>
public static class FScreenController {
	/// <summary>
	/// Unity's SleepTimeout values.
	/// </summary>
	public enum SleepTimeout {
		NeverSleep = -1,
		SystemSetting = -2
	}

	static bool customTimeoutSet = false;
	static int previousTimeout;

	public static void SetCustomSleepTimeout(SleepTimeout timeout) {
		if (!customTimeoutSet) {
			previousTimeout = Screen.sleepTimeout;
			customTimeoutSet = true;
		}
		Screen.sleepTimeout = (int)timeout;
	}

	public static void RestoreSleepTimeout() {
		if (customTimeoutSet) {
			Screen.sleepTimeout = previousTimeout;
			customTimeoutSet = false;
		}
	}
}
