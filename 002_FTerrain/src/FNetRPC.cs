/*
 * Describes one remote procedure call: target player, view, method name, cache mode and two
 * untyped argument arrays, serialized as XML with short element names. The XmlInclude list names
 * the extra types XmlSerializer may meet inside the object arrays besides its built-in primitives.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlInclude(typeof(FNetPlayer))]
[XmlInclude(typeof(Vector3))]
[XmlInclude(typeof(Quaternion))]
[XmlInclude(typeof(Color))]
[XmlInclude(typeof(Color32))]
[XmlInclude(typeof(FNetGameData))]
[XmlInclude(typeof(FNetPlayerScore))]
[XmlRoot("rpc")]
public class FNetRPC
{
    public ulong targetPlayer;

    public FNetViewID ViewId;

    public enum CacheMethod: int {Cache = 0, DontCache = 1, Buffer = 2};
    public string Method;
    /// <summary>
    /// Holds a CacheMethod value as an int and defaults to Cache.
    /// </summary>
    public int cacheMethod;

    [XmlArray("sa"), XmlArrayItem("i")]
    public object[] SysArgs;

    [XmlArray("ua"), XmlArrayItem("i")]
    public object[] UserArgs;

    public short subViewId = -1;

    public FNetRPC()
    {
        targetPlayer = 0;  // default = all players

        ViewId      = null;
        subViewId   = -1;
        Method      = null;
        cacheMethod = (int)CacheMethod.Cache;
        SysArgs     = null;
        UserArgs    = null;
    }

    public FNetRPC(ulong targetPlayer) : this()
    {
        this.targetPlayer = targetPlayer;
    }


    public int UserArgsCount
    {
        get
        {
            return (UserArgs!=null)?UserArgs.Length:0;
        }
    }

    public int SysArgsCount
    {
        get
        {
            return (SysArgs!=null)?SysArgs.Length:0;
        }
    }

    public bool HasUserArgs{
        get
        {
            return UserArgsCount >0;
        }
    }

    public bool HasSysArgs{
        get
        {
            return SysArgsCount >0;
        }
    }

    #pragma warning disable 1599
    /// <summary>
    /// Unboxes the user argument at index. Returns false and leaves refStruct unchanged when index
    /// is out of range; the cast throws if the stored value is of another type.
    /// </summary>
    public bool GetArg<TStruct>(int index, ref TStruct refStruct) where TStruct : struct
    {
        if(0 <= index && index < UserArgsCount)
        {
            refStruct = (TStruct)UserArgs[index];
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Uses as, so both a wrong type and an out-of-range index give null.
    /// </summary>
    public TClass GetArg<TClass>(int index) where TClass : class
    {
        if(0 <= index && index < UserArgsCount)
        {
            return UserArgs[index] as TClass;
        }
        return null;
    }
    #pragma warning restore 1599
};
