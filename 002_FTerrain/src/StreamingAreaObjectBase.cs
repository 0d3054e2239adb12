/*
 * Contract for objects owned by a StreamingArea: a setup call plus coroutines loading and
 * unloading low- and high-resolution content.
 */
using UnityEngine;
using System.Collections;

public abstract class StreamingAreaObjectBase : MonoBehaviour {
	public StreamingArea streamingArea;
	public abstract void AreaSetup();
	public abstract IEnumerator LoadLowResAsync();
	public abstract IEnumerator UnloadLowResAsync();
	public abstract IEnumerator LoadHighResAsync();
	public abstract IEnumerator UnloadHighResAsync();
}
