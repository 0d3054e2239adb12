/*
 * Sorts the inspector's player list once each time the sort box is ticked. Each comparison is
 * logged through TestCompareTo, which returns NetCompareTo's result unchanged.
 */
using UnityEngine;
using System.Collections.Generic;


public class FNetPlayerSortTest : MonoBehaviour
{

	public bool 				 sort = false;
	public List<FNetPlayer> players;


	void Update() {
		
		if(sort){
			// Clearing the flag first makes each tick trigger exactly one sort.
			sort = false;
			players.Sort((x0,x1)=>{
				return FNetPlayerSortTestEx.TestCompareTo(x0,x1);
			});
		}
	}
}


public static class FNetPlayerSortTestEx{
	public static int TestCompareTo(this FNetPlayer self, FNetPlayer other) {
		
		// The -1 quality values for disconnected players, or a null other, only feed the log line;
		// the result comes from NetCompareTo.
		int qsOther = other == null || other.status == FNetStatus.Disconnected ? -1 : other.qualitySetting;
		int qsSelf  = self.status == FNetStatus.Disconnected ? -1 : self.qualitySetting;
		int ret = self.NetCompareTo(other);
		Debug.Log("<color=red>"+self.Name+"</color> qs: "+qsSelf+" srv: "+self.serverOverride+" - <color=red>"+other.Name+"</color> qs: "+qsOther+" srv: "+other.serverOverride+" RET: "+ret);
		return ret;
	}
}
