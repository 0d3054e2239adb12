/*
 * Ticking testNow in the Inspector fires one high-score request for scoreboardId, using startEntry
 * and entryRange. It then logs the list count and the first entry's alias.
 */
using UnityEngine;
using System.Collections.Generic;

public class MIRINIATest : MonoBehaviour {
	
public string scoreboardId = "mainhouse_racetrack1_time";
public int startEntry=0;
public int entryRange = 10;
public bool testNow = false;

void Start () {
}

void Update()
{
if(testNow)
{
// The flag is cleared first, so each tick runs the request once.
testNow = false;
TestNow();
}
}

void TestNow()
{
		Debug.Log("<color=red>MIRINIATest.Start()</color>");
		FScoreboardManager.GetHighScores(scoreboardId,startEntry,entryRange,FDTTimeScope.All,
		 delegate(string k,List<LorsaVex.Ranking> rank)
		{
			if(rank == null)
			{
				Debug.Log("<color=red>rank is null.</color>");
				return;
			}
			
			Debug.Log("<color=red>Callback, list.Count: " + rank.Count + "</color>");
			if(rank.Count > 0)
				Debug.Log("<color=red>Best player: " + rank[0].userAlias + "</color>");
			
		return;}, false);
		
}
}
