using System;

namespace LorsaVex
{
	/// <summary>
	/// A purchase claim from the Mac App Store; same fields as the iOS one.
	/// </summary>
	[Serializable]
	public class OSXInAppDatum : IOSInAppDatum
	{
		public OSXInAppDatum() : base() {}

		public OSXInAppDatum(string key, string value, string productIdentifier, string receipt, GDBKeyType keyType, GDBValueType valueType,
		                     GDBSetMode setMode, GameDatumMergeCondition mergeCondition, GameDatumScope scope)
			: base(key, value, productIdentifier, receipt, keyType, valueType, setMode, mergeCondition, scope) {}

		protected override string StoreName { get { return "osx"; } }

		protected override GameDatum MakeInstance() { return new OSXInAppDatum(); }
	}
}
