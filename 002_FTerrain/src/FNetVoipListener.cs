/*
 * Streams microphone audio out as byte packets. Init starts a looping 10-second, 44100 Hz
 * microphone clip on the AudioSource. OnAudioFilterRead runs on the audio thread: it packs each
 * sample buffer as 255, voipChannel, then one byte per sample, and queues it under a lock.
 * FixedUpdate drains that queue on the main thread into FNetwork.SendLoopbackPacket. Each queued
 * buffer holds one Retain, released once it is sent or dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class FNetVoipListener : MonoBehaviour
{
public const int HEADER_SIZE = 2;
public const int MAX_QUEUE_SIZE = 100;

[Range(0,255)]
public int voipChannel;

private AudioSource audioSource;
private int minFreq;
private int maxFreq;

private int filterPackets=0;
private int filterChannels=0;
private int filterDataSize=0;

private bool audioQueueFull=false;
private Queue<RawBuffer> audioQueue;


private int packetsSent=0;
private float sendTime;
float packetRate;

void Reset()
{
GetComponent<AudioSource>().playOnAwake=false;
}

void OnEnable()
{
StartCoroutine(Init());
}

IEnumerator Init()
{
if(audioQueue==null)
{
audioQueue = new Queue<RawBuffer>(MAX_QUEUE_SIZE);
}else{
foreach(RawBuffer buff in audioQueue)
{
buff.Release();
}
// Re-enabling releases and clears packets left from before, so no reference is leaked and none is
// sent twice.
audioQueue.Clear();
}
// Microphone access check
yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
if(Application.HasUserAuthorization(UserAuthorization.Microphone))
{
Microphone.GetDeviceCaps(null, out minFreq, out maxFreq);

audioSource = GetComponent<AudioSource>();
audioSource.loop = true;
if(audioSource.isPlaying)
audioSource.Stop();
audioSource.playOnAwake = false;
// Start audiosource playback as a loop 
audioSource.clip = Microphone.Start(null, true, 10, 44100);

				// Microphone.GetPosition stays 0 until the first samples are recorded, and
				// playback waits for that.
				while (!(Microphone.GetPosition(null) > 0)) { // my sources plays too early. this is a cheesy wait loop
						yield return null;
				}
				audioSource.Play();
		} else {
				Debug.LogError("No user auth");
				// Without microphone permission the component disables itself; OnDisable then
				// skips cleanup because nothing is recording.
				this.enabled = false;
		}
	}
	
	void OnDisable()
	{
		if(Microphone.IsRecording(null))
		{
			audioSource.Stop();
			Microphone.End(null);
			foreach(RawBuffer buff in audioQueue)
			{
				buff.Release();
			}
			audioQueue.Clear();
			GameObject.Destroy(audioSource.clip);
		}
	}

	void FixedUpdate ()
	{
		if(audioQueue != null)
		{
			lock(audioQueue)
			{
				for(int i=audioQueue.Count;i>0;i--)
				{
					RawBuffer buff = audioQueue.Dequeue();
					FNetwork.SendLoopbackPacket((byte)255,buff,false,0.1f);
					buff.Release();					

   
					packetsSent++;
                    sendTime = Time.realtimeSinceStartup;
                    // This is an average since startup, not a recent rate: 300 packets at 20
                    // seconds gives 15.
                    packetRate = packetsSent / sendTime;

                } 

            }
		}
	}
	
	//////////////////////////////////////////////////
	/// This gets executed on a Worked Thread.
	/// It has a higher chance to be executed before FixedUpdate,
	/// providing MUCH better audio quality.
	/// http://forum.unity3d.com/threads/onaudiofilterread.115440/
	//////////////////////////////////////////////////

	void OnAudioFilterRead(float[] data, int channels)
	{
		filterPackets++;
		filterDataSize = data.Length;
		filterChannels = channels;
		
		RawBuffer recvBuffer = FNetwork.AllocPacketOfSize(HEADER_SIZE+filterDataSize).Retain();
		int rawPos = recvBuffer.StreamPosition;
		
		recvBuffer[rawPos++] = (byte)255;
		recvBuffer[rawPos++] = (byte)voipChannel;
		
		for (int i = 0; i < filterDataSize; i++)
		{
			// A sample s becomes round(127.5*(s+1)), so -1 gives 0, 0.5 gives 191 and 1 gives 255.
			recvBuffer[i+rawPos] = (byte)Mathf.RoundToInt(255.0f * (data[i] + 1.0f) * 0.5f);//[-1,1] --> [0,255]

			// Zeroing the buffer keeps the looping microphone clip from playing locally after it
			// has been captured.
			data[i] = 0; //THIS IS IMPORTANT !!
		}
		
		if(audioQueue!=null)
		{
			lock(audioQueue)
			{
				recvBuffer.Retain();
				audioQueue.Enqueue(recvBuffer);
				// Once the count reaches MAX_QUEUE_SIZE the oldest packet is dropped, so at most
				// 99 stay queued.
				audioQueueFull = audioQueue.Count >= MAX_QUEUE_SIZE;
				if(audioQueueFull)
				{
					RawBuffer delete = audioQueue.Dequeue();
					delete.Release();
				}
			}
		}
		
		// Drops the allocation's own reference, while the queue keeps the one taken above.
		recvBuffer.Release();
	}

	public bool mute
	{
		get
		{
			return audioSource?audioSource.mute:true;
		}
		set
		{
			if(audioSource)
				audioSource.mute = value;
		}
	}
}
