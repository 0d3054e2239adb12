/*
 * Sends one input channel's float value as a network packet: the base packet fields, then the
 * input id as an int, then the value. Serialize and Unserialize must keep this order, and
 * SerializedLength adds the matching 8 bytes to the base length.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// One input channel value sent reliably to the remote copies of a player (FPlayerEvent.Input).
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class FNetInput : FNetPacket
{
    public InputId inputId;
    public float fValue;

    public FNetInput() {
        inputId = default(InputId);
        fValue = 0;
    }

    public FNetInput(InputId inputId, float fValue) : this() {
        this.inputId = inputId;
        this.fValue = fValue;
    }

    /// <summary>
    /// Returns a new packet that carries this packet's input id and value.
    /// </summary>
    protected override FNetPacket CreateInstance()
    {
        return new FNetInput(inputId, fValue);
    }

    public override int SerializedLength
    {
        get {
            int length = base.SerializedLength;
            length += sizeof(int);   // inputId
            length += sizeof(float); // fValue
            return length;
        }
    }

    public override void Serialize(RawBuffer packet)
    {
        base.Serialize(packet);
        packet.Serialize((int)inputId);
        packet.Serialize(fValue);
    }

    public override void Unserialize(RawBuffer packet)
    {
        base.Unserialize(packet);
        int id = 0;
        packet.Unserialize(ref id);
        // The id comes back as an int and is cast, so a number not defined in InputId still
        // produces a value without error.
        inputId = (InputId)id;
        packet.Unserialize(ref fValue);
    }
}
