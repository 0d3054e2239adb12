using System;

/// <summary>
/// Stabilization of a helicopter at one difficulty, with the throttle mode it flies with.
/// </summary>
[Serializable]
public class HeliStabilizationSettings : StabilizationSettings
{
	public FThrottleMode throttleMode;
}
