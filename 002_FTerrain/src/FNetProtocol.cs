/*
 * Base for network transports, with at most one static active transport at a time. An instance
 * becomes active in Awake, or lazily when ActiveTransport is read, if the running platform is in
 * its supportedPlatforms. Activation runs Constructor and registers events before publishing the
 * instance. Destroying the active instance deregisters events, clears it and then runs Destructor.
 * Derived transports hand received packets to FNetwork through the static receive methods.
 */
using UnityEngine;
using System;

public abstract class FNetProtocol : MonoBehaviour
{
    
    static  FNetProtocol m_ActiveTransport;
    /// <summary>
    /// Set while the active transport is torn down so ActiveTransport does not start a scene search
    /// then; cleared when another instance activates.
    /// </summary>
    static  bool         s_destroying;
    /// <summary>
    /// Remembers a search that found no usable transport, so later reads return null without
    /// searching again until some instance activates itself in Awake.
    /// </summary>
    private static bool  noActiveNetworkTransportsAvailable = false;

    public  RuntimePlatform[] supportedPlatforms;
    /// <summary>
    /// Keeps Internal_RegisterEvents and Internal_DeregisterEvents from running twice in a row for
    /// the same instance.
    /// </summary>
    private bool              eventsRegistered = false;

    protected abstract void Constructor();

    protected abstract void Destructor();

    protected abstract void Internal_RegisterEvents();

    protected abstract void Internal_DeregisterEvents();

    public abstract float AveragePing { get; }

    public abstract bool OverridesServerRole { get; }
    public abstract bool IsConnected { get; }

    /// <summary>
    /// True when this end of the connection hosts it; peer-to-peer transports have no host end.
    /// </summary>
    public virtual bool IsServer { get { return false; } }

    public abstract void NetworkDisconnect();

    public abstract void NetworkReliableSend(RawBuffer packet);

    public abstract void NetworkUnreliableSend(RawBuffer packet);
    
    public static FNetProtocol ActiveTransport
    {
        get
        {
            if(!s_destroying && !noActiveNetworkTransportsAvailable && m_ActiveTransport == null)
            {
                // The first found instance that accepts becomes the transport and ends the loop.
                FNetProtocol[] np = FindObjectsOfType<FNetProtocol>();
                noActiveNetworkTransportsAvailable = true;
                for(int i = 0; i < np.Length; i++)
                    if(np[i].BecomeActiveNetworkTransport())
                    {
                        noActiveNetworkTransportsAvailable = false;
                        break;
                    }
            }
            return m_ActiveTransport;
        }
    }

    bool BecomeActiveNetworkTransport()
    {
        // Only the first qualifying instance wins; later ones return false and stay inactive.
        if( m_ActiveTransport == null && Array.IndexOf(supportedPlatforms, Application.platform) >= 0)
        {
            s_destroying = false;
            noActiveNetworkTransportsAvailable = false;
            Constructor(); 
            RegisterEvents();
            m_ActiveTransport = this;
            Debug.Log(String.Format("Active Network Transport for Runtime Platform '<b>{0}</b>' will be '<b>{1}</b>'", 
                Application.platform, 
                m_ActiveTransport));
        }
        return (m_ActiveTransport == this);
    }

    void Awake()
    {
        BecomeActiveNetworkTransport();
    }

    void OnDestroy()
    {
        if(m_ActiveTransport == this)
        {
            s_destroying = true;
            DeregisterEvents();
            m_ActiveTransport = null;
            Destructor(); 
        }
    }

    /// <summary>
    /// Runs the setup steps again without changing which instance is active; Deinitialize is its
    /// counterpart.
    /// </summary>
    public void Initialize()
    {
        Constructor(); 
        RegisterEvents();
    }

    public void Deinitialize()
    {
        DeregisterEvents();
        Destructor(); 
    }

    void RegisterEvents()
    {
        if(!eventsRegistered)
        {
            Internal_RegisterEvents();
            eventsRegistered = true;
        }
    }

    void DeregisterEvents()
    {
        if(eventsRegistered)
        {
            Internal_DeregisterEvents();
            eventsRegistered = false;
        }
    }

    protected virtual void OnNetworkDisconnected()
    {
        // generic handler
        FNetwork.OnNetworkTransportDisconnected();
    }
    

    #region
    //---------------------------------------
    //
    // generic handling of network events
    //

    public static void NetworkReliableRecv(RawBuffer packet)
    {
        FNetwork.ReliableRecv(packet);
    }

    public static void NetworkUnreliableRecv(RawBuffer packet)
    {
        FNetwork.UnreliableRecv(packet);
    }

    #endregion
}
