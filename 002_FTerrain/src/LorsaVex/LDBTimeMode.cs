namespace LorsaVex
{
	/// <summary>
	/// Sent as "tm": This = the running period (this hour, today...), Past = the period length back from now.
	/// </summary>
	public enum LDBTimeMode : int
	{
		This = 0,
		Past = 1
	}
}
