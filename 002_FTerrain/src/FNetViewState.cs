using System.Runtime.InteropServices;

/// <summary>
/// Used to store and extrapolate net movements and sync them between instanced objects
/// </summary>
[StructLayout(LayoutKind.Sequential,Pack=1)]
public class FNetViewState {
	/// Time reference for this state
	public float time;
	
	/// <summary>
	/// A new state starts at time zero.
	/// </summary>
	public FNetViewState () {
		time = 0;
	}

}
