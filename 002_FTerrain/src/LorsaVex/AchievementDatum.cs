using System;

namespace LorsaVex
{
	/// <summary>
	/// An achievement's status (GDBKeyType.Achievement), kept and synced like any other datum.
	/// </summary>
	[Serializable]
	public class AchievementDatum : GameDatum
	{
		public AchievementDatum() : base() {}

		public AchievementDatum(string key, string value, GDBKeyType keyType, GDBValueType valueType,
		                        GDBSetMode setMode, GameDatumMergeCondition mergeCondition, GameDatumScope scope)
			: base(key, value, keyType, valueType, setMode, mergeCondition, scope) {}

		protected override GameDatum MakeInstance() { return new AchievementDatum(); }
	}
}
