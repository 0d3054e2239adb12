using System;
using UnityEngine;

namespace LorsaVex
{
	/// <summary>
	/// A purchase claim from the App Store: the product's datum plus the product identifier and the
	/// store receipt, which the server must verify before it keeps the value.
	/// </summary>
	[Serializable]
	public class IOSInAppDatum : GameDatum
	{
		public string productIdentifier;
		public string receipt;

		public IOSInAppDatum() : base() {}

		public IOSInAppDatum(string key, string value, string productIdentifier, string receipt, GDBKeyType keyType, GDBValueType valueType,
		                     GDBSetMode setMode, GameDatumMergeCondition mergeCondition, GameDatumScope scope)
			: base(key, value, keyType, valueType, setMode, mergeCondition, scope)
		{
			this.productIdentifier = productIdentifier;
			this.receipt = receipt;
		}

		/// <summary>Store name sent as d[i][store].</summary>
		protected virtual string StoreName { get { return "ios"; } }

		protected override GameDatum MakeInstance() { return new IOSInAppDatum(); }

		public override GameDatum Copy()
		{
			IOSInAppDatum other = (IOSInAppDatum)base.Copy();
			other.productIdentifier = productIdentifier;
			other.receipt = receipt;
			return other;
		}

		protected override bool Internal_SetFormData(WWWForm form, int index)
		{
			base.Internal_SetFormData(form, index);
			form.AddField(string.Format("d[{0}][store]", index), StoreName);
			form.AddField(string.Format("d[{0}][pid]", index), LorsaVexConnection.EscapeURL(productIdentifier ?? string.Empty));
			form.AddField(string.Format("d[{0}][rcpt]", index), LorsaVexConnection.EscapeURL(receipt ?? string.Empty));
			return true;
		}
	}
}
