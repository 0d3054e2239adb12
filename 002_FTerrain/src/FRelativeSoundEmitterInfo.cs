/// <summary>
/// One emitter as a listener hears it: its volume at the listener and its distance.
/// </summary>
[System.Serializable]
public class FRelativeSoundEmitterInfo {
	public FSoundEmitter emitter;
	
	public float actualVolume = 0;
	public float dst = 0;
	
	public FRelativeSoundEmitterInfo() {
	}
	
	public FRelativeSoundEmitterInfo(FSoundEmitter emt) {
		emitter = emt;
	}
}
