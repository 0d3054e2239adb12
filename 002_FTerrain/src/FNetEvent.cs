/*
 * Carries a call to a numbered method on a network view, with packet arguments, between clients
 * and server. After the FNetPacket header it writes ViewId, subViewId, MethodGroup, Method, the
 * argument count and then each argument. Each argument writes its own type name first, so
 * Unserialize can rebuild every one of them with FNetPacket.CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// FNetEvent
/// 
/// Event replication between clients and server and viceversa.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetEvent : FNetPacket
{
    // Events any net view handles, whatever its owner.
    public enum Base {
        /// <summary>
        /// Method numbers in the global group that every view accepts, whoever owns it.
        /// </summary>
        ApplyDamage
    }

    /// <summary>
    /// Marks an event whose method was never set.
    /// </summary>
    public const int InvalidMethod = -1;
    /// <summary>
    /// The default group for events sent without an explicit group.
    /// </summary>
    public const byte GlobalMethodGroup = 255;

    public ulong ViewId;
    public short subViewId = -1; // A subview Id, autoincremented when needed for new sub views.
    public byte MethodGroup = GlobalMethodGroup;
    public int Method = InvalidMethod;
    public FNetPacket[] Args = null;

    public FNetEvent() {
        ViewId = 0;
        subViewId = -1;
        MethodGroup = GlobalMethodGroup;
        Method = InvalidMethod;
        Args = null;
    }

    /// <summary>
    /// MethodGroup stays GlobalMethodGroup from the chained constructor unless the five-argument
    /// overload sets it.
    /// </summary>
    public FNetEvent(ulong viewId, short subId, int method, params FNetPacket[] args) : this() {
        ViewId = viewId;
        subViewId = subId;
        Method = method;
        Args = args;
    }

    public FNetEvent(ulong viewId, short subId, byte methodGroup, int method, params FNetPacket[] args) : this(viewId, subId, method, args) {
        MethodGroup = methodGroup;
    }

    public int ArgsCount
    {
        get { return Args != null ? Args.Length : 0; }
    }

    public bool HasArgs
    {
        get { return ArgsCount > 0; }
    }

    /// <summary>
    /// Returns null when index is out of range or when the argument is not of type TNetPacket, so a
    /// null result does not tell these two cases apart.
    /// </summary>
    public TNetPacket GetArg<TNetPacket>(int index) where TNetPacket : FNetPacket
    {
        if(0 <= index && index < ArgsCount)
        {
            return Args[index] as TNetPacket;
        }
        return null;
    }

    protected override FNetPacket CreateInstance()
    {
        return new FNetEvent();
    }

    public override int SerializedLength
    {
        get
        {
            int length = base.SerializedLength;
            // The fixed part is 8 + 2 + 1 + 4 + 4 = 19 bytes after the header; each argument then
            // adds its full length, header included.
            length += sizeof(ulong);        // ViewId
            length += sizeof(short);        // subViewId
            length += sizeof(byte);         // MethodGroup
            length += sizeof(int);          // Method
            length += sizeof(int);          // Number of Args ArgsCount

            if(Args != null)
            {
                for(int i=0; i<Args.Length; i++)
                {
                    length += Args[i].SerializedLength;
                }
            }

            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);

        packet.Serialize(ViewId);
        packet.Serialize(subViewId);
        packet.Serialize(MethodGroup);
        packet.Serialize(Method);

        // A null Args array is written as a count of 0 so the reader's count stays in step.
        int argsCount = (Args != null ? Args.Length : 0);
        packet.Serialize(argsCount);

        if(Args != null)
        {
            for(int i=0; i<argsCount; i++)
            {
                Args[i].Serialize(packet);
            }
        }
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);

        packet.Unserialize(ref ViewId);
        packet.Unserialize(ref subViewId);
        packet.Unserialize(ref MethodGroup);
        packet.Unserialize(ref Method);

        // Unserialize packets
        int n = 0;
        packet.Unserialize(ref n);
        // Reset first so a zero count leaves Args null instead of keeping a previous array.
        Args = null;
        if(n > 0)
        {
            List<FNetPacket> args = new List<FNetPacket>();
            for(int i=0; i<n; ++i)
            {
                // Each argument's concrete type is taken from the type name written at its start.
                args.Add(FNetPacket.CreateInstance<FNetPacket>(packet));
            }
            Args = args.ToArray();
        }
    }
}
