/*
 * Base for every network packet. Its wire header is the concrete type name as a string followed by
 * a version byte. CreateInstance<T> reads that name without consuming it, builds the matching type
 * by reflection and lets the instance's Unserialize read the whole packet, header included.
 * Subclasses extend SerializedLength, Serialize and Unserialize by calling the base first, in the
 * same field order in all three.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

using UnityEngine;

/// <summary>
/// Basic serializable packet interface.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetPacket {

    /// <summary>
    /// Holds the version byte read by Unserialize; CurrentVersion is what this build writes.
    /// </summary>
    protected byte unserializedVersion = 0;

    // Here we will save this objects type. But we will just fetch it once.
    // Because .GetType() is not too much efficient it seems.
    private System.Type m_Type;

    public FNetPacket() {
        unserializedVersion = 0;
    }

    /// <summary>
    /// Fills the packet from the buffer by calling the virtual Unserialize during construction.
    /// </summary>
    public FNetPacket(RawBuffer packet) : this() {
        Unserialize(packet);
    }

    protected virtual FNetPacket CreateInstance()
    {
        return new FNetPacket();
    }

    public virtual void Copy(FNetPacket other)
    {
        // Base copy does nothing
    }

    /// <summary>
    /// Builds the new packet with the subclass CreateInstance override and then lets
    /// Copy(FNetPacket) fill it in.
    /// </summary>
    public FNetPacket Copy()
    {
        FNetPacket other = this.CreateInstance();
        other.Copy(this);
        return other;
    }

    // we write down the information and convert it.
    public string ToBase64String()
    {
        // CreateBuffer(0) sizes the buffer exactly to SerializedLength, with no extra header room.
        RawBuffer buffer = CreateBuffer(0);
        Serialize(buffer);
        byte[] packet = buffer.ToArray();
        buffer.Release();
        return Convert.ToBase64String(packet); 
    }

    // we receive the information and set it to ourself
    public void FromBase64String(string b64)
    {
        byte[] packet = Convert.FromBase64String(b64);
        // Retain and Release are paired around the read of the decoded bytes.
        RawBuffer b = new RawBuffer(packet).Retain();
        Unserialize(b);
        b.Release();
    }
    
    /// <summary>
    /// Internal type
    /// </summary>
    protected System.Type mType
    {
        get {
            if(m_Type == null) {
                m_Type = this.GetType();
            }
            return m_Type;
        }
    }
    
    /// <summary>
    /// Optimal raw buffer allocation. Good for zero-copy.
    /// </summary>
    public RawBuffer CreateBuffer(int headerLength)
    {
        // Sizes the buffer to SerializedLength plus headerLength, so a subclass that writes more
        // than it counts overruns this size.
        return new RawBuffer(SerializedLength + headerLength);
    }

    public static T CreateInstance<T>(RawBuffer packet) where T : FNetPacket
    {
        // The position is restored after reading the type name so that the instance's own
        // Unserialize reads the full header again.
        int streamPosition = packet.StreamPosition;
        string type = FNetTools.StringUnserialize(packet);
        packet.StreamPosition = streamPosition;

        // The name comes from Type.ToString(), the full type name without an assembly, so
        // Type.GetType resolves it only in the calling assembly or mscorlib.
        System.Type tPacketType = System.Type.GetType(type);
        T test = null;
        // A type that cannot be found or is not assignable to T is logged and gives null, with no
        // bytes consumed.
        if(tPacketType != null && typeof(T).IsAssignableFrom(tPacketType))
            test = Activator.CreateInstance(tPacketType) as T;
        if(test != null) {
            test.Unserialize(packet);
        } else {
            UnityEngine.Debug.LogError("FNetPacket instance type mismatch! sType: " + type + ", wanted: " + typeof(T).FullName);
            test = null;
        }
        return test;
    }
    

    /// <summary>
    /// Version of serializer. For backward compatibility. 0 = type, version,... Default version 0 for using the reflection driven serializer.
    /// </summary>
    public virtual byte CurrentVersion
    {
        get { return 0; }
    }

    public byte UnserializedVersion
    {
        get { return unserializedVersion; }
    }

    public virtual int SerializedLength
    {
        get
        {
            // Header length is the serialized type name plus one version byte.
            int length = FNetTools.StringSerializedLength(mType.ToString());
            length += sizeof(byte); // CurrentVersion
            return length;
        }
    }

    public virtual void Serialize(RawBuffer packet)
    {
        FNetTools.StringSerialize(mType.ToString(), packet);
        packet.Serialize(CurrentVersion);
    }

    public virtual void Unserialize(RawBuffer packet)
    {
        // The type name is read only to move past it; the instance already has its type.
        FNetTools.StringUnserialize(packet);
        packet.Unserialize(ref unserializedVersion);
    }
}
