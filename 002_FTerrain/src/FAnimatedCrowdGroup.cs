using UnityEngine;

public class FAnimatedCrowdGroup : MonoBehaviour {
#region Unity_Callback

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

#endregion
}
