/*
 * Wraps single values (float, int, Vector3, Quaternion, string) as packets so they can travel as
 * event or spawn arguments. Each class writes the base header of type name and version byte, then
 * its value, and Unserialize reads them back in the same order. SerializedLength must add exactly
 * the bytes Serialize writes, because FNetPacket.CreateBuffer sizes buffers from it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetDataFloat : FNetPacket
{    
    public float value;
    public FNetDataFloat() {
        value = 0;
    }

    public FNetDataFloat(float value) : this() {
        this.value = value;
    }

    /// <summary>
    /// Copy() depends on this to carry the value across, because the base Copy(FNetPacket) does
    /// nothing.
    /// </summary>
    protected override FNetPacket CreateInstance()
    {
        return new FNetDataFloat(value);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            // Marshal.SizeOf(float) is 4, so the total is the header length plus 4 bytes.
            length += Marshal.SizeOf(typeof(float));
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        packet.Serialize(value);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        packet.Unserialize(ref value);
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetDataInt : FNetPacket
{
    public int value;
    public FNetDataInt() {
        value = 0;
    }

    public FNetDataInt(int value) : this() {
        this.value = value;
    }

    protected override FNetPacket CreateInstance()
    {
        // Returns a new packet holding the current value, which is how Copy() duplicates it.
        return new FNetDataInt(value);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            // Adds 4 bytes, the size of a 32-bit int, to the header length.
            length += Marshal.SizeOf(typeof(int));
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        packet.Serialize(value);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        packet.Unserialize(ref value);
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetDataVector3 : FNetPacket
{
    public Vector3 value;
    public FNetDataVector3() {
        value = new Vector3();
    }

    public FNetDataVector3(Vector3 value) : this() {
        this.value = value;
    }

    protected override FNetPacket CreateInstance()
    {
        return new FNetDataVector3(value);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            // Marshal.SizeOf(Vector3) is 12, three packed floats, so this must match the 12 bytes
            // packet.Serialize(Vector3) writes.
            length += Marshal.SizeOf(typeof(Vector3));
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        packet.Serialize(value);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        packet.Unserialize(ref value);
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetDataQuaternion : FNetPacket
{
    public Quaternion value;
    public FNetDataQuaternion() {
        // Defaults to the identity rotation rather than the all-zero quaternion, which is not a
        // valid rotation.
        value = Quaternion.identity;
    }

    public FNetDataQuaternion(Quaternion value) : this() {
        this.value = value;
    }

    protected override FNetPacket CreateInstance()
    {
        return new FNetDataQuaternion(value);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            // A Quaternion is four floats, so 16 bytes follow the header.
            length += Marshal.SizeOf(typeof(Quaternion));
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        packet.Serialize(value);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        packet.Unserialize(ref value);
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetDataString : FNetPacket
{
    public string value;

    public FNetDataString() {
        value = string.Empty;
    }

    public FNetDataString(string sValue) : this() {
        // A null or empty argument leaves value as string.Empty from the parameterless
        // constructor, so this constructor never stores null.
        if(!string.IsNullOrEmpty(sValue))
            value = string.Copy(sValue);
    }

    protected override FNetPacket CreateInstance()
    {
        return new FNetDataString(value);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            // Unlike the fixed-size types, the length depends on the string, so it must be re-read
            // after value changes and before a buffer is created.
            length += FNetTools.StringSerializedLength(value);
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        FNetTools.StringSerialize(value, packet);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        // Replaces value with a new string instead of reading into the existing one.
        value = FNetTools.StringUnserialize(packet);
    }
}
