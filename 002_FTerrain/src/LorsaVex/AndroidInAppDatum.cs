/*
 * A GameDatum that also carries a Google Play purchase: the product id, the purchase data and its
 * signature. MakeInstance and Copy keep the three extra fields on copies. Internal_SetFormData
 * adds them to the upload form after the base fields, under the same d[index] prefix, and tags the
 * entry with store "android".
 */
using System;
using UnityEngine;

namespace LorsaVex
{
	/// <summary>
	/// A purchase claim from Google Play: product identifier, purchase data (receipt) and its signature,
	/// which the server must verify before it keeps the value.
	/// </summary>
	[Serializable]
	public class AndroidInAppDatum : GameDatum
	{
		public string productIdentifier;
		public string receipt;
		public string signature;

		public AndroidInAppDatum() : base() {}

		public AndroidInAppDatum(string key, string value, string productIdentifier, string receipt, string signature, GDBKeyType keyType, GDBValueType valueType,
		                         GDBSetMode setMode, GameDatumMergeCondition mergeCondition, GameDatumScope scope)
			: base(key, value, keyType, valueType, setMode, mergeCondition, scope)
		{
			this.productIdentifier = productIdentifier;
			this.receipt = receipt;
			this.signature = signature;
		}

		protected override GameDatum MakeInstance() { return new AndroidInAppDatum(); }

		public override GameDatum Copy()
		{
			AndroidInAppDatum other = (AndroidInAppDatum)base.Copy();
			other.productIdentifier = productIdentifier;
			other.receipt = receipt;
			other.signature = signature;
			return other;
		}

		protected override bool Internal_SetFormData(WWWForm form, int index)
		{
			base.Internal_SetFormData(form, index);
			form.AddField(string.Format("d[{0}][store]", index), "android");
			// Null fields are sent as empty strings, and every value is escaped with
			// LorsaVexConnection.EscapeURL. For example, index 2 produces the field name
			// d[2][pid].
			form.AddField(string.Format("d[{0}][pid]", index), LorsaVexConnection.EscapeURL(productIdentifier ?? string.Empty));
			form.AddField(string.Format("d[{0}][rcpt]", index), LorsaVexConnection.EscapeURL(receipt ?? string.Empty));
			form.AddField(string.Format("d[{0}][sig]", index), LorsaVexConnection.EscapeURL(signature ?? string.Empty));
			return true;
		}
	}
}
