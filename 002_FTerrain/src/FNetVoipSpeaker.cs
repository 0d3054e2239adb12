/*
 * Plays VOIP packets received as custom packets. OnEnable subscribes ProcessCustomPacket, which
 * keeps packets whose first two bytes are 255 and voipChannel and queues them under a lock.
 * OnAudioFilterRead takes one packet per audio buffer and decodes its bytes back into samples.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent (typeof (AudioSource))]
public class FNetVoipSpeaker : MonoBehaviour
{
[Range(0,255)]
public int voipChannel;

[Range(1,10)]
public float gain=1f;

AudioSource audioSource;
int filterReads=0;
Queue<RawBuffer> audioQueue;
bool audioQueuFull;

bool invalidPacketLength=false;

int decodedPackets;
int receivedPackets;

float receiveTime;
float packetsPerSecond;

int totalHeaderSize = 0;

void OnEnable()
{
if(audioQueue==null)
{
audioQueue = new Queue<RawBuffer>(100);
}else{
audioQueue.Clear();
}
audioSource = GetComponent<AudioSource>();
audioSource.Play();
// Sample bytes are read from this offset, past the network header and the two VOIP header bytes.
totalHeaderSize = FNetwork.TotalHeaderSize+FNetVoipListener.HEADER_SIZE;
FNetworkEvents.onCustomPacketReceive += ProcessCustomPacket;
}

void OnDisable()
{
audioSource.Stop();
FNetworkEvents.onCustomPacketReceive -= ProcessCustomPacket;
}

void ProcessCustomPacket(RawBuffer packet)
{
int bufferPosition = packet.StreamPosition;

if(packet[bufferPosition++]==(byte)255)
{
if(packet[bufferPosition++]==(byte)voipChannel)//only accept what the my channel wants
{
receivedPackets++;
receiveTime = Time.realtimeSinceStartup;
packetsPerSecond = (float)receivedPackets/(float)receiveTime;
if(audioQueue!=null)
{
lock(audioQueue)
{
packet.Retain();
audioQueue.Enqueue(packet);
audioQueuFull = audioQueue.Count>=100;
// This is the same cap as the listener's: reaching 100 drops the oldest packet.
if(audioQueuFull)
{
packet = audioQueue.Dequeue();
packet.Release();
}
}
}
}
}
}

//actual playback loop
void OnAudioFilterRead(float[] data, int channels)
{
filterReads++;
if(audioQueue!=null)
{
lock(audioQueue)
{
if(audioQueue.Count>0)
{
RawBuffer packet = audioQueue.Dequeue();

int sampleDataLength = data.Length;

int bufferPosition = totalHeaderSize;
int totalPacketLength = packet.Length-bufferPosition;
// A packet whose sample count differs from the buffer length is released without writing, which
// leaves data unchanged.
invalidPacketLength = totalPacketLength!=sampleDataLength;
if(!invalidPacketLength)
{
float fData = 0;
for (int i = 0; i < sampleDataLength; i++)
{
fData = ((float)packet[bufferPosition+i] / 255.0f) * 2 - 1.0f;//8bit short [0,255] -> [-1,1]
	// Byte 191 decodes to about 0.498. With gain 2 that becomes 0.996, while byte 255 at gain 2
	// clamps to 1.
	data[i]= Mathf.Clamp(gain * fData,-1f,1f);
}
//ONLY received packet are decoded
decodedPackets++;

}

packet.Release();
}
}
}
			
}	
}
