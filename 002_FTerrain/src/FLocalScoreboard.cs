using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// F local scoreboard.
/// Custom implementation for local scoreboard.
/// </summary>
public static class FLocalScoreboard
{
	private const string SERIALK = "locsb/sc";

	[System.Serializable]
	[XmlInclude(typeof(Score))]
	public class ScoreListContainer
	{
		[XmlArray("ss")][XmlArrayItem("s")]
		public List<Score> scores;

		public ScoreListContainer()
		{
			scores = new List<Score>();
		}
	}

	[System.Serializable]
	public class Score : IComparable<Score>
	{
		public const int OrderDefault = 0;
		public const int OrderAsc = 1;
		public const int OrderDesc = -1;

		public string playerName;
		public string playerId;
		public string scoreId;
		public long score;
		public int order; // adjust comparison function
		public ulong rank;
		public DateTime timestamp;

		public Score(){}

		public int CompareTo(Score rhs)
		{
			int c = -1;
				// Scores sort first by scoreId, so entries of one board sit together in one
				// contiguous run of the list.
				c = scoreId.CompareTo(rhs.scoreId);
			if (c == 0)
				c = score.CompareTo(rhs.score);

			// OrderDesc flips only the score part within one scoreId, so boards keep their
			// scoreId order in the list.
			if (order != OrderDefault && scoreId.CompareTo(rhs.scoreId) == 0)
				c *= order; // negate/leave

			return c;
		}

		public LorsaVex.Ranking ToLorsaVexRanking()
		{
			return new LorsaVex.Ranking
			{
				userAlias = playerName,
				userId = playerId,
				score = score,
				rank = rank
			};
		}

		public Score Copy()
		{
			return (Score) this.MemberwiseClone();
		}
	}

	static ScoreListContainer container;
	static bool dirty = false;

	// Reads the scoreboard and deserializes it to
	// New ScoreContainer
	static FLocalScoreboard()
	{
		// Runs once, on first use of the class, so stored scores are available before any query.
		Load();
	}

	#region Properties
	public static List<Score> scores {
		get {
			return container.scores;
		}
	}

	public static bool IsDirty {
		get { return dirty;}
	}
	#endregion

	#region IO
	private static void Load()
	{
		container = Deserialize(FilePrefs.GetString(SERIALK, null));
		dirty = false;
	}

	public static void DebugPrintLocalScores()
	{
	}

	/// <summary>
	/// Save the specified force.
	/// Returns whether the saving is succes
	/// </summary>
	/// <param name="force">If set to <c>true</c> force.</param>
	public static bool Save(bool force = false)
	{
		string serial;
		// Without changes or force nothing is written, and true is still returned.
		if (dirty || force)
		{
			if (Serialize(container, out serial))
			{
				FilePrefs.SetString(SERIALK, serial);
				dirty = false;
				return true;
			}
			else
			{
				Debug.LogError("Local Scoreboard: cannot save!");
				return false;
			}
		}
		// no need for saving
		return true;
	}
	#endregion

	#region Deletion
	public static void DeleteAll()
	{
		scores.Clear();
		dirty = true;
	}

	public static void DeleteByScoreId(string scoreId)
	{
		scores.RemoveAll( sc => sc.scoreId.CompareTo(scoreId) == 0);
		dirty = true;
	}

	public static void DeleteByPlayerName(string playerName)
	{
		scores.RemoveAll( sc => sc.playerName.CompareTo(playerName) == 0);
		dirty = true;
	}
	#endregion

	#region Submission
	/// <summary>
	/// Submits the score to the local scoreboard
	/// </summary>
	/// <param name="scoreId">Score identifier.</param>
	/// <param name="score">Score.</param>
	public static void SubmitScore(
		string playerId,
		string playerName,
		string scoreId,
		long score,
		int order = Score.OrderDefault,
		bool saveNow = false
	)
	{
		if (string.IsNullOrEmpty(playerName) || string.IsNullOrEmpty(scoreId))
		{
			Debug.LogError(string.Format("Local Scoreboard: Submit Score has invalid arguments.\nplayerName: '{0}', scoreId: '{1}'", playerName, scoreId));
			return;
		}

		int index = GetScoreIndex(playerName, scoreId);
		Score currentScore;
		if (index < 0)
		{
			currentScore = new Score();
			currentScore.playerId = playerId;
			currentScore.playerName = playerName;
			currentScore.scoreId = scoreId;
			currentScore.order = order;
			currentScore.score = score;
		}
		else
		{
			currentScore = scores[index];
			scores.RemoveAt(index);
			currentScore.score = score;
		}
		currentScore.timestamp = System.DateTime.Now;

		// The list must already be sorted by CompareTo; the removal above keeps an updated entry
		// from staying at its old position.
		index = scores.BinarySearch(currentScore);

		// if not found
		if (index < 0) {
			// get insertion index
			index = ~index;
		}

		// insert
		scores.Insert(index, currentScore);
		RecalculateRanking(scoreId);

		//flag dirty
		dirty = true;

//		for security reasons, external implementations should call SAVE
		if (saveNow)
			Save();

	}

	/// <summary>
	/// Ranks are 1-based positions within one scoreId run, in list order; entries of other boards
	/// are left untouched.
	/// </summary>
	public static void RecalculateRanking(string scoreId)
	{
		ulong currentRanking = 0;
		for (int i=0; i<scores.Count; i++)
		{
			Score currSc = scores[i];
			if (scoreId.CompareTo(currSc.scoreId) != 0)
				continue;

			currentRanking++;
			currSc.rank = currentRanking;
			// Score is a class, so this write-back stores the same reference again.
			scores[i] = currSc;
		}
		dirty = true;
	}

	public static int GetScoreIndex(string playerName, string scoreId)
	{
		return scores.FindIndex(sc => (string.Compare(playerName, sc.playerName) == 0 && string.Compare(scoreId, sc.scoreId) == 0));
	}

	public static bool GetScore(string playerName, string scoreId, out Score result)
	{
		// On failure the caller still gets a non-null empty Score, not null.
		result = new Score();
		if (string.IsNullOrEmpty(playerName))
			return false;

		int idx = GetScoreIndex(playerName, scoreId);
		if (idx < 0)
			return false;

		// This hands back the stored instance, not a copy, so changes by the caller alter the
		// scoreboard without setting the dirty flag.
		result = scores[idx];
		return true;
	}
	#endregion

	#region HighScores
	/// <summary>
	/// The timeScope argument is not used by the local lookup.
	/// </summary>
	public static List<Score> GetHighScores(string scoreId, int entryStart, int entryRange, FDTTimeScope timeScope)
	{
		List<Score> result = new List<Score>(entryRange);
		GetHighScores(result, scoreId, entryStart, entryRange, timeScope);
		return result;
	}

	public static void GetHighScores(List<Score> outList, string scoreId, int entryStart, int entryRange, FDTTimeScope timeScope)
	{
		// Ranks are rebuilt first so the copies handed out carry current positions.
		RecalculateRanking(scoreId);

		outList.Clear();
		if (entryRange <= 0)
			return;

		Score sc = new Score();

		int counter = 0;
		for(int i=0; i<scores.Count; i++)
		{
			sc = scores[i];
			if (sc.scoreId.CompareTo(scoreId) != 0)
				continue;

			// entryStart counts only entries of this scoreId; e.g. start 2 and range 3 yields that
			// board's 3rd to 5th entries.
			if (counter >= entryStart)
				outList.Add(sc.Copy());

			counter++;
			if (counter >= entryStart + entryRange)
				break;
		}
	}
	#endregion

	#region Ranking
	public static List<Score> GetRanking(string scoreId, string playerId, string playerName, long playerScore, FDTTimeScope timeScope, int entryRange = 5)
	{
		List<Score> outList = new List<Score>( 2*entryRange + 1);
		GetRanking(outList, scoreId, playerId, playerName, playerScore, timeScope, entryRange);
		return outList;
	}

	/// <summary>
	/// Gets the ranking focused on a player.
	/// If the <c>entryRange = n</c>, then the output list is going to contain
	/// <c>n</c> ChartEntry objects before the player's ranking,
	/// plus exactly one object containing the player's information
	/// plus <c>n</c> ChartEntry objects after the player's ranking,
	/// with a <c>total</c> count equal to 2*entryRange + 1
	///
	/// If the player score is not a record, or it is added simultaneously by another player,
	/// its ranking might not be contain the heighest rank or an exact (unique) rank
	/// </summary>
	/// <returns>The ranking.</returns>
	/// <param name="scoreId">Score identifier.</param>
	/// <param name="playerName">Player's name.</param>
	/// <param name="playerScore">Player's score.</param>
	/// <param name="timeScope">Time scope.</param>
	/// <param name="entryRange">Entry range.</param>
	public static void GetRanking(List<Score> outList, string scoreId, string playerId, string playerName, long playerScore, FDTTimeScope timeScope, int entryRange = 5)
	{
		outList.Clear();

		Score playerScoreItem = new Score();
		playerScoreItem.playerName = playerName;
		playerScoreItem.playerId = playerId;
		playerScoreItem.scoreId = scoreId;
		playerScoreItem.score = playerScore;
		// Stays 1 when no entry of this board lies above the insertion point.
		playerScoreItem.rank = 1; // won the lottery, not necessarily

		// if there is no range, just return that
		if (entryRange <= 0)
		{
			outList.Add(playerScoreItem);
			return;
		}

		RecalculateRanking(scoreId);

		// get the player index, should it be in the list
		int idx = scores.BinarySearch(playerScoreItem);

		// if not found
		if (idx < 0)
		{
			// get an insertion index
			idx = ~idx;
		}

		// get the previous ranking until filling the entry range, or reached the end
		int counter = 0;
		Score sc = new Score();

		ulong nextRank = 0;
		bool isNew = true;
		// Walks upward from the insertion point and prepends, so the output stays in board order.
		for(int i=idx-1; i>=0; i--)
		{
			// skip other scoreIDs
			sc= scores[i];
			if (sc.scoreId.CompareTo(scoreId) != 0)
				continue;

			// if score is already here, then do not add again in the second half
			// and do not mess with the ranking
			if (playerName.Equals(sc.playerName) && playerScore == sc.score)
				isNew = false;

			outList.Insert(0, sc.Copy());

			counter++;

			// the player rank should be always the best rank of the person above player entry
			if (counter==1)
				playerScoreItem.rank = sc.rank+1;

			// rank somebody else
			if (counter >= entryRange)
				break;
		}

		// insert the player's score into the entry
		if (isNew)
		{
			outList.Add(playerScoreItem);
			// The inserted player pushes each following entry down by one.
			nextRank++;
		}

		// pad the rest of the chart
		counter = 0;
		for (int i=idx; i<scores.Count; i++)
		{
			sc = scores[i];
			if (sc.scoreId.CompareTo(scoreId) != 0)
				continue;

			// ignore the same score from the same player if he is new
			if (isNew && playerName.Equals(sc.playerName) && playerScore == sc.score)
			{
				// Skipping the player's stored twin cancels the shift, since that entry was
				// already counted in the ranks below.
				nextRank--;
				continue;
			}

			// This adjusts the copy's source instance, so the stored entry's rank changes until
			// RecalculateRanking runs again.
			sc.rank += nextRank;
			outList.Add(sc.Copy());

			counter++;
			if (counter >= entryRange)
				break;
		}
	}
	#endregion

	#region Serialization & Conversion
	private static ScoreListContainer Deserialize(string serial)
	{
		// No saved data yields an empty board instead of a parse attempt.
		if (string.IsNullOrEmpty(serial))
			return new ScoreListContainer();

		XmlSerializer serializer = new XmlSerializer(typeof(ScoreListContainer));

		ScoreListContainer scoreContainer = null;
		using(MemoryStream rs = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serial)))
		{
			try
			{
				scoreContainer = serializer.Deserialize(rs) as ScoreListContainer;
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		// A parse failure is logged and replaced by an empty board, so corrupt data is dropped and
		// overwritten on the next save.
		if (scoreContainer == null)
			scoreContainer = new ScoreListContainer();

		return scoreContainer;
	}

	private static bool Serialize(ScoreListContainer input, out string serial)
	{
		serial = string.Empty;
		bool success = true;
		XmlSerializer serializer = new XmlSerializer(typeof(ScoreListContainer));
		using (MemoryStream ws = new MemoryStream())
		{
			try
			{
				XmlTextWriter writer = new XmlTextWriter(ws, System.Text.Encoding.UTF8);
				serializer.Serialize(writer, input);
				// Rewind so the reader sees the whole written document.
				ws.Position = 0;
				using(StreamReader sr = new StreamReader(ws))
				{
					serial = sr.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				success = false;
			}
		}
		return success;
	}
	#endregion
}
