namespace LorsaVex
{
	/// <summary>
	/// Sent as "ts": the period a leaderboard query covers.
	/// </summary>
	public enum LDBTimeScope : int
	{
		Always = 0,
		Hour = 1,
		Day = 2,
		Week = 3,
		Month = 4
	}
}
