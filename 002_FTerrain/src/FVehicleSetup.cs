/*
 * Network packet for one player's vehicle choice. Copy deep-copies the addon array, so the two
 * packets never share it. Serialize writes the id, the name, isAi, the colour, an addon count as a
 * short and the addon names. Unserialize reads them back in the same order, and SerializedLength
 * must stay sized to match.
 */
using System;
using UnityEngine;

/// <summary>
/// A player's vehicle choice as it travels over the network: who (id, playerName, isAi), the
/// chosen colour and the addon resource per addon slot.
/// </summary>
[Serializable]
public class FVehicleSetup : FNetPacket
{
	public int id = -1;
	public string playerName = string.Empty;
	public bool isAi;
	public Color chosenColor = Color.white;
	public string[] vehicleAddons;
	
	protected override FNetPacket CreateInstance()
	{
		return new FVehicleSetup();
	}
	
	public override void Copy(FNetPacket other)
	{
		base.Copy(other);
		
		FVehicleSetup o = other as FVehicleSetup;
		if(o != null)
		{
			id = o.id;
			playerName = o.playerName;
			isAi = o.isAi;
			chosenColor = o.chosenColor;
			// Cloning gives the copy its own array, so changing one packet's addons leaves the
			// other's unchanged.
			vehicleAddons = o.vehicleAddons != null ? (string[])o.vehicleAddons.Clone() : null;
		}
	}
	
	/// <summary>
	/// Must match Serialize: base + id + name + isAi + 4 colour bytes + addon count (-1 for none)
	/// + each addon name.
	/// </summary>
	public override int SerializedLength
	{
		get
		{
			int length = base.SerializedLength;
			length += sizeof(int);
			length += FNetTools.StringSerializedLength(playerName);
			length += sizeof(bool);
			// Four colour bytes, matching the r, g, b and a bytes that Unserialize reads.
			length += 4;
			// The count is always written, even for a null array.
			length += sizeof(short);
			if(vehicleAddons != null)
			{
				for(int i = 0; i < vehicleAddons.Length; i++)
				{
					length += FNetTools.StringSerializedLength(vehicleAddons[i]);
				}
			}
			return length;
		}
	}
	
	public override void Serialize(RawBuffer packet)
	{
		base.Serialize(packet);
		
		packet.Serialize(id);
		packet.Serialize(playerName);
		packet.Serialize(isAi);
		packet.Serialize(chosenColor);
		// A null array is written as -1 and an empty one as 0, so the receiver can tell the two
		// apart.
		packet.Serialize((short)(vehicleAddons != null ? vehicleAddons.Length : -1));
		if(vehicleAddons != null)
		{
			for(int i = 0; i < vehicleAddons.Length; i++)
			{
				packet.Serialize(vehicleAddons[i]);
			}
		}
	}
	
	public override void Unserialize(RawBuffer packet)
	{
		base.Unserialize(packet);
		
		packet.Unserialize(ref id);
		playerName = FNetTools.StringUnserialize(packet);
		packet.Unserialize(ref isAi);
		
		byte r = 0, g = 0, b = 0, a = 0;
		packet.Unserialize(ref r);
		packet.Unserialize(ref g);
		packet.Unserialize(ref b);
		packet.Unserialize(ref a);
		// Each byte is scaled to the 0 to 1 range. For example, bytes 255, 128, 0, 255 give (1,
		// 0.502, 0, 1). Precision is 1/255, so a colour can change slightly on a round trip.
		chosenColor = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		
		short count = 0;
		packet.Unserialize(ref count);
		// A negative count restores the null array that the sender encoded as -1.
		if(count < 0)
		{
			vehicleAddons = null;
		}
		else
		{
			vehicleAddons = new string[count];
			for(int i = 0; i < count; i++)
			{
				vehicleAddons[i] = FNetTools.StringUnserialize(packet);
			}
		}
	}
	
	public override string ToString()
	{
		return string.Format("[FVehicleSetup: id={0}, playerName={1}, isAi={2}]", id, playerName, isAi);
	}
}
