using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One network-instantiated channel: local channels send, remote channels receive, and on the
/// server remote channels can also relay.
/// </summary>
public class FUNPChannel : MonoBehaviour {
	public const int PacketQueueSize = 2048; //	Normal packet buffer size
	/// <summary>
	/// Send stops enqueuing at this size, while the timeout check starts at PacketQueueSize.
	/// </summary>
	public const int MaxPacketQueueSize = 10240; //	This is bigger because we don't want to loose packets when used as a server

	public delegate void RecevDelegate(FUNPChannel channel, RawBuffer packet);
	RecevDelegate recevDelegate;

	public enum ChanType {
		Unreliable,
		Reliable
	};
	public ChanType chanType;

	bool isRemoteChannel = false;	// is relevant only when is a remote channel false -> packet usage may not corresponds to flags, therefore we need this flag!

	bool outQueueStatus = false;	// false -> not full, true -> is full	
	float outQueueStatusEnterTime; // time the out queue entered the current status, used to trigger timeout
	public float timeOutInSeconds = 10.0f;	// time the out queue may stay full before timing out

	bool networkAwaken = false;	// check if OnNetworkInstantiate was called already

	//	Out packet queue
	Queue<RawBuffer> outPacketQueue = new Queue<RawBuffer>(PacketQueueSize);

	//	Statistics
	int totalOutPackets = 0;
	int totalInPackets = 0;
	bool writes = false;
	bool reads = false;

	//	Relay mode
	bool isRelaying = false;	// is true when we are currently relaying packets (read -> dispatch -> write)

	//	Dispatch statistics
	int totalDispatchedPackets = 0;
	bool recvDelegateWarning = false;

	//	Stream ID's
	short outStreamId = 0;

	/*
	 *	Receiver API
	 */
	public void Recv(RecevDelegate _delegate) {
		// Null is still accepted here so OnDestroy can clear the delegate on a local channel.
		if(!isRemoteChannel && _delegate != null) {
			// Local channels are read-only (Send)
			Debug.LogError("Receiving data through a local channel is not possible!", gameObject);
			return;
		}

		// Assing recevDelegate
		recevDelegate = _delegate;
		recvDelegateWarning = false;
	}

	/*
	 *	Sender API
	 */
	public bool CanRelay
	{
		get
		{
			// Relaying needs a remote channel on the server that has seen both a read and a write
			// serialization.
			return (isRemoteChannel && reads && writes && Network.isServer);
		}
	}

	/*
	 * Pending packets due to status updates and emergency timeouts
	*/
	public void Send(RawBuffer packet) {
		//	Check remote channel on a client
		if(isRemoteChannel && !Network.isServer) {
			// Remote channels are read-only (Recv) on clients
			Debug.LogError("Sending data through a remote channel is not possible for a client!", gameObject);
			return;
		}

		//	Check if unreliable stream is not writing yet
		if(chanType == ChanType.Unreliable && !writes) {
			// Cleanly drop all packets until there is a player to read them out
			Debug.LogError("Packet queue is not ready to send at this time", gameObject);
			return;
		}

		//	Enqueue packet
		if(outPacketQueue.Count < MaxPacketQueueSize) { // If there is not enough space, packet drops cleanly
			// The queue holds its own reference; Write or the timeout flush releases it.
			packet.Retain();
			outPacketQueue.Enqueue(packet);
		}

		//	Check queue status
		if(outPacketQueue.Count >= PacketQueueSize) {
			//	Check if we already are full
			if(outQueueStatus == false) {
				//	Set flags
				outQueueStatus = true;
				// Real time is used so the timeout still runs when the game's time scale is
				// paused.
				outQueueStatusEnterTime = Time.realtimeSinceStartup;
			}
			else {
				//	Check timeout
				if(Time.realtimeSinceStartup >= outQueueStatusEnterTime + timeOutInSeconds) {
					//	Reset flags
					outQueueStatus = false;

					//	Empty queue
					foreach (RawBuffer p in outPacketQueue) {
						p.Release();
					}
					outPacketQueue.Clear();
			
					//	Invoke emergency action
					TimedOut();
				}
			}
		}
		else {
			//	Queue drained below the limit, so it is no longer full
			outQueueStatus = false;
		}
	}

	/// <summary>
	/// A relaying channel only stops writing; any other channel destroys its object, which also
	/// triggers OnDestroy cleanup.
	/// </summary>
	private void TimedOut() {
		if(CanRelay) {
			//	We can relay, so this is a controlled drop, just disable reliable streaming
			Debug.LogWarning(this + " timed out, disabling relay", gameObject);
			writes = false;
		}
		else {
			//	We cannot relay, this is BAD, destroy local object
			Debug.LogError(this + " timed out, connection lost?", gameObject);
			Destroy(gameObject);
		}
	}
	
	void OnNetworkInstantiate(NetworkMessageInfo info) {
		//	Convenience
		NetworkView view = networkView;

		//	Check for FUnityNetProotocol installed
		if(FUnityNetProtocol.sharedProtocol == null) {
			Debug.LogError(this + " No FUnityNetProtocol available!");
			if(Network.isServer) {
				Network.RemoveRPCs(view.viewID);
				Network.Destroy(gameObject);
			}
			// Set even on failure so serialization does not log a missing awaken.
			networkAwaken = true;
			return;
		}

		//	Set flags
		isRemoteChannel = !view.isMine;
        
        //  Set name for debug
        if(isRemoteChannel) {
            if(Debug.isDebugBuild) {
                gameObject.name = gameObject.name.Replace("(Clone)", "(Remote)");
				gameObject.name = gameObject.name + "[Player: " + view.owner + "]";
            }

			//	Add to parent protocol stack
			FUnityNetProtocol.sharedProtocol.AddRemoteChannel(this);
        }
        else
			gameObject.name += " [Local Player]";
		
		// Set flag
		networkAwaken = true;
	}

	/// <summary>
	/// Clearing the delegate and deregistering keep the protocol from dispatching to a destroyed
	/// channel.
	/// </summary>
	void OnDestroy() {
		//	Remove reference to receiver delegate
		Recv(null);

		if(isRemoteChannel && FUnityNetProtocol.sharedProtocol != null) {
			//	Remove from parent protocol stack
			FUnityNetProtocol.sharedProtocol.RemoveRemoteChannel(this);
		}
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		//	Debug
		if(networkAwaken == false)
			Debug.LogError(this + " OnSerializeNetworkView networkAwaken == false");

		if (stream.isWriting) {
			if(!writes) {
				//	Setup writer stream chunk
				writes = true;

				//	Clear the buffer (unsent network packets are null at this point anyway)
				if(outPacketQueue.Count > 0 && chanType == ChanType.Unreliable) {
		           Debug.Log(string.Format("<b><u>{0}: <color=yellow>clearing out packet queue</color> ({1})</b></u>", 
												this, outPacketQueue.Count));

					foreach(RawBuffer p in outPacketQueue) {
						p.Release();
					}
					outPacketQueue.Clear();
				}			
			}
			
			// Send packets for the network
			if(isRemoteChannel && !Network.isServer) Debug.LogError("Strange behaviour in FUNPChannel: stream.isWriting in RemoteChannel on Client");
			Write(stream, info);
		}
		else if (stream.isReading) {
			if(!reads) {
				//	Setup reader stream chunk
				reads = true;
			}

			// Read packets from the network
			if(!isRemoteChannel) Debug.LogError("Strange behaviour in FUNPChannel: stream.isReading in LocalChannel");
			Read(stream, info);
		}
	}	
	
	private void Write(BitStream stream, NetworkMessageInfo info) {
		// Numpacks
		short numPackets = (short)outPacketQueue.Count;
		// Nothing is serialized for an empty queue; Read still expects a count, leaving the two
		// sides to rely on BitStream handling of the missing value.
		if(numPackets > 0) {
			stream.Serialize(ref numPackets);

			// Add streaming ID
			if(chanType == ChanType.Reliable) {
				// The id wraps from short.MaxValue back to 0 instead of overflowing negative.
				stream.Serialize(ref outStreamId);
				if(outStreamId == short.MaxValue)
					outStreamId = 0;
				else
					outStreamId++;
			}
		}

		// Packets
		while(numPackets > 0) {
			RawBuffer packet = outPacketQueue.Dequeue();
			short packetLength = (short)packet.Length;
			stream.Serialize(ref packetLength);
			// Bytes go four at a time, little-endian, packed into an int; e.g. length 10 sends 2
			// ints and then 2 chars.
			int NetBatches = packetLength / 4;

			for(int i = 0; i < NetBatches; i++) {
				int _tmp = 0;
				for(int j = 0; j < 4; j++)
					_tmp |= packet[i * 4 + j] << (j * 8);
				stream.Serialize(ref _tmp);
			}

			for(int i = NetBatches * 4; i < packetLength; i++) {
				char _tmp = (char)packet[i];
				stream.Serialize(ref _tmp);
			}

			packet.Release();
			numPackets--;
			totalOutPackets++;
		}
	}
	
	private void Read(BitStream stream, NetworkMessageInfo info) {
		// NumPackets
		short numPackets = 0;
		stream.Serialize(ref numPackets);

		// Stream ID
		short streamId = 0;// required for nothing at the moment
		// The stream id exists only when Write sent packets on a reliable channel; it is read but
		// not used.
		if(numPackets > 0 && chanType == ChanType.Reliable) {
			stream.Serialize(ref streamId);
		}

		// Packets
		while(numPackets > 0) {
			short packetLen = 0;
			stream.Serialize(ref packetLen);

			// No length means an error, but is handled due to while loop.
			if(packetLen > 0) {
				RawBuffer buffer = new RawBuffer(packetLen);
				// This retain is balanced by the Release at the end of the loop; Send adds its own
				// retain when relaying.
				buffer.Retain();

				int NetBatches = packetLen / 4;
				for(int i = 0; i < NetBatches; i++) {
					int _tmp = 0;
					stream.Serialize(ref _tmp);
					for(int j = 0; j < 4; j++)
						buffer[i * 4 + j] = (byte)((_tmp >> j * 8) & 0xFF);
				}

				for(int i = NetBatches * 4; i < packetLen; i++) {
					char _tmp = (char)0;
					stream.Serialize(ref _tmp);
					buffer[i] = (byte)_tmp;
				}

				//	Dispatch
				Dispatch(buffer);
		
				//	Relay
				if(CanRelay) {
					isRelaying = true;
					// Relayed packets re-enter this channel's out queue and are serialized again
					// on the server's next write.
					Send(buffer);
				}
				else {
					isRelaying = false;
				}

				buffer.Release();
			}

			numPackets--;
			totalInPackets++;
		}
	}
	
	private void Dispatch(RawBuffer packet) {
		if(!packet.IsNull) {
			if(recevDelegate != null) {
				// Logs once after packets arrived without a delegate, showing dispatch has
				// resumed.
				if(recvDelegateWarning) Debug.Log(this + " receive delegate set, dispatching packets...");
				recevDelegate(this, packet);
				totalDispatchedPackets++;
			}
			else if(recvDelegateWarning == false) {
				recvDelegateWarning = true;
				Debug.LogWarning(this + " receive delegate not set. Incoming packets may not be dispatched", gameObject);
			}
		}
	}
}
