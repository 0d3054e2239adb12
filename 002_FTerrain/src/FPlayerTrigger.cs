/*
 * Component that stores an FPlayer reference, assigned through PlayerSet.
 */
using UnityEngine;

public class FPlayerTrigger : MonoBehaviour {
	
	public FPlayer player;
	
	public void PlayerSet(FPlayer pl){
		player = pl;
	}
}
