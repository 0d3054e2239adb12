/*
 * Holds one named score for a game mode: its value, how it is shown and its link to an online
 * leaderboard. Values are floats locally but go to the scoreboard as 64-bit integers scaled by
 * floatPrecision, and GetFormatted turns a value into text according to scoreType.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

[Serializable]
public class FGameModeStat {
    /// <summary>
    /// Scale factor for scoreboard integers: ConvertScoreToInt64(12.34567f) gives 123457 and
    /// ConvertScoreToFloat(123457) gives 12.3457, so four decimal places survive the round trip.
    /// </summary>
    private const float floatPrecision = 10000f;
    public string name;
    public float value;
    public bool setted;
    public float defaultValue;
    public string timeFormatter = "{2:D2}:{1:D2}:{0:D3}";
    public string leaderboardId;
    public bool sendOnSuccessOnly = false;
    public bool hideFromGUI = false;
    public int guiImportance = 0;
    public FGameModeScoreType scoreType;

    /// <summary>
    /// Groups scores so they can be looked up by mask; race lap times use mask 1.
    /// </summary>
    public int typeMask = 0;

    #region ScoreBoard
    public FNetPlayerScore netScoreInfo;
    public List<LorsaVex.Ranking> netScores;
    public float lastValue;
    public bool scoreSubmitted = false;
    #endregion

    public FGameModeStat()
    {

    }
    /// <summary>
    /// Copies a stat's definition but not its value, time format or scoreboard data, so the copy
    /// starts with a fresh value.
    /// </summary>
    public FGameModeStat(FGameModeStat original) {
        this.name = original.name;
        this.leaderboardId = original.leaderboardId;
        this.scoreType = original.scoreType;
        this.hideFromGUI = original.hideFromGUI;
        this.guiImportance = original.guiImportance;
        this.typeMask = original.typeMask;
        this.sendOnSuccessOnly = original.sendOnSuccessOnly;
        this.defaultValue = original.defaultValue;
        this.setted = original.setted;
    }
    public FGameModeStat(String nm, float vl, int maskId = 0, FGameModeScoreType tp = FGameModeScoreType.SimpleInt)
    {
        name = nm;
        value = vl;
        typeMask = maskId;
        scoreType = tp;
    }
    /// <summary>
    /// Fetches the net score only when a leaderboard id is set, passing defaultValue rounded to an
    /// int; otherwise clears netScoreInfo.
    /// </summary>
    public void UpdateLocalPlayerScore() {
        if (!String.IsNullOrEmpty(this.leaderboardId)) {
            this.netScoreInfo = FScoreboardManager.GetScore(this.leaderboardId, Mathf.RoundToInt(this.defaultValue));
        } else {
            this.netScoreInfo = null;
        }
    }
    public static float ConvertScoreToFloat(Int64 sc) {
        return (float)sc / FGameModeStat.floatPrecision;
    }
    public static Int64 ConvertScoreToInt64(float sc) {
        return (Int64)Math.Round(sc * FGameModeStat.floatPrecision);
    }
    /// <summary>
    /// Always records lastValue. A score is submitted only when there is a leaderboard id and the
    /// value differs from defaultValue; both numbers are converted with the same scaling.
    /// </summary>
    public void HandleScoreboard() {
        this.lastValue = this.value;
        if (!String.IsNullOrEmpty(this.leaderboardId) && this.value != this.defaultValue) {
            this.scoreSubmitted = true;
            FScoreboardManager.SubmitScore(this.leaderboardId, ConvertScoreToInt64(this.value), ConvertScoreToInt64(this.defaultValue));
        }
    }
    /// <summary>
    /// SimpleInt prints the float in its default string form, the two Time types go through
    /// timeFormatter, and any other scoreType gives an empty string.
    /// </summary>
    public string GetFormatted()
    {

        string fmt = string.Empty;
        switch (this.scoreType) {
            case FGameModeScoreType.SimpleInt:
                fmt = "" + this.value;
                break;
            case FGameModeScoreType.Time:
            case FGameModeScoreType.Time2:
                return FUnitConverter.GetFormattedTimeFromSeconds(this.value, this.timeFormatter);
        }

        return fmt;

    }
    /// <summary>
    /// Same rules, applied to the given value instead of the stored one.
    /// </summary>
    public string GetFormatted(float vl) {

        string fmt = string.Empty;
        switch (this.scoreType) {
            case FGameModeScoreType.SimpleInt:
                fmt = "" + vl;
                break;
            case FGameModeScoreType.Time:
            case FGameModeScoreType.Time2:
                return FUnitConverter.GetFormattedTimeFromSeconds(vl, this.timeFormatter);
        }

        return fmt;

    }



}
