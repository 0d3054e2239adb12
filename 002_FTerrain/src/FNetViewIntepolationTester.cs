using System;
using UnityEngine;
/// <summary>
/// Use this class to test how FNetView interpolation gets affected by network jitter and packetloss.
/// </summary>
public class FNetViewIntepolationTester : MonoBehaviour
{
public FNetView netView;
[Range(0,1)]
public float jitter_rate = 0;
[Range(0,1)]
public float jitter_min = 0;
[Range(0,1)]
public float jitter_max = 0;

[Range(0,1)]
public float packetLoss = 0;

[Header("Debug")]
public float clag = 0f;
public float cjitter = 0f;

private float nextSendTime = 0f;
private float sendLatency=0;
public float sendRate = 1f/15f;

private class packet
{
public RawBuffer Buffer;
public float SampleTime;
public float Lag;
public bool beingSent;
public packet(RawBuffer buffer,float sampleTime,float lag)
{
Buffer = buffer;
SampleTime = sampleTime;
Lag = lag;
beingSent = false;
}
}

// Use this for initialization
void Start()
{

}

void FixedUpdate()
{
if(!netView)
return;
// Time since the scheduled send; negative means the next send is not due yet, so this tick does
// nothing.
sendLatency = Time.fixedTime - nextSendTime;

if(sendLatency<0)return;

//update next send time
nextSendTime = Time.fixedTime+sendRate-sendLatency+clag;//lag the clag the next tick
clag=0;//the clag is used once and can be overwritten

int packetSize = netView.SerializedLength;
// Dropped packets skip the jitter roll, so the previous clag is already zero and the next send
// stays on time.
if(packetSize>0&&UnityEngine.Random.value>packetLoss)
{
// Retained here and released after Unserialize, so the buffer lives only for this tick.
RawBuffer buffer_p = new RawBuffer(packetSize).Retain();
float sampleTime = Time.fixedTime;
buffer_p.Serialize(transform.position);
buffer_p.Serialize(transform.rotation);

//add jitter
if(UnityEngine.Random.value<jitter_rate)
{
cjitter = UnityEngine.Random.Range(jitter_min,jitter_max);
}else{
cjitter = 0;
}

// Stored so the next schedule is pushed back by this jitter, which simulates late arrival.
clag = cjitter;

//new packet
packet p_packet = new packet(buffer_p, sampleTime, clag);
//unserialize directly the packet
netView.Unserialize(p_packet.Buffer, p_packet.SampleTime);
buffer_p.Release();
}
}
}
