/*
 * Collectible that marks itself collected and hides itself, then runs its base trigger messages.
 */
using UnityEngine;

public class FHC : FTrigger {
	
	public int id;
	
	public bool trgd;
	
	public string tp;
	
	
	public void SetSt(bool s)
	{
		trgd = s;
		
		gameObject.SetActive(!trgd);
	}
	
	public override void Communicate (GameObject obj)
	{
		SetSt(true);
		base.Communicate (obj);
	}
}
