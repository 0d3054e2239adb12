/*
 * Buffers incoming network packets first in, first out, holding a reference on each packet from
 * Enqueue until it leaves the queue. A packet leaves through Receive, Clear or an overflow drop,
 * and each of these releases it once. A non-zero capacity bounds the queue by discarding the
 * oldest packet. Receive drains the packets present at the start of the call through a caller's
 * callback.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

public class FNetPacketQueue : System.Collections.Generic.Queue<RawBuffer>
{
    /// <summary>
    /// Set on the first overflow so the error is logged once per queue; nothing here resets it.
    /// </summary>
    private bool m_queueTooBigWarning = false;
    private int capacity = 0;

    public FNetPacketQueue() : base()
    {
        capacity = 0;
    }
    
    public FNetPacketQueue(int count) : base(count)
    {
        capacity = count;
    }

    public new void Enqueue(RawBuffer packet)
    {
        if(packet.IsNull) {
            throw new System.NullReferenceException("packet");
        }
        packet.Retain();
        base.Enqueue(packet);
        // With the default constructor capacity is 0, so the queue is not bounded.
        if( capacity > 0 && Count >= capacity )
        {
            if( m_queueTooBigWarning == false )
            {
                m_queueTooBigWarning = true;
                Debug.LogError("FNetwork Packet Queue is too big. Either increase packet queue size or decrease network traffic.");
            }
            // The drop happens after adding. With capacity 4, the fourth Enqueue reaches Count 4
            // and removes the oldest, leaving 3 packets; the dropped packet's retain is undone
            // here.
            packet = (RawBuffer) Dequeue();
            packet.Release();
        }
    }

    /// <summary>
    /// Declared with new, so it runs only when called through an FNetPacketQueue reference; a call
    /// through a Queue&lt;RawBuffer&gt; reference reaches the base Clear and releases nothing.
    /// </summary>
    public new void Clear()
    {
        RawBuffer packet;
        foreach( RawBuffer packetInQueue in this )
        {
            packet = packetInQueue;
            packet.Release();
        }
        base.Clear();
    }

    public delegate void PacketProcessor(RawBuffer packet);

    public void Receive(PacketProcessor processor)
    {
        if(processor == null) {
            throw new System.NullReferenceException("processor");
        }
        // Process only the packets queued when the call starts
        int packetsToProcess = Count;
        while(packetsToProcess > 0)
        {
            RawBuffer packet = Dequeue();
            processor(packet);
            packet.Release();
            packetsToProcess--;
        }
    }
}
