/*
 * Static helpers for the network layer: XML packing of objects, string sizes and reads over
 * RawBuffer, and packing of small integers into wider ones. Each XML method takes its
 * XmlSerializer from a per-type cache filled on first use, since building one for a type is
 * costly. Every XML read goes through CreateSafeReader, which rejects DTDs and resolves no
 * external resources.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;


public class FNetTools
{
    protected static Dictionary<Type, XmlSerializer> xmlSerializerCache;
    protected static void InitXmlSerialization()
    {
        xmlSerializerCache = new Dictionary<Type, XmlSerializer>();
    }
    /// <summary>
    /// Returns the cached serializer for type, or builds and stores one. With a null cache it still
    /// returns a new, uncached serializer.
    /// </summary>
    protected static XmlSerializer cachedXmlSerializerOrNew(Type type)
    {
        XmlSerializer ser = null;
        if(xmlSerializerCache != null && xmlSerializerCache.ContainsKey(type))
        {
            ser = xmlSerializerCache[type];
        }
        if(ser == null)
        {
            ser = new XmlSerializer(type);
            if(xmlSerializerCache != null)
            {
                xmlSerializerCache[type] = ser;
            }
        }
                
        return ser;
    }

    private static XmlReader CreateSafeReader(Stream input)
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.ProhibitDtd = true;
        settings.XmlResolver = null;
        return XmlReader.Create(input, settings);
    }


    public FNetTools()
    {
    }

    // Static Constructor
    static FNetTools()
    {
        InitXmlSerialization(); 
    }

    /// <summary>
    /// Writes headerLength zero bytes before the XML so the caller can fill a header in place;
    /// UnpackObject skips that many bytes when given it as offset.
    /// </summary>
    public static byte[] PackObject(object obj, int headerLength)
    {
        XmlSerializer ser = cachedXmlSerializerOrNew(obj.GetType());
        byte[] result = null;

        using(MemoryStream m = new MemoryStream())
        {
            for (int i = 0; i < headerLength; ++i)
            {
                m.WriteByte(0);
            }
            XmlTextWriter ws = new XmlTextWriter(m, Encoding.UTF8);
            ser.Serialize(ws, obj);
            result = m.ToArray();
        }
        return result;
    }

    public static T UnpackObject<T>( byte[] stream, int offset) where T : class
    {
        XmlSerializer ser = cachedXmlSerializerOrNew(typeof(T));
        T result = null;
        
        using(MemoryStream m = new MemoryStream(stream))
        {
            m.Position = offset;
            using(XmlReader reader = CreateSafeReader(m))
            {
                result = ser.Deserialize(reader) as T;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Writes UTF-8 XML into memory, rewinds, and reads it back as a string.
    /// </summary>
    public static string SerializeObject(object obj)
    {
        string result = null;

        XmlSerializer ser = cachedXmlSerializerOrNew(obj.GetType());
        
        using(MemoryStream m = new MemoryStream())
        {
            XmlTextWriter ws = new XmlTextWriter(m, Encoding.UTF8);
            ser.Serialize(ws, obj);
            m.Position = 0;
            using(StreamReader sr = new StreamReader(m)) // fast way to convert utf8 memory stream to string 
            {
                result = sr.ReadToEnd();
            }
        }

        return result;
    }
    
    public static T UnserializeObject<T>( string xml) where T : class
    {
        XmlSerializer ser = cachedXmlSerializerOrNew(typeof(T));        
        T result = null;
        
        using(MemoryStream m = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
        {
            using(XmlReader reader = CreateSafeReader(m))
            {
                result = ser.Deserialize(reader) as T;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Two bytes of length prefix plus two bytes per character: "Player" gives 2 + 12 = 14, and
    /// null or empty gives 2.
    /// </summary>
    public static int StringSerializedLength(string s)
    {
        int result = 0;

        result += sizeof(UInt16); // length prefix
        if(!String.IsNullOrEmpty(s))          // size 0 strings
        {
            result += 2*s.Length; // (2* is for 16-bit character)
        }
        return result;
    }


    public static void StringSerialize(string s, RawBuffer packet)
    {
        packet.Serialize(s);
    }

    /// <summary>
    /// A null read becomes an empty string, so callers never get null.
    /// </summary>
    public static String StringUnserialize(RawBuffer packet)
    {
        string result = null;
        packet.Unserialize(ref result);
        if(result == null)
        {
            result = String.Empty;
        }
        return result;
    }

    /// <summary>
    /// Compares element by element with Equals after a length check; two empty arrays are equal.
    /// </summary>
    public static bool SequenceEqual<T>(T[] a1, T[] a2) where T:struct
    {
        if( a1.Length != a2.Length )
            return false;

        for(int i = 0; i < a1.Length; ++i)
        {
            if( !a1[i].Equals(a2[i]) )
                return false;
        }
        return true;
    }

    public static int SizeOf<T>() where T : struct
    {
        return Marshal.SizeOf( typeof(T) );
    }

    /// <summary>
    /// Reference types are rejected with NotSupportedException; value types are measured by their
    /// marshaled size.
    /// </summary>
    public static int SizeOf(object obj)
    {
        var type = obj.GetType();
        if(!type.IsValueType)
        {
            throw new NotSupportedException("type is not supported");
        }
        return Marshal.SizeOf( type );
    }

    /// <summary>
    /// Example: Pack(0x12, 0x34) gives 0x1234, and Unpack returns 0x12 and 0x34.
    /// </summary>
    public static short Pack(byte a, byte b)
    {
        return (short)( ( a << 8) | b);
    }
    /// <summary>
    /// Casting to ushort first stops a negative b from sign-extending over a: Pack(1, -1) gives
    /// 0x0001FFFF.
    /// </summary>
    public static int Pack(short a, short b)
    {
        return ((ushort)a << 16) | (ushort)b;
    }
    public static long Pack(int a, int b)
    {
        return ((long)(uint)a << 32) | (uint)b;
    }

    public static void Unpack(short p, ref byte a, ref byte b)
    {
        a = (byte)(p >> 8);
        b = (byte)(p);
    }
    /// <summary>
    /// The shift yields the high half and the cast keeps the low half, so Unpack(0x0001FFFF) gives
    /// 1 and -1.
    /// </summary>
    public static void Unpack(int p, ref short a, ref short b)
    {
        a = (short)(p >> 16);
        b = (short)(p);
    }
    public static void Unpack(long p, ref int a, ref int b)
    {
        a = (int)(p >> 32);
        b = (int)(p);
    }

    /// <summary>
    /// Current UTC time to the millisecond, formatted with the invariant culture so the text is the
    /// same under any machine locale.
    /// </summary>
    public static string PreciseUniversalDate
    {
        get{
            return DateTime.UtcNow.ToString( "yyyy-MM-dd HH:mm:ss.fff", 
                                                System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
