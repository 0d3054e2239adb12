/*
 * A serializable snapshot of match settings: time of day plus a name and display-name pair for the
 * scene, the game mode and the level. It can be filled from the global game state, copied, and
 * written to or read from a RawBuffer. GetSerializedLength, Serialize and Unserialize all walk the
 * same seven fields in the same order. Any field added to one of them must be added to all three
 * at the same position. SharedData is a single process-wide instance that any caller may read or
 * overwrite.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
[XmlRoot("FNetGameData")]
public class FNetGameData
{
    public int dayTime;

    public string sceneName;
    public string sceneDisplayName;

	public string gameModeName;
	public string gameModeDisplayName;

    public string levelName;
    public string levelDisplayName;

    /// <summary>
    /// Every string starts as empty rather than null, so a freshly built instance can be measured
    /// and serialized without being filled first.
    /// </summary>
    public FNetGameData()
    {
		dayTime = 0;

        sceneName = string.Empty;
        sceneDisplayName = string.Empty;
        
		gameModeName = string.Empty;
		gameModeDisplayName = string.Empty;
        
        levelName = string.Empty;
        levelDisplayName = string.Empty;
    }

    /// <summary>
    /// One instance shared by all code. A Copy or FillFromGameData on it changes what every other
    /// reader sees.
    /// </summary>
    public static FNetGameData SharedData = new FNetGameData();

    /// <summary>
    /// A null source leaves this instance unchanged. Strings are immutable, so sharing their
    /// references with the source is harmless.
    /// </summary>
    public void Copy(FNetGameData other)
	{
        if(other == null)
            return;

        this.dayTime = other.dayTime;

		this.sceneName = other.sceneName;
		this.sceneDisplayName = other.sceneDisplayName;
        
        this.gameModeName = other.gameModeName;
        this.gameModeDisplayName = other.gameModeDisplayName;
        
        this.levelName = other.levelName;
        this.levelDisplayName = other.levelDisplayName;
    }

    /// <summary>
    /// This must count exactly what Serialize writes. The int adds sizeof(int) = 4 bytes, and each
    /// of the six strings adds whatever FNetTools reports for it.
    /// </summary>
    public int GetSerializedLength()
    {
        int length = 0;
        length += sizeof(int);

        length += FNetTools.StringSerializedLength(sceneName);
        length += FNetTools.StringSerializedLength(sceneDisplayName);
        
        length += FNetTools.StringSerializedLength(gameModeName);
        length += FNetTools.StringSerializedLength(gameModeDisplayName);
        
        length += FNetTools.StringSerializedLength(levelName);
        length += FNetTools.StringSerializedLength(levelDisplayName);

        return length;
    }

    /// <summary>
    /// The write order is dayTime, then the scene, game mode and level pairs. Unserialize reads in
    /// this same order, so swapping two lines here without swapping them there shifts every later
    /// field.
    /// </summary>
    public void Serialize(RawBuffer buffer)
    {
        buffer.Serialize(dayTime);

		buffer.Serialize(sceneName);
        buffer.Serialize(sceneDisplayName);
        
        buffer.Serialize(gameModeName);
        buffer.Serialize(gameModeDisplayName);
        
        buffer.Serialize(levelName);
        buffer.Serialize(levelDisplayName);
    }

    public void Unserialize(RawBuffer buffer)
    {
        buffer.Unserialize(ref dayTime);

		buffer.Unserialize(ref sceneName);
        buffer.Unserialize(ref sceneDisplayName);
        
        buffer.Unserialize(ref gameModeName);
        buffer.Unserialize(ref gameModeDisplayName);
        
        buffer.Unserialize(ref levelName);
        buffer.Unserialize(ref levelDisplayName);
    }

    /// <summary>
    /// The time of day is rounded to the nearest whole number; for example, 13.6 becomes 14. Each
    /// display name gets the same value as its name. Any missing scenario, game mode or track
    /// clears both of its strings to empty.
    /// </summary>
    public void FillFromGameData()
    {
		dayTime = Mathf.RoundToInt(FDaytime.TimeOfDay);

		if (FGameData.actualScenario != null)
        {
            sceneName = FGameData.actualScenario.name;
            sceneDisplayName = FGameData.actualScenario.name;
		}
        else
		{
            sceneName = string.Empty;
            sceneDisplayName = string.Empty;
		}
		
		if (FGameData.actualGameMode != null)
        {
            gameModeName = FGameData.actualGameMode.name;
            gameModeDisplayName = FGameData.actualGameMode.name;
		}
        else
		{
            gameModeName = string.Empty;
            gameModeDisplayName = string.Empty;
		}

        if (FGameData.actualTrack != null)
        {
            levelName = FGameData.actualTrack.name;
            levelDisplayName = FGameData.actualTrack.name;
		}
        else
		{
            levelName = string.Empty;
            levelDisplayName = string.Empty;
		}

    }

    #region Conversion methods
    /// <summary>
    /// The ref parameter lets a caller pass null and get a new, filled instance back in its
    /// variable.
    /// </summary>
    public static void GameData2NetGameData(ref FNetGameData matchData)
    {
        if(matchData == null) matchData = new FNetGameData();
        matchData.FillFromGameData();
    }
    #endregion
}
