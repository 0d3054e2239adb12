namespace LorsaVex
{
	/// <summary>
	/// One leaderboard row as rank.php / hiscores.php return it (rank, user_id, user_alias, value).
	/// A struct: the scoreboard GUI copies rows field by field and writes them back into the list.
	/// </summary>
	public struct Ranking
	{
		public ulong rank;
		public string userId;
		public string userAlias;
		public long score;
	}
}
