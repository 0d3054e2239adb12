/*
 * Describes one networked player in two forms: a binary layout written and read field by field
 * through RawBuffer, and an XML form through FNetTools used by ToString and the static
 * Unserialize. The binary fields carry no tags and are read back purely by position. So
 * GetSerializedLength, Serialize and Unserialize must list the same fields in the same order. The
 * UniqueIdentifier setter keeps a UTF-8 byte copy in step, and NetCompareTo gives the ordering
 * used for local player sorting.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

[Serializable]
[XmlRoot("FNetPlayer")]
public class FNetPlayer
{
    /// <summary>
    /// A null constant, so passing All is the same as passing a null player.
    /// </summary>
    public const FNetPlayer   All = null;

    public string       Name;
    public int          qualitySetting;                     // Quality setting to apply when player connects

    [SerializeField]
    protected string    m_UniqueIdentifier;
    /// <summary>
    /// Rebuilt by the UniqueIdentifier setter on every assignment, so the identifier must be
    /// written only through the property to keep the two in step.
    /// </summary>
    protected byte[]    m_bUid;                           // byte form of the string
    public FNetStatus   status;

    protected double   m_NetworkId;

    // For initial sorting
    public bool     serverOverride;
    public bool syncFlag;
    /// <summary>
    /// Left out of both the XML and the binary layout, so this value never leaves the local
    /// machine.
    /// </summary>
    [XmlIgnore] public float lastAliveTime;
    
    public FNetPlayer()
    {
        Name                = "Player";
        qualitySetting      = 0;
        // A 16-byte GUID in Base64 is 24 characters, so a new player's identifier is 24 characters
        // long.
        UniqueIdentifier    = Convert.ToBase64String( System.Guid.NewGuid().ToByteArray() );
        NetworkId           = FNetworkID.New; 
        status              = FNetStatus.Disconnected;

        serverOverride  = false;
        syncFlag = false;
        lastAliveTime = 0;
    }
    
    // Unique Identifier Accessors
    public string UniqueIdentifier
    {
        get{ return m_UniqueIdentifier;}
        set{
            m_UniqueIdentifier = value;
            m_bUid = Encoding.UTF8.GetBytes(m_UniqueIdentifier);
        }
    }

    // the same as Unique Identifier but as bytes
    public byte[] bUid
    {
        get{ return m_bUid;}
    }

    public ulong NetworkId
    {
        get {return (ulong)m_NetworkId;}
        set {m_NetworkId = value;}
    }

    public bool IsServer
    {
        get{ return (FNetwork.ServerPlayer == this);}
    }

    public bool IsLocal
    {
        get{ return (FNetwork.LocalPlayer == this);}
    }

    /// <summary>
    /// Going through the UniqueIdentifier property also rebuilds the byte form from other's
    /// identifier.
    /// </summary>
    public void CopyFrom(FNetPlayer other)
    {
        this.Name               = other.Name;
        this.qualitySetting     = other.qualitySetting;
        this.UniqueIdentifier   = other.UniqueIdentifier;
        this.NetworkId          = other.NetworkId;
        this.status             = other.status;

        this.serverOverride     = other.serverOverride;
        this.syncFlag = other.syncFlag;
        this.lastAliveTime = other.lastAliveTime;
    }
    

    /// <summary>
    /// Example: Name "Player" gives 2 + 12 = 14 and a 24-character identifier gives 2 + 48 = 50, so
    /// the total is 14 + 4 + 50 + 8 + 4 + 1 + 1 = 82 bytes.
    /// </summary>
    public int GetSerializedLength()
    {
        int sum = 0;

        sum += FNetTools.StringSerializedLength(Name);
        sum += 4; // sizeof(qualitySetting);
        sum += FNetTools.StringSerializedLength(UniqueIdentifier);
        sum += 8; //sizeof(NetworkId);
        sum += 4; //sizeof(status);
        sum += 1; //sizeof(serverOverride)
        sum += 1; //sizeof(syncFlag)

        return sum;
    }

    public void Serialize(RawBuffer buffer)
    {
        buffer.Serialize(Name);
        buffer.Serialize(qualitySetting);
        buffer.Serialize(UniqueIdentifier);
        buffer.Serialize(NetworkId);
        buffer.Serialize((int)status);
        buffer.Serialize(serverOverride);
        buffer.Serialize(syncFlag);
    }


    /// <summary>
    /// Reads fields in exactly the order Serialize writes them; a change to one must be mirrored in
    /// the other and in GetSerializedLength.
    /// </summary>
    public void Unserialize(RawBuffer buffer)
    {
        // order matter
        buffer.Unserialize(ref Name);
        buffer.Unserialize(ref qualitySetting);

        
        string uidString = null;
        buffer.Unserialize(ref uidString);

        // A missing identifier is replaced by a new random one so the player still has an
        // identifier and byte form, though it then differs from the sender's.
        if(String.IsNullOrEmpty(uidString))
        {
            Debug.LogError("Critical: FNetPlayer::Unserialize could not unserialize UniqueIdentifier!");
            uidString = Convert.ToBase64String( System.Guid.NewGuid().ToByteArray() );
        }

        this.UniqueIdentifier = uidString;

        ulong tmp = 0;
        buffer.Unserialize(ref tmp);
        NetworkId = tmp;
        int status = 0;
        buffer.Unserialize(ref status);
        // The int is cast straight to FNetStatus with no range check.
        this.status = (FNetStatus) status;
        buffer.Unserialize(ref serverOverride);
        buffer.Unserialize(ref syncFlag);
    }
              

    public override string ToString()
    {
        return FNetTools.SerializeObject(this);
    }

    public static FNetPlayer Unserialize( string serializedObject )
    {
        return FNetTools.UnserializeObject<FNetPlayer>(serializedObject);
    }


    // Used by FNetwork local Custom Player Sort
    public int NetCompareTo(FNetPlayer other)
    {
        // A negative result means this player sorts first. Order: serverOverride players first,
        // then higher qualitySetting with disconnected players counted as -1, then identifier and
        // finally name. The last two sort descending because other is compared against this.
        if( this == other)
            return 0;

        // Server sorts himself to top when other players are added
        if(serverOverride == true)
        {
            return -1;
        }
        if( other.serverOverride == true)
        {
            return 1;
        }


        int result = 0;

        // priority to highest quality setting players 
        int otherQualitySetting = (other==null || other.status == FNetStatus.Disconnected)?-1:other.qualitySetting;
        int meQualitySetting = (this.status == FNetStatus.Disconnected)?-1:this.qualitySetting;
        // Example: other at 2 and this at 3 gives 2.CompareTo(3) = -1, so this player comes first.
        // A disconnected player with quality 5 counts as -1 and sorts after a connected one at 0.
        result = otherQualitySetting.CompareTo(meQualitySetting);
        if(result == 0 )
        { 
            // Priority to our guid
            result = other.UniqueIdentifier.CompareTo(this.UniqueIdentifier);
            if(result == 0) 
            { 
                // Finally compare player names to break draws for local player sorting
                result = other.Name.CompareTo(Name);
                if(result == 0)
                {
                    // Reached only when quality, identifier and name all match; the method still
                    // returns 0.
                    Debug.LogError(string.Format("[CRITICAL ERROR] FNetPlayer:NetCompareTo() >> could not sort players '{0}' and '{1}' because they are IDENTICAL!", Name, other.Name));
                }
            }
        }
        return result;
    }

    
};
