using System;

/// <summary>
/// Floats travel as the 4 bytes of their IEEE bits, through the int overloads.
/// </summary>
public partial struct RawBuffer
{
	public void Serialize(float val)
	{
		Serialize(BitConverter.SingleToInt32Bits(val));
	}

	public void Unserialize(ref float val)
	{
		int tmp = 0;
		Unserialize(ref tmp);
		val = BitConverter.Int32BitsToSingle(tmp);
	}
}
