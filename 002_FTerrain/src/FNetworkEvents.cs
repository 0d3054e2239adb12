/*
 * A static hub of network lifecycle events. Networking code calls an On* method, and that method
 * raises the matching event only when it has subscribers. Most raisers catch and log any
 * exception, so a failing handler does not reach the networking caller. Because a multicast
 * delegate stops at the first handler that throws, later handlers on that event are skipped.
 * OnServerPeerReady, OnAllPeersReadyToStart, OnEntityReplicated and OnCustomPacketReceive have no
 * try/catch, so handler exceptions propagate to their callers. ExternalLoadMatchEvent is the one
 * raiser that requires a subscriber.
 */
using UnityEngine;
using System;

public class FNetworkEvents
{
    #region DATA
    public static event Action onServerPeerReady;
    public static event Action onAllPeersReadyToStart;
    public static event Action onRematch;
    public static event Action externalRematchEvent;
    public static event Action<FNetGameData> onWillLoadMatch;
    /// <summary>
    /// The signature that externalLoadMatchEvent handlers receive as their second argument.
    /// </summary>
    public delegate void Callback();
    /// <summary>
    /// A handler gets the match data plus a Callback to invoke.
    /// </summary>
    public static event Action<FNetGameData, Callback> externalLoadMatchEvent;
    public static event Action<FNetPlayer> onPlayerJoin;
    public static event Action<FNetPlayer> onPlayerUpdated;
    public static event Action<FNetPlayer> onFirstRemotePlayerJoined;
    public static event Action<FNetPlayer> onPlayerLeave;
    public static event Action<FNetPlayer> onLastRemotePlayerLeft;
    public static event Action onMatchLoadedAndReadyToStart;
    public static event Action onConnected;
    public static event Action<FNetStatus> onDisconnected;
    public static event Action onNetworkTransportDisconnected;
    public static event Action<int, FNetSpawnEvent> onEntityReplicated;
    public static event Action<RawBuffer> onCustomPacketReceive;
    #endregion

    #region IMPLEMENTATION
	#region PROXY
	/// <summary>
	/// With no try/catch, an exception from a handler goes to the caller of this method.
	/// </summary>
	public static void OnServerPeerReady()
	{
		if(onServerPeerReady != null)
		    onServerPeerReady();
	}
	
	public static void OnAllPeersReadyToStart()
	{
		if(onAllPeersReadyToStart != null)
		    onAllPeersReadyToStart();
	}
	#endregion
	#region Rematch...
    /// <summary>
    /// Lets callers see whether anything subscribes to externalRematchEvent, since raising it with
    /// no subscribers does nothing.
    /// </summary>
    public static bool hasCustomRematchListener { get { return null != externalRematchEvent; } }
	/// <summary>
	/// A handler exception is logged, not rethrown, so the caller cannot tell from here whether the
	/// handler ran to the end.
	/// </summary>
	public static void ExternalRematchEvent()
	{
		if(externalRematchEvent != null)
        {
            try
            {
                externalRematchEvent();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	public static void OnRematch()
	{
		if(onRematch != null)
        {
            try
            {
                onRematch();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	#endregion
	#region Load Match...
	public static void OnWillLoadMatch(FNetGameData gameData)
	{
		if(onWillLoadMatch != null)
        {
            try
            {
                onWillLoadMatch(gameData);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	/// <summary>
	/// With no subscriber this throws NotImplementedException instead of returning quietly. Any
	/// code path that loads a match must run only after some handler has subscribed. An exception
	/// from a subscribed handler is logged and swallowed.
	/// </summary>
	public static void ExternalLoadMatchEvent(FNetGameData gameData, Callback callback)
	{
		if(null != externalLoadMatchEvent)
        {
            try
            {
                externalLoadMatchEvent(gameData, callback);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
		else
		{
			throw new NotImplementedException("Nobody registered to FNetworkEvents.externalLoadMatchEvent!");
		}
	}
	#endregion
	
	#region onPlayerJoin
	/// <summary>
	/// The player object is passed through unchanged to every handler.
	/// </summary>
	public static void OnPlayerJoin(FNetPlayer player)
	{
		if(onPlayerJoin != null)
        {
            try
            {
                onPlayerJoin(player);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	public static void OnPlayerUpdated(FNetPlayer player)
	{
		if(onPlayerUpdated != null)
        {
            try
            {
                onPlayerUpdated(player);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	/// <summary>
	/// Raised in addition to onPlayerJoin; callers pick which of the two to call.
	/// </summary>
	public static void OnFirstRemotePlayerJoined(FNetPlayer player)
	{
		if(onFirstRemotePlayerJoined != null)
        {
            try
            {
                onFirstRemotePlayerJoined(player);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	#endregion
	#region onPlayerLeave
	public static void OnPlayerLeave(FNetPlayer player)
	{
		if(onPlayerLeave != null)
        {
            try
            {
                onPlayerLeave(player);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	/// <summary>
	/// Companion to onPlayerLeave for the last remote player.
	/// </summary>
	public static void OnLastRemotePlayerLeft(FNetPlayer player)
	{
		if(onLastRemotePlayerLeft != null)
        {
            try
            {
                onLastRemotePlayerLeft(player);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	#endregion
	public static void OnMatchLoadedAndReadyToStart()
	{
		if(onMatchLoadedAndReadyToStart != null)
        {
            try
            {
                onMatchLoadedAndReadyToStart();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	#region onConnected, onDisconnected
	public static void OnConnected()
	{
		if(onConnected != null)
        {
            try
            {
                onConnected();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
    /// <summary>
    /// Handlers receive the disconnection status as passed in by the caller.
    /// </summary>
    public static void OnDisconnected(FNetStatus inStatus)
	{
		if(onDisconnected != null)
        {
            try
            {
                onDisconnected(inStatus);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
	#endregion
    public static void OnNetworkTransportDisconnected()
    {
        if(onNetworkTransportDisconnected != null)
        {
            try
            {
                onNetworkTransportDisconnected();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
    
    /// <summary>
    /// Unlike most raisers here, a handler exception propagates to the replication code that called
    /// this method.
    /// </summary>
    public static void OnEntityReplicated(int replicationId, FNetSpawnEvent spawnEvent)
    {
        if(onEntityReplicated != null)
        {
            onEntityReplicated(replicationId, spawnEvent);
        }
    }

    /// <summary>
    /// Handlers get the RawBuffer itself; no exception handling surrounds the call.
    /// </summary>
    public static void OnCustomPacketReceive(RawBuffer packet)
    {
        if(onCustomPacketReceive != null)
        {
            onCustomPacketReceive(packet);
        }
    }
    #endregion
}
