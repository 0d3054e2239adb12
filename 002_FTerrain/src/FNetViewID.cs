using UnityEngine;
using System;

/// <summary>
/// Networked uid for network views
/// </summary>
[Serializable]
public class FNetViewID : FNetPacket, IComparable<FNetViewID>
{
	/// <summary>
	/// Owner server side uid
	/// </summary>
	public ulong OwnerUid;

	/// <summary>
	/// Stored as a double, so only guids up to 2^53 are held exactly. Zero means no guid has been
	/// generated yet.
	/// </summary>
	[SerializeField] protected double m_Guid;

	public FNetViewID()
	{
		OwnerUid = 0;
	}

	public FNetViewID(FNetViewID viewId) : this()
	{
		OwnerUid = viewId.OwnerUid;
		guid = viewId.guid;
	}

	/// <summary>
	/// Globally unique network id.
	/// </summary>
	public ulong guid
	{
		// Reading the guid creates one on first access, so even sorting or serializing assigns an
		// id to an empty view.
		get
		{
			GenerateGuidIfNone();
			return (ulong)m_Guid;
		}
		set
		{
			m_Guid = value;
			// Round-trips through the double so that a value which loses precision (above 2^53) is
			// logged rather than silently changed.
			double check = m_Guid;
			
			//assert that the ulong can't be evaluated as larger than the double
			if((ulong)check != value)
			{
				Debug.LogError("Assigned guid value is too long for a double");
			}
		}
	}

	/// <summary>
	/// Set the guid.
	/// </summary>
	public void GenerateGuid()
	{
		guid = FNetworkID.New;
	}

	public void GenerateGuidIfNone()
	{
		if(m_Guid == 0.0)
		{
			GenerateGuid();
		}
	}

	/// <summary>
	/// Sort by globale network id.
	/// </summary>
	public int CompareTo(FNetViewID other)
	{
		if(other == null)
		{
			return 1;
		}
		return guid.CompareTo(other.guid);
	}

	#region IWireSerializable

	protected override FNetPacket CreateInstance()
	{
		return new FNetViewID();
	}

	public override int SerializedLength
	{
		get 
		{ 
			// Base length plus 8 bytes for the owner uid and 8 for the guid.
			return base.SerializedLength + 
				sizeof(ulong) + 
				sizeof(ulong); //guid 
		}
	}

	public override void Serialize(RawBuffer packet)
	{
		base.Serialize(packet);

		packet.Serialize(OwnerUid);
		// Goes through the getter, so an unset guid is generated before it is written.
		packet.Serialize(guid);
	}

	public override void Unserialize(RawBuffer packet)
	{
		base.Unserialize(packet);

		packet.Unserialize(ref OwnerUid);
		ulong tmp = 0;
		packet.Unserialize(ref tmp);
		guid = tmp;
	}

	#endregion
}
