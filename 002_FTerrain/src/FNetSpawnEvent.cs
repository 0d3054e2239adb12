/*
 * Describes a spawned object for replication: who spawned it and for whom, the resource name,
 * position and rotation, a replication id, its view ids and optional packet arguments. After the
 * base header it writes these fields in declaration order, then a count and each view id, then a
 * count and each argument. Unserialize reads the same order and rebuilds view ids and arguments
 * from the type names they carry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// FNetSpawnEvent
/// 
/// Event replication used to transmit info about an spawned GameObject.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetSpawnEvent : FNetPacket
{
    public ulong originatingPlayer;
    /// <summary>
    /// Zero unless given, both in the parameterless constructor and as the default of the
    /// two-argument one.
    /// </summary>
    public ulong targetPlayer;
    public string resource;
    public Vector3 position;
    public Quaternion rotation;
    /// <summary>
    /// -1 until a replication id is assigned.
    /// </summary>
    public int replicationId;
    public FNetViewID[] viewIDs;
    public FNetPacket[] Args = null;
    
    public FNetSpawnEvent() {
        originatingPlayer = 0;
        targetPlayer = 0;
        resource = null;
        position = Vector3.zero;
        rotation = Quaternion.identity;
        replicationId = -1;
        viewIDs = null;
        Args = null;
    }

    public FNetSpawnEvent(ulong originatingPlayer, ulong targetPlayer = 0) : this() {
        this.originatingPlayer = originatingPlayer;
        this.targetPlayer = targetPlayer;
    }

    public FNetPlayer OriginatingPlayer
    {
        // Resolved through FNetwork.PlayerByNetworkID on every access, not stored.
        get { return FNetwork.PlayerByNetworkID(originatingPlayer); }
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
    /// The number of view ids carried, 0 when viewIDs is null.
    /// </summary>
    public int ExpectedViewCount
    {
        get { return viewIDs != null ? viewIDs.Length : 0; }
    }

    /// <summary>
    /// Returns null for an out-of-range index or an argument of another type.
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
        return new FNetSpawnEvent();
    }

    public override int SerializedLength
    {
        get
        {
            int length = base.SerializedLength;
            length += sizeof(ulong); // originatingPlayer
            length += sizeof(ulong); // targetPlayer
            length += FNetTools.StringSerializedLength(resource);
            // The hard-coded 3 and 4 float counts must match what packet.Serialize writes for
            // Vector3 (12 bytes) and Quaternion (16 bytes).
            length += 3 * sizeof(float); // position
            length += 4 * sizeof(float); // rotation
            length += sizeof(int);   // replicatonId
            length += sizeof(int);   // ViewIdsCount
            // Fixed fields total 8 + 8 + 12 + 16 + 4 + 4 + 4 = 56 bytes besides the header and
            // resource string; each view id and argument then adds its own full length.
            if(viewIDs != null) for(int i=0; i<viewIDs.Length; i++) length += viewIDs[i].SerializedLength;
            length += sizeof(int);   // Number of Args ArgsCount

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
        
        packet.Serialize(originatingPlayer);
        packet.Serialize(targetPlayer);
        FNetTools.StringSerialize(resource, packet);
        packet.Serialize(position);
        packet.Serialize(rotation);
        packet.Serialize(replicationId);
        
        // A null viewIDs array is written as a count of 0.
        int vCount = (viewIDs != null ? viewIDs.Length : 0);
        packet.Serialize(vCount);
        if(viewIDs != null)
        {
            for(int i=0; i<vCount; i++) viewIDs[i].Serialize(packet); 
        }

        // ArgsCount is already 0 when Args is null, which keeps the count and the loop below in
        // agreement.
        int argsCount = ArgsCount;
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

        packet.Unserialize(ref originatingPlayer);
        packet.Unserialize(ref targetPlayer);
        resource = FNetTools.StringUnserialize(packet);
        packet.Unserialize(ref position);
        packet.Unserialize(ref rotation);
        packet.Unserialize(ref replicationId);

        int vCount = 0;
        packet.Unserialize(ref vCount);
        // Reset first so a zero count gives null rather than a previous array.
        viewIDs = null;
        if(vCount > 0)
        {
            List<FNetViewID> ids = new List<FNetViewID>();
            for(int i=0; i<vCount; ++i)
            {
                // Each entry must carry the FNetViewID type name or a subclass of it; otherwise
                // CreateInstance logs an error and adds null.
                ids.Add(FNetPacket.CreateInstance<FNetViewID>(packet));
            }
            viewIDs = ids.ToArray();
        }
        
        int n = 0;
        packet.Unserialize(ref n);
        Args = null;
        if(n > 0)
        {
            List<FNetPacket> args = new List<FNetPacket>();
            for(int i=0; i<n; ++i)
            {
                // Arguments may be any FNetPacket type, each taken from its own stored type name.
                args.Add(FNetPacket.CreateInstance<FNetPacket>(packet));
            }
            Args = args.ToArray();
        }
    }
}
