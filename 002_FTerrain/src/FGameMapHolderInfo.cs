/*
 * Named transform that places the map camera for one map mode.
 */
using UnityEngine; 

[System.Serializable]
public class FGameMapHolderInfo 
{
	public string name;

	public Transform holder;

	public FGameMapMode type = FGameMapMode.Complete;

}
