using UnityEngine;
 
/// <summary>
/// A collectible coin that reports to its game mode once per reset; status blocks repeat scoring.
/// </summary>
public class FGameMode_CoinRodeo_coin : FTrigger { 
	
	public FGameMode_CoinRodeo_rcp3 gameMode;
	public int coinId;
	
	public bool status=false;
	
	public Renderer[] graphics;
	
	private FPlayer aPl;
	
	
	
	[ContextMenu ("Gather Renderers")]
	public void GatherRenderers ()
	{
		graphics = gameObject.GetComponentsInChildren<Renderer>();
	}
	
	
	public void CoinReset ()
	{
		status=false;
		ResetTrigger();
		ToggleGraphics(true);
	}
	
	
	//Gets current plr
	//as it's a trigger, the other player could trigger the script
	public override void Triggered (GameObject obj)
	{
		// aPl is stored here and read later in Communicate, so Triggered must run first for the
		// right player to be credited.
		if(disableAfterTrigger && triggered){
			return;
		}
		
		aPl = GetPlayer(obj);
		if(aPl!=null){	
			base.Triggered(obj);
		}
	}

	
	//The actual call  (as communicate could be called b the player, and b the timer
	public override void Communicate (GameObject obj)
	{
		// Once collected, further calls are ignored until CoinReset clears status.
		if(status){return;}
		
		if(aPl!=null){			
			gameMode.OnCoinTrigger(coinId,aPl);
			status = true;
			ToggleGraphics(false);
			base.Communicate(obj);
		}
		else{
			Debug.LogError("RodeCoin Communicate >  player is null" , this);
		}
	}
	
	/// <summary>
	/// A player trigger component is checked before an FPlayer component on the same object.
	/// </summary>
	public FPlayer GetPlayer(GameObject obj)
	{
		//first cecks a  mine player  trigger
		FPlayerTrigger tr = obj.GetComponent<FPlayerTrigger>();
		if(tr!=null){
				return tr.player;
		}
		
		//then  a network player   (a player, not a mine player )
		FPlayer pl = obj.GetComponent<FPlayer>();
		if(pl!=null){
				return pl;
		}
		return null;
	}
	
	
	public void ToggleGraphics(bool st)
	{
		if(graphics!=null){
			for(int i=0; i < graphics.Length ; i++){
			    	graphics[i].enabled = st;
			}
		}
	}
}
