/*
 * Provides an IMGUI test panel for the local scoreboard. Four text fields hold score id, order,
 * player name and score. Buttons pass these values to FLocalScoreboard to submit, save, rank, list
 * high scores and delete. Ranking and high-score queries take outList as their output list, and
 * the right-hand column lists its entries on each GUI pass.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FLocSbTest : MonoBehaviour
{
    public            int   hiscoreStart = 0;
                      string pname       = "player";
                      string sid         = "score";
                      string score       = "0";
                      string order       = "0";
    public            Vector2 guiscale   = Vector2.one;

    public            float txtFieldH    = 30;
    public            float txtFieldW    = 150;
    public            float btnH         = 30;
    public            float btnW         = 150;

    public            int   rankRange    = 5;
    public            int   hiscoreRange = 10;

    /// <summary>
    /// Passed as the output list to GetRanking and GetHighScores and listed in the right column; it
    /// starts with a capacity of 11.
    /// </summary>
    public List<FLocalScoreboard.Score> outList = new List<FLocalScoreboard.Score>(11);

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    void OnGUI()
    {
        GUILayout.Space(10 * guiscale.y);

        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        // Heights are scaled by guiscale.x and widths by guiscale.y; with the defaults and a
        // guiscale of (1, 2), a field is 30 high and 300 wide.
        sid          = GUILayout.TextField(sid       , GUILayout.Height(txtFieldH*guiscale.x), GUILayout.Width(txtFieldW*guiscale.y));
        order        = GUILayout.TextField(order     , GUILayout.Height(txtFieldH*guiscale.x), GUILayout.Width(txtFieldW*guiscale.y));
        pname        = GUILayout.TextField(pname     , GUILayout.Height(txtFieldH*guiscale.x), GUILayout.Width(txtFieldW*guiscale.y));
        score        = GUILayout.TextField(score     , GUILayout.Height(txtFieldH*guiscale.x), GUILayout.Width(txtFieldW*guiscale.y));

        if(GUILayout.Button("Submit local score", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            // Convert.ToInt64 and Convert.ToInt32 throw FormatException on empty or non-numeric
            // text and OverflowException on out-of-range values, so the fields must hold plain
            // integers when the button is pressed.
            Int64 sc = System.Convert.ToInt64(score);
            Int32 or = System.Convert.ToInt32(order);
            FLocalScoreboard.SubmitScore(pname, pname, sid,sc,or); 
        }

        GUILayout.Space(10 * guiscale.y);
        
        var enabled = GUI.enabled;
        // Save is greyed out unless the scoreboard reports unsaved changes. The stored GUI.enabled
        // is restored afterwards so the buttons below are not affected.
        GUI.enabled = enabled && FLocalScoreboard.IsDirty;
        if(GUILayout.Button("Save", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            FLocalScoreboard.Save();
        }
        GUI.enabled = enabled;
        
        GUILayout.Space(10 * guiscale.y);
        
        if(GUILayout.Button("Rank", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            Int64 sc = System.Convert.ToInt64(score);
            // The player name is passed twice, with rankRange (5 by default) and FDTTimeScope.All,
            // for the typed score id and score.
            FLocalScoreboard.GetRanking(outList, sid,pname,pname, sc, FDTTimeScope.All, rankRange);
        }

        if(GUILayout.Button("Hi Scores", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            FLocalScoreboard.GetHighScores(outList, sid,hiscoreStart,hiscoreRange, FDTTimeScope.All);
        }

        GUILayout.Space(10 * guiscale.y);

        if(GUILayout.Button("Delete By Player Name", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            FLocalScoreboard.DeleteByPlayerName(pname);
        }

        if(GUILayout.Button("Delete By Score Id", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            FLocalScoreboard.DeleteByScoreId(sid);
        }

        if(GUILayout.Button("Delete All", GUILayout.Height(btnH*guiscale.x), GUILayout.Width(btnW*guiscale.y))){
            FLocalScoreboard.DeleteAll();
        }
        GUILayout.Space(10 * guiscale.y);

        GUILayout.EndVertical();
        GUILayout.Space(10 * guiscale.x);
        GUILayout.BeginVertical();

        if(outList != null)
            for(int i = 0; i < outList.Count; ++i)
            {
                GUILayout.Label(outList[i].rank+"\t\t"+outList[i].playerName+"\t\t\t"+outList[i].score, GUILayout.Height(txtFieldH*guiscale.x), GUILayout.Width(txtFieldW*guiscale.y));
            }

        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }
}
