namespace LorsaVex
{
	/// <summary>
	/// Leaderboard order, sent as "o" to rank.php and hiscores.php.
	/// </summary>
	public enum LDBSortMode : int
	{
		Ascending = 0,
		Descending = 1,
		HighestValueFirst = Descending,
		LargerToSmaller = Descending
	}
}
