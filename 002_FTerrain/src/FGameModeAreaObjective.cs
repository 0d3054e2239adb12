using UnityEngine;

/// <summary>
/// An objective of a mission area (a target to destroy, a base, a cargo drop zone). Completed is
/// called once the objective is met (FGameModeTarget dies, FGameModeTeamBase is destroyed,
/// CargoDropZone has its cargo): it sends its messages, can trigger a game mode event and can
/// complete the game mode for the player who met it.
/// </summary>
public class FGameModeAreaObjective : MonoBehaviour
{
	public FGeneralObjMessageHandler onCompletedMessages;

	/// <summary>
	/// Name of the game mode event (FGameMode.gameModeEvents) to trigger; empty for none.
	/// </summary>
	public string gameModeEventName;

	public bool completesGameMode;

	public bool completed;
	public FPlayer completedBy;

	protected virtual void Awake()
	{
		completed = false;

		if(onCompletedMessages != null)
			onCompletedMessages.Setup();
	}

	protected virtual void OnDestroy()
	{
		completedBy = null;
	}

	/// <summary>
	/// The objective counts once; later calls (more cargo, a second kill) do nothing.
	/// </summary>
	public virtual void Completed(FPlayer pl)
	{
		if(completed)
			return;

		completed = true;
		completedBy = pl;

		if(onCompletedMessages != null)
			onCompletedMessages.Communicate();

		FGameMode gm = GameController.gameMode;
		if(gm == null)
			return;

		if(!string.IsNullOrEmpty(gameModeEventName))
			gm.TriggerGMEvent(gameModeEventName);

		if(completesGameMode && pl != null)
			gm.GameModeCompletedBy(pl);
	}
}
