/*
 * Fills one scoreboard row's three text fields, either with a given name, rank and score or with
 * dash placeholders for an empty row.
 */
using UnityEngine;
using UnityEngine.UI;

public class FUIScoreBillboardLine : MonoBehaviour
{
    public Text playerName;
    public Text rankDisplay;
    public Text scoreDisplay;

    public void UpdateLIne(string plName, string rank, string score )
    {
        playerName.text = plName;
        rankDisplay.text = rank;
        scoreDisplay.text = score;	
    }
	
	public void EmptyLine()
	{
		rankDisplay.text = "--";
		playerName.text = "----------";
		scoreDisplay.text = "--:--:---";
	}
}
