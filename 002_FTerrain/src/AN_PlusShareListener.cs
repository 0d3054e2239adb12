/*
 * Parses a text share outcome into an AN_PlusShareResult and hands it to the single attached
 * callback, which stays a no-op until one is attached.
 */
using UnityEngine;

public class AN_PlusShareListener : MonoBehaviour  {

	public delegate void PlusShareCallback(AN_PlusShareResult result);

	private PlusShareCallback builderCallback = delegate(AN_PlusShareResult a) { };

	//--------------------------------------
	// EVENTS
	//--------------------------------------

	public void AttachBuilderCallback(PlusShareCallback callback) {
		// Replaces any earlier callback rather than adding to it.
		builderCallback = callback;
	}


	//--------------------------------------
	// PRIVATE METHODS
	//--------------------------------------
	
	private void OnPlusShareCallback(string res) {
		// Text other than true or false (case ignored) throws here, so the callback never runs.
		AN_PlusShareResult result =  new AN_PlusShareResult(bool.Parse(res));
		builderCallback(result);
	}
	
}
