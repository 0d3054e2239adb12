using System.Reflection;
using LorsaVex;

namespace Start
{
	/// <summary>
	/// The leaderboards (FScoreboardManager's boards): each race level's total time (the smaller the
	/// better), the coin rodeo's score and the duel's kills (the bigger the better). The modes' stats
	/// name them in leaderboardId; the menu's game mode poster shows a mode's first board.
	/// </summary>
	public static partial class GameCatalogue
	{
		public const string RodeoBoard = "rodeo_score";
		public const string DuelBoard = "duel_kills";

		/// <summary>
		/// The total time board of a race level, by its game mode prefab.
		/// </summary>
		public static string TimeBoard(string levelPrefab)
		{
			return levelPrefab + "_time";
		}

		public static FScoreboard[] Scoreboards()
		{
			return new FScoreboard[]
			{
				Board(TimeBoard(SprintPrefab), GameDatumMergeCondition.IfSmaller),
				Board(TimeBoard(CircuitPrefab), GameDatumMergeCondition.IfSmaller),
				Board(TimeBoard(MarathonPrefab), GameDatumMergeCondition.IfSmaller),
				Board(TimeBoard(RotorRacePrefab), GameDatumMergeCondition.IfSmaller),
				Board(TimeBoard(CoinRacePrefab), GameDatumMergeCondition.IfSmaller),
				Board(RodeoBoard, GameDatumMergeCondition.IfBigger),
				Board(DuelBoard, GameDatumMergeCondition.IfBigger),
			};
		}

		static FScoreboard Board(string id, GameDatumMergeCondition better)
		{
			return new FScoreboard { frozenIdentifier = id, mergeCondition = better };
		}

		/// <summary>
		/// The board each mode's menu poster shows.
		/// </summary>
		static void ModeScoreboards(FGameModeInfo[] modes)
		{
			foreach (FGameModeInfo m in modes)
			{
				switch (m.name)
				{
					case Race: m.scoreboards = new[] { new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time) { leaderboardId = TimeBoard(SprintPrefab) } }; break;
					case CoinRace: m.scoreboards = new[] { new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time) { leaderboardId = TimeBoard(CoinRacePrefab) } }; break;
					case Rodeo: m.scoreboards = new[] { new FGameModeStat("Score", 0f) { leaderboardId = RodeoBoard } }; break;
					case Duel: m.scoreboards = new[] { new FGameModeStat("Kills", 0f) { leaderboardId = DuelBoard } }; break;
				}
			}
		}
	}

	public static partial class LoaderSceneBuilder
	{
		/// <summary>
		/// The manager's boards, its serialized field (read when it wakes).
		/// </summary>
		static void Scoreboards(FScoreboardManager manager)
		{
			typeof(FScoreboardManager).GetField("scoreboards", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, GameCatalogue.Scoreboards());
		}
	}
}
