/*
 * Ties a Unity GameObject to a network view id and an owning player, routes incoming RPCs and
 * events to itself or to child sub-views, and buffers received state snapshots for interpolation.
 * Awake finds the topmost FNetView among the parents and either attaches to it as a sub-view,
 * sharing its Id and owner, or registers itself with FNetwork; runtime instances then
 * auto-replicate. A sub-view is addressed by its index in the root's subViews list, which every
 * RPC and event carries as subViewId. Serialize and Unserialize handle the root's own data first,
 * then each sub-view, then the numbered delegate slots, so both ends rely on the same order.
 * Received states are kept newest-first, and Interpolate blends between them through the virtual
 * hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Networking/FNetView")]
public class FNetView : MonoBehaviour, IComparable<FNetView>
{
	/// <summary>
	/// Size of each serialization slot array, so AddSerializationDelegate accepts identifiers 0 to
	/// 31; the event handler list uses it only as its starting capacity.
	/// </summary>
	public static readonly int MaxDelegates = 32;
	
	#region Delegates
	public event Action OnNetViewRegister;
	public event Action OnNetViewUnregister;

	/// <summary>
	/// Returns the size one slot adds to SerializedLength; a positive total is what lets Serialize
	/// write anything.
	/// </summary>
	public delegate int	SerializationLengthDelegate();
	public delegate void SerializationDelegate( RawBuffer packet );
	public delegate void SyncRPCDelegate();
	public delegate void SyncEventDelegate();

	#endregion Delegates

	#region Enums

	/// <summary>
	/// HandleAutoReplication acts only when every bit of the mask it is given is also set in
	/// autoReplicationMode, so a mode of 0 turns auto-replication off.
	/// </summary>
	[Flags]
	public enum AutoReplicationMask
	{
		OnLocalInstantiate 		= 1,
		OnRemotePlayerJoined 	= 2,
		Manual = 4,
	}

	public enum SynchronizationTarget
	{
		Nothing,
		Position,
		Rotation,
		PositionAndRotation,
	}

    public enum DataTransferMode
    {
		Unreliable, // For low priority
		Reliable, // For high priority
    }

	/// <summary>
	/// Interpolate moves between these: Interpolating while playback has not passed the newest
	/// state, Extrapolating for up to maxExtrapolationDelta past the previous state, and
	/// Unresponsive after that, which makes the next call jump playback to the newest state.
	/// </summary>
	protected enum InterpolationStatus
	{
		Interpolating, Extrapolating, Unresponsive
	}

	#endregion Enums

	#region Properties

	/// <summary>
	/// Checked against the mask passed to HandleAutoReplication; resourcePath and autoReplicateID
	/// are passed on to FNetwork.RemoteInstantiateEvent.
	/// </summary>
	public AutoReplicationMask autoReplicationMode = 0;
	public int autoReplicateID = 0;
	public string resourcePath = null;
	private GameObject m_cachedGameObject = null;

	public SynchronizationTarget synchronizationTarget = SynchronizationTarget.Nothing;
	public DataTransferMode dataTransferMode = DataTransferMode.Unreliable;

	public bool networkDestroy = false;

	/// <summary>
	/// Id the view held while it had no owner, saved by the Id setter so that MakeSceneViewAgain
	/// can restore it.
	/// </summary>
	protected FNetViewID m_SceneViewId = null;

	[HideInInspector, SerializeField]
	protected FNetViewID m_Id = null;

	[System.NonSerialized]
	protected FNetPlayer m_Owner = null;

	/// <summary>
	/// The OnNetworkEvent accessors keep this list free of nulls and duplicates, and DispatchEvent
	/// calls the handlers in the order they were added.
	/// </summary>
	protected List<Action<FNetEvent>> m_OnNetworkEvent = new List<Action<FNetEvent>>(MaxDelegates);
	/// <summary>
	/// Parallel arrays indexed by delegate identifier; AddSerializationDelegate always fills all
	/// three entries of a slot together and RemoveSerializationDelegate clears all three.
	/// </summary>
	protected SerializationLengthDelegate[] m_OnSerializedLength = new SerializationLengthDelegate[ MaxDelegates ];
	protected SerializationDelegate[] m_OnSerialize = new SerializationDelegate[ MaxDelegates ];
	protected SerializationDelegate[] m_OnUnserialize = new SerializationDelegate[ MaxDelegates ];

	protected bool registered = false;
	/// <summary>
	/// Set by the SerializedLength getter, and Serialize writes nothing while it is false, so
	/// SerializedLength has to be read before each Serialize.
	/// </summary>
	protected bool needsSerialization = false;

	/// <summary>
	/// When true, Dispose restores the saved scene id instead of destroying the GameObject.
	/// </summary>
	protected bool becomeSceneViewOnDispose = false;

	/// <summary>
	/// Incremented once per Serialize or Unserialize call and reset to 0 if they wrap past
	/// int.MaxValue.
	/// </summary>
	protected int sendCounter = 0;
	protected int receiveCounter = 0;

	protected InterpolationStatus interpolationStatus;
	protected int actualStateCount;
	/// <summary>
	/// Received snapshots, newest at index 0; only the first actualStateCount entries hold data,
	/// and Unserialize creates the array on first use with maxInterpolationStatesCount entries.
	/// </summary>
	protected FNetViewState[] states;

	/// <summary>
	/// Topmost FNetView this view is attached to as a sub-view, or null when this view is a root
	/// itself.
	/// </summary>
	public FNetView rootView;
	/// <summary>
	/// A view's index in this list is its subViewId, so removing a view leaves a null hole rather
	/// than shifting the views after it.
	/// </summary>
	protected List<FNetView> subViews;
	/// <summary>
	/// Set only by AssignRootView with autoDispose; decides whether Dispose destroys a sub-view's
	/// GameObject.
	/// </summary>
	protected bool disposeOnRootViewDispose;
	protected bool beeingDestroyed;

	#endregion Properties

	protected UnityEngine.GameObject cachedGameObject
	{
		get
		{
			// Once OnDestroy has set beeingDestroyed, an empty cache is no longer filled from
			// gameObject.
			if ( m_cachedGameObject == null && !beeingDestroyed ) m_cachedGameObject = gameObject;
			return m_cachedGameObject;
		}
	}

	#region Unity specific

	/// <summary>
	/// ViewID of the transform in the network simulation.
	/// For cross-match SceneViews, the id is assigned by the network server, otherwise the transform becomes a networkview with LocalID.
	/// </summary>
	public FNetViewID Id
	{
		get
		{
			return m_Id;
		}
		// The owner is checked before m_Id changes, so only a view with no owner records its
		// current id for a later MakeSceneViewAgain.
		set
		{
			if ( IsSceneView )
			{ // save the original view id of the SceneView
				m_SceneViewId = m_Id;
			}
			if ( m_Id != null )
			{
				// Unregistering first clears Owner and removes the old id from FNetwork or from
				// the root's sub-view list.
				UnregisterView();
			}
			m_Id = value;
	
			if ( m_Id != null )
			{
				m_Id.GenerateGuidIfNone();

				ReassignOwnerFromId();

				// If FNetwork rejects the id, RegisterView allocates a new one and assigns it
				// through this same setter.
				RegisterView();
			}
			
			// Sub-views share this id object and read their owner from it again, also when the id
			// is set to null.
			UpdateSubViews();
		}
	}

	protected void ReassignOwnerFromId()
	{
		// An OwnerUid of 0 means no owner, which makes the view a scene view.
		if ( m_Id != null && m_Id.OwnerUid != 0UL )
		{
			Owner = FNetwork.PlayerByNetworkID( m_Id.OwnerUid );
		}
		else
		{
			Owner = null;
		}
	}

	protected void UpdateSubViews()
	{
		if ( HasSubViews )
		{
			for ( int i = 0; i < subViews.Count; i++ )
			{
				var view= subViews[ i ];
				if ( view != null )
				{
					// Writes m_Id directly, bypassing the Id setter, so a sub-view is never
					// registered with FNetwork on its own.
					view.m_Id = m_Id;
					view.ReassignOwnerFromId();
				}
			}
		}
	}

	public FNetPlayer Owner
	{
		get { return m_Owner; }
		protected set
		{
			Internal_SetOwner ( value );
		}
	}

	/// <summary>
	/// Writes the new owner's NetworkId, or 0 for no owner, back into the current Id so that the id
	/// and the owner stay in step; nothing else happens when the owner is unchanged or Id is null.
	/// </summary>
	public void Internal_SetOwner( FNetPlayer value )
	{
		bool	ownerChanged = (m_Owner != value);
		var prevOwner = m_Owner;
		m_Owner = value;
		if ( ownerChanged && Id != null )
		{
			if ( m_Owner == null )Id.OwnerUid = 0L;
			else                 Id.OwnerUid = m_Owner.NetworkId;

			// Only a scene-placed view (not a runtime instance) that has a saved scene id and goes
			// from no owner to an owner is restored by Dispose instead of being destroyed.
			becomeSceneViewOnDispose = !isInstance && (m_SceneViewId != null) && (Owner != null) && (prevOwner == null);
			
			OwnerChanged(prevOwner);

			UpdateSubViews();
		}
	}

	protected virtual void OwnerChanged( FNetPlayer oldOwner )
	{
	}
	
	public bool IsSceneView
	{
		get { return (Owner == null); }
	}

	public bool BelongsToServer
	{
		get { return IsSceneView || Owner.IsServer; }
	}

	public bool IsLocal
	{
		// A view with no owner counts as local only on the server.
		get { return IsSceneView? FNetwork.IsServer : Owner.IsLocal; }
	}

	public bool IsInstance
	{
		get { return isInstance; }
	}

	// safe extensions
	public static bool NetViewIsLocal( FNetView netView )
	{
		// A missing view is treated like a scene view: it is local, and it belongs to the server,
		// only when running as the server.
		return (netView == null)? FNetwork.IsServer : netView.IsLocal;
	}

	public static bool NetViewBelongsToServer( FNetView netView )
	{
		return (netView == null)? FNetwork.IsServer : netView.BelongsToServer;
	}

	public static bool NetViewIsSceneView( FNetView netView )
	{
		return (netView == null) || netView.IsSceneView;
	}

	public static FNetPlayer NetViewGetOwner ( FNetView netView )
	{
		return (netView == null)? null : netView.Owner;
	}

	public static void DebugNetViewLocality( FNetView netView )
	{
		Debug.Log( string.Format ( "FNetView locality: (netView == null): {0}, FNetView.IsServer: {1}, netView.IsSceneView: {2}, netView.Owner: {3}", (netView == null), FNetwork.IsServer, (netView != null)? netView.IsSceneView : false, NetViewGetOwner ( netView ) ) );
	}

	public bool isRegistered
	{
		get { return registered; }
	}

	protected bool isInstance
	{
		// Treats a negative Unity instance id as a runtime-created object; Awake uses this to
		// trigger OnLocalInstantiate replication.
		get { return GetInstanceID() < 0; }
	}

	public void AddSerializationDelegate( SerializationLengthDelegate serializedLength, SerializationDelegate onSerialize, SerializationDelegate onUnserialize, int delegateIdentifier = 0 )
	{
		// Unless all three delegates are given and the identifier is in 0..MaxDelegates-1, the
		// call only logs an error and leaves the slot unchanged; a valid call overwrites whatever
		// the slot held.
		if ( serializedLength != null && onSerialize != null && onUnserialize != null && 0 <= delegateIdentifier && delegateIdentifier < MaxDelegates )
		{
			m_OnSerializedLength[ delegateIdentifier ] = serializedLength;
			m_OnSerialize[ delegateIdentifier ]	= onSerialize;
			m_OnUnserialize[ delegateIdentifier ]		= onUnserialize;
		}
		else
		{
			Debug.LogError( this + "Invalid delegate registration" );
		}
	}

	public void RemoveSerializationDelegate( int delegateIdentifier = 0 )
	{
		if ( 0 <= delegateIdentifier && delegateIdentifier < MaxDelegates )
		{
			m_OnSerializedLength[ delegateIdentifier ]	= null;
			m_OnSerialize[ delegateIdentifier ]	= null;
			m_OnUnserialize[ delegateIdentifier ]		= null;
		}
	}

	public event Func<FNetPacket> OnNetworkReplicate;

	public event Action<FNetEvent> OnNetworkEvent
	{
		add
		{
        	if ( value != null && !m_OnNetworkEvent.Contains( value ) )
			{
				m_OnNetworkEvent.Add( value );
			}
		}
        remove
		{
			if ( value != null && m_OnNetworkEvent.Contains( value ) )
			{
				m_OnNetworkEvent.Remove( value );
			}
		}
	}

	/// <summary>
	/// Orders by Id and then by subViewId, so a root (-1) sorts ahead of its sub-views, which share
	/// its Id; a null other ranks below this view, and a view with a null Id ranks below any other.
	/// </summary>
	public int CompareTo( FNetView other )
	{
		if ( other == null )
		{
			return 1;
		}

		if ( Id == null )
		{
			return -1;
		}

		int result = Id.CompareTo( other.Id );
		if ( result == 0 )
		{
			result = subViewId.CompareTo( other.subViewId );
		}

		return result;
	}
	#endregion Unity Specific

	/// <summary>
	/// Lower bound for the buffer size; SetInterpolationStatesCount never goes below it, however
	/// often the buffer shrinks.
	/// </summary>
	const int	minInterpolationStatesCount	= 3;
	private int interpolationStatesCount = minInterpolationStatesCount;

	//------------
	public int  maxInterpolationStatesCount = 30;
	public float minTargetLatency			= 0.09f;
	public float timeInGoodLatencyBeforePromotion	= 0.8f;
	public float interpolationTimeAdjustSpeed = 1.5f;

	// Fill Unserialize to adjust this
	public float maxExtrapolationDelta = 0.5f;
	//------------

	//------------ Lag doll stuff
	private float artificialLatency = 0f;
	private float offsetFromBestPossibleLatency = 0f;
	
	protected float interpolationTargetLatency;
	
	private float timeSpentInGoodLatency = 0f;
	private float actualTimeAdjustment = 0f;
	
	private int outOfOrderPackets = 0;
	//------------
	
	protected float interpolationTime = 0f;
	private float extrapolationTime;
	
	private int cStateIndex, pStateIndex;

	#region Interpolation implementation

	/// <summary>
	/// The root is resolved before RegisterView so that a sub-view skips FNetwork registration, and
	/// networking state is reset before auto-replication and the NetViewAwake hook run.
	/// </summary>
	private void Awake()
	{
		RootViewCheck();

		RegisterView();

		InitializeNetworking();

		if( isInstance )
		{
			HandleAutoReplication( null, AutoReplicationMask.OnLocalInstantiate );
		}

		NetViewAwake();
	}

	protected virtual void NetViewAwake()
	{
		
	}

	/// <summary>
	/// -1 marks a root or unattached view; 0 or more is this view's index in rootView's subViews.
	/// </summary>
	protected int subViewId = -1;

	public int SubViewID
	{
		get { return subViewId; }
	}

	public bool IsSubView
	{
		get { return (subViewId >= 0) && (rootView != null); }
	}

	public bool HasSubViews
	{
		get { return SubViewsCount > 0; }
	}

	public int SubViewsCount
	{
		get { return subViews != null? subViews.Count : 0; }
	}

	protected FNetView FindTopView()
	{
		FNetView topView = null;
		// Visits every ancestor and keeps the last FNetView it finds, so the result is the view
		// closest to the top of the hierarchy, not the nearest parent.
		for ( Transform parentTransform = transform.parent; parentTransform != null; parentTransform = parentTransform.parent )
		{
			FNetView parentView = parentTransform.GetComponent<FNetView>();
			if ( parentView != null ) topView = parentView;
		}
		return topView;
	}

	protected void RootViewCheck()
	{
		if ( rootView == null || subViewId < 0 )
		{
			FNetView	topView = FindTopView();
			
			AssignRootView( topView );
			
			if ( topView != null )
			{
				if ( rootView == null || subViewId < 0 )
				{
					// Reached when a parent view exists but AssignRootView did not end with a
					// valid subViewId.
					Debug.LogWarning( string.Format( "Could not assign root view {0}", topView ), gameObject );
				}
			}
		}
	}

	public void AssignRootView( FNetView root, bool autoDispose = false )
	{
		// Redirects to the given view's own root, so every sub-view hangs off one top-level view
		// and subViewId indexes a single list.
		if ( root != null && root.IsSubView )
		{
			root = root.rootView;
		}

		if  ( (root == rootView) && (subViewId >= 0) )
		{ // no need to do anything
			return;
		}

		//store the new root
		if ( subViewId >= 0 || (root != null && root != this) ) // among other serialisation issues, serialised SubViews need to be unregistered first
		{
			UnregisterView();
		}
		rootView = root;

		// A view cannot be its own root; passing itself leaves it a root view.
		if ( rootView == this )
		{
			rootView = null;
		}

		if ( rootView != null )
		{ // register to the new root when root != null
			subViewId = rootView.RegisterSubView( this );
			if ( subViewId >= 0 )
			{ // migrate subViews from this to the new root
				if ( HasSubViews )
				{
					// Goes backwards and attaches each of this view's sub-views to the new root,
					// then clears the local list so only the top-level root holds and disposes
					// them.
					for ( int i = subViews.Count -1; i >= 0 ; i-- )
					{ // reassign views which were children to this view
						var view = subViews[ i ];
						if ( view != null )
						{
							view.AssignRootView( rootView );
						}
					}
					subViews.Clear(); // let the topmost root dispose of all subViews
				}
				// unregisterView/...
				registered = false;
				// generate new Id and put on the network
				Id = rootView.Id;
				// Set here because the false just before made the Id setter skip UnregisterView,
				// and its RegisterView skips FNetwork for a sub-view, so neither call changed the
				// flag.
				registered = true;
			}
			else
			{
				rootView = null;
				subViewId = -1;
				registered = false;

				Debug.LogError( this + " could not register to root view: " + rootView );
			}
		}
		
		// The bool cast uses Unity's object test, so a destroyed root counts as missing.
		disposeOnRootViewDispose = autoDispose && (subViewId >= 0) && ((bool)rootView);
	}

	/// <summary>
	/// Returns the existing index when the view is already listed and appends it otherwise; indices
	/// are never reused because UnregisterSubView leaves a null. The short type matches the
	/// subViewId carried in RPCs and events.
	/// </summary>
	protected short RegisterSubView( FNetView view )
	{
		if ( subViews == null ) subViews = new List<FNetView>(16);
		short result = (short)subViews.IndexOf( view );
		if ( result < 0 )
		{
			int count = subViews.Count;
			result = (short)count;
			subViews.Add( view );
		}

		return result;
	}

	protected bool UnregisterSubView( int index )
	{
		if ( HasSubViews && 0 <= index && index < subViews.Count )
		{
			// Nulls the slot rather than removing it, so the indices of later sub-views, which
			// remote RPCs and events address, stay valid.
			subViews[ index] = null;
			return true;
		}
		return false;
	}

	public void HandleAutoReplication( FNetPlayer targetPlayer, AutoReplicationMask modeMask )
	{
		// With mode OnLocalInstantiate|OnRemotePlayerJoined (3) and mask OnRemotePlayerJoined (2),
		// 3 & 2 == 2 and the view replicates; a mode of 0 never does.
		if( (autoReplicationMode & modeMask) == modeMask )
		{
			if( IsLocal || IsSceneView )
			{
				if( !string.IsNullOrEmpty( resourcePath ) )
				{
					if ( autoReplicateID < 0 )
					{
						Debug.LogError( this + " invalid replication ID < 0" );
					}

					FNetPacket packet = null;
					// With several subscribers, the packet comes from the last handler invoked, as
					// with any multicast delegate that returns a value.
					if ( OnNetworkReplicate != null )
					{
						packet = OnNetworkReplicate();
					}

					if ( packet != null )
					{
						// A null targetPlayer is reported as "All" in the debug log below.
						FNetwork.RemoteInstantiateEvent( resourcePath, cachedGameObject, transform.position, transform.rotation, autoReplicateID, targetPlayer, packet );
					}
					else
					{
						FNetwork.RemoteInstantiateEvent( resourcePath, cachedGameObject, transform.position, transform.rotation, autoReplicateID, targetPlayer );
					}

					// Set this to true to make sure this object will self-destruct when our owner leaves the room
					networkDestroy = true;

					if(Debug.isDebugBuild && FNetwork.CanSendHighPriorityData )
					{
						Debug.Log( string.Format("[Network][Debug] Auto-replicating object: {0} target: {1} view: {2}", cachedGameObject, targetPlayer != null ? targetPlayer.Name : "All", this ), cachedGameObject );
					}
				}
				else
				{
					Debug.LogError( this + " [Error] Auto-Replicate is set to true, but no resource path was specified!" );
				}
			}
		}
	}

	private void OnDestroy()
	{
		// If this object is controlled by this player, tell other players to destroy it upon our leave
		if( networkDestroy && IsLocal && !IsSceneView)
		{
			// NOTE: NEVER cache this RPC. FNetRoomConnection will detect OnNetworkDestroy RPCs and utilize it for lobby replication cleanup
			RPC( "OnNetworkDestroy", FNetRPC.CacheMethod.DontCache );
		}

		// Set before the hook and unregistration below, so cachedGameObject stops filling its
		// cache during teardown.
		beeingDestroyed = true;
		
		Internal_OnBeforeDestroy();

		UnregisterView();

		// Each sub-view is either destroyed or turned back into a scene view by its own Dispose.
		DisposeSubViews();

		// when reinstantiating, clear the events 
		m_OnNetworkEvent.Clear();

        // Empties every delegate slot so that no serialization delegate is left set once the view
        // is destroyed.
        for ( int i = 0; i < m_OnSerializedLength.Length; i++ )
        {
            m_OnSerializedLength[ i ] = null;
        }
        for ( int i = 0; i < m_OnSerialize.Length; i++ )
        {
            m_OnSerialize[ i ] = null;
        }
        for ( int i = 0; i < m_OnUnserialize.Length; i++ )
        {
            m_OnUnserialize[ i ] = null;
        }

        // netview delegates
        OnNetViewRegister = null;
        OnNetViewUnregister = null;
        OnNetworkReplicate = null;
	}

	// Received on remote clients when the actual gameobject has been destroyed
	protected void OnNetworkDestroy( FNetRPC netRpc )
	{
		// Only copies owned by another player destroy themselves; the owner's copy and scene views
		// ignore this RPC.
		if( !IsLocal && !IsSceneView )
		{
			Destroy( cachedGameObject );
		}
	}

	/// <summary>
	/// Only root views register with FNetwork, and sub-views are reached through their root. A
	/// failed registration allocates a new id and assigns it through Id, whose setter calls this
	/// method again.
	/// </summary>
	protected void RegisterView()
	{
		if ( !registered )
		{
			if ( Id != null )
			{ // this transform already has a Id
				if ( subViewId < 0 || rootView == null)
				{
					registered = FNetwork.AddNetworkView( this );
					
					// received a duplicate ID, ask server for new one
					if ( !registered )
					{
						Id = FNetwork.AllocateViewID ();
					}
					else if ( OnNetViewRegister != null )
					{
						OnNetViewRegister();
					}
				}
			}
			else
			{ // no ID. try to acquire one from the server
				Debug.LogWarning (this + " Id was not assigned.", gameObject);
				// With no id at all, assigning the allocated one through the Id setter performs
				// the registration.
				Id = FNetwork.AllocateViewID ();
			}
		}
	}

	protected void UnregisterView()
	{
		if ( registered )
		{
			// A sub-view only frees its slot in the root's list and forgets its root, because only
			// root views are known to FNetwork.
			if ( subViewId >= 0 )
			{
				if ( rootView )
				{
					rootView.UnregisterSubView( subViewId );
				}
				registered = false; // so that the Id can be safely reassigned

				rootView = null;
				subViewId = -1;
				disposeOnRootViewDispose = false;
			}
			else
			{
				FNetwork.RemoveNetworkView( this );
				registered = false;
			}

			// Clearing the owner also writes OwnerUid 0 into the current Id, because the Id setter
			// has not replaced m_Id yet.
			Owner = null;

			if ( OnNetViewUnregister != null )
			{
				OnNetViewUnregister();
			}
		}
	}

	/// <summary>
	/// Reassigns <see cref="Id"/> to local player and replicates to all other players as well
	/// </summary>
	public void AssignToLocalPlayer()
	{
		AssignToPlayer( FNetwork.LocalPlayer );
	}

	/// <summary>
	/// Reassigns <see cref="Id"/> to 'player' and replicates this change to every other player
	/// </summary>
	/// <param name="player">New owner.</param>
	public void AssignToPlayer( FNetPlayer player )
	{
		// The RPC goes out before the local Id changes, so it is addressed with the old id that
		// remote copies still know; it is not cached.
		FNetViewID	newID = FNetwork.AllocateViewID( player );
		RPC( "NetViewIDChanged", FNetRPC.CacheMethod.DontCache, newID );
		Id = newID;
	}

	/// <summary>
	/// Receiver of the NetViewIDChanged RPC, reached by name through DispatchRPC; a null argument
	/// is ignored.
	/// </summary>
	private void NetViewIDChanged( FNetRPC netRpc )
	{
		FNetViewID	id = netRpc.GetArg<FNetViewID>( 0 );
		if ( id != null )
		{
			Id = id;
		}
	}

	/// <summary>
	/// Restores the saved id locally and on remote copies; the owner is then read from that id by
	/// ReassignOwnerFromId.
	/// </summary>
	protected void MakeSceneViewAgain()
	{
		if ( m_SceneViewId != null )
		{
			RPC( "NetViewIDChanged", FNetRPC.CacheMethod.DontCache, m_SceneViewId );
			Id = m_SceneViewId;
		}
	}

	/// <summary>
	/// Destroys the gameobject if <see cref="Owner"/> != null, <see cref="becomeSceneViewOnDispose"/> = false
	/// and <see cref="disposeOnRootViewDispose"/> = true or <see cref="subViewId"/> &lt; 0 or <see cref="rootView"/> == null.
	/// </summary>
	public void Dispose()
	{
		// A root view, or a sub-view attached with autoDispose, destroys its GameObject; a
		// sub-view attached without autoDispose stays alive when its root disposes it.
		if ( becomeSceneViewOnDispose )
		{
			MakeSceneViewAgain();
		}
		else if ( disposeOnRootViewDispose || (subViewId < 0) || (rootView == null) )
		{
			Destroy( gameObject );
		}
	}

	protected void DisposeSubViews()
	{
		if ( HasSubViews )
		{
			// Goes backwards over the list and drops it afterwards, so entries already handled are
			// never visited again.
			for ( int i = subViews.Count -1; i >= 0 ; i-- )
			{
				if ( subViews[ i ] != null )subViews[ i ].Dispose();
			}
			subViews = null;
		}
	}

	protected virtual void Internal_OnBeforeDestroy() { }
	#endregion Networking implementation

	#region External interface

	/// <summary>
    /// Performs an RPC with cacheMethod = FNetRPC.CacheMethod.Cache
    /// </summary>
	public bool RPC( string method, params object[] args )
	{
		return RPC( method, FNetRPC.CacheMethod.Cache, args );
	}

	/// <summary>
	/// Returns false and sends nothing when FNetwork cannot send; the message carries Id plus
	/// subViewId so that the receiving root can route it in ProcessRPC. The final false selects
	/// normal rather than high priority.
	/// </summary>
	public bool RPC( string method, FNetRPC.CacheMethod cacheMethod, params object[] args )
	{
		if ( FNetwork.CanSendData )
		{
			FNetwork.Internal_SendRPC( new FNetRPC
			{
				ViewId = Id,
				subViewId = (short)subViewId,
				Method = method,
				cacheMethod = (int)cacheMethod,
				UserArgs = args
			}, false );
			return true;
		}
		return false;
	}

	public bool HighPriortiyRPC( string method, FNetRPC.CacheMethod cacheMethod, params object[] args )
	{
		if ( FNetwork.CanSendHighPriorityData )
		{
			FNetwork.Internal_SendRPC( new FNetRPC
			{
				ViewId = Id,
				subViewId = (short)subViewId,
				Method = method,
				cacheMethod = (int)cacheMethod,
				UserArgs = args
			}, true );
			return true;
		}
		return false;
	}

	public IEnumerator SyncRPC( SyncRPCDelegate syncDelegate, string method, params object[] args )
	{
		FNetRPC.CacheMethod	method1 = FNetRPC.CacheMethod.Cache;
		return SyncRPC( syncDelegate, method, method1, args );
	}

	/// <summary>
	/// Coroutine that, after a successful send, waits about half the average ping in unscaled time
	/// and then calls syncDelegate. With AveragePing 0.2 it yields until 0.1 s has passed. If the
	/// send fails, the delegate is never called.
	/// </summary>
	public IEnumerator SyncRPC( SyncRPCDelegate syncDelegate, string method, FNetRPC.CacheMethod cacheMethod, params object[] args )
	{
		if ( RPC( method, cacheMethod, args ) )
		{
			float avgPing = FNetwork.AveragePing * 0.5f; //Half the ping is roughly how fast this message will get there
			
			while ( avgPing > 0 )
			{
				yield return null;
				avgPing -= Time.unscaledDeltaTime;
			}
			
			syncDelegate();
		}
		yield break;
	}

	/// <summary>
	/// A negative subViewId targets this view; any other value picks that index in this root's
	/// list, and an error is logged for an index out of range or for a removed entry.
	/// </summary>
	internal void ProcessRPC( FNetRPC netRpc )
	{
		if ( netRpc.subViewId < 0 )
		{
			DispatchRPC( netRpc );
		}
		else
		{
			int subId = netRpc.subViewId;
			if ( HasSubViews && 0 <= subId && subId < subViews.Count )
			{
				FNetView view = subViews[ subId ];
				if ( view != null )
				{
					view.DispatchRPC( netRpc );
				}
				else
				{
					Debug.LogError( string.Format( "{0} could not dispatch RPC '{1}' to NULL subView {2}", this, netRpc.Method, subId ), gameObject );
				}
			}
			else
			{
				Debug.LogError( string.Format( "{0} could not dispatch RPC '{1}' to subView {2}", this, netRpc.Method, subId ), gameObject );
			}
		}
	}

	// MUST be private to prevent users from sending events on the current object as usual SendMessage
	private void DispatchRPC( FNetRPC netRpc )
	{
    	// Send to all
		if ( !cachedGameObject.activeInHierarchy )
		{
			Debug.LogError( "Cannot send rpc '" + netRpc.Method + "' to inactive object", cachedGameObject );
		}

    	// RequireReceiver makes Unity log an error when no component on the object has a method
    	// with the RPC's name; the handler receives the whole FNetRPC.
    	cachedGameObject.SendMessage( netRpc.Method, netRpc, SendMessageOptions.RequireReceiver );
	}
	
	//
	// ! All data here, both the serialized buffers and the arguments MUST be large enough to survive Time.timeScale = 0
	//

	public bool Event( int method, params FNetPacket[] args )
	{
		// Without a group, events are sent with method group 255.
		return Event( (byte) 255, method, args );
	}

	public bool Event( byte methodGroup, int method, params FNetPacket[] args )
	{
		if ( FNetwork.CanSendData )
		{
			// Events are addressed by Id.guid, so Id must be set before sending or this line
			// throws.
			FNetwork.Internal_SendEvent( new FNetEvent
			{
				ViewId = Id.guid,
				subViewId = (short)subViewId,
				MethodGroup = methodGroup,
				Method = method,
				Args = args
			}, false );
			return true;
		}
		return false;
	}

	public bool HighPriorityEvent( byte methodGroup, int method, params FNetPacket[] args )
	{
		if ( FNetwork.CanSendHighPriorityData )
		{
			FNetwork.Internal_SendEvent( new FNetEvent
			{
				ViewId = Id.guid,
				subViewId = (short)subViewId,
				MethodGroup = methodGroup,
				Method = method,
				Args = args
			}, true );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same wait as SyncRPC, half of AveragePing in unscaled time, but it sends through Event.
	/// </summary>
	public IEnumerator SyncEvent( SyncEventDelegate syncDelegate, byte methodGroup, int method, params FNetPacket[] args )
	{
		if ( Event( methodGroup, method, args ) )
		{
			float avgPing = FNetwork.AveragePing * 0.5f; //Half the ping is roughly how fast this message will get there
			
			while ( avgPing > 0 )
			{
				yield return null;
				avgPing -= Time.unscaledDeltaTime;
			}
			
			syncDelegate();
		}
		yield break;
	}

	internal void ProcessEvent( FNetEvent netEvent )
	{
		if ( netEvent.subViewId < 0 )
		{
			DispatchEvent( netEvent );
		}
		else
		{
			int subId = netEvent.subViewId;
			if ( HasSubViews && 0 <= subId && subId < subViews.Count )
			{
				FNetView view = subViews[ subId ];
				if ( view != null )
				{
					view.DispatchEvent( netEvent );
				}
				else
				{
					Debug.LogError( string.Format( "{0} could not dispatch Event '{1}' to NULL subView {2}", this, netEvent.Method, subId ) );
				}
			}
			else
			{
				Debug.LogError( string.Format( "{0} could not dispatch Event '{1}' to subView {2}", this, netEvent.Method, subId ) );
			}
		}
	}

	private void DispatchEvent( FNetEvent netEvent )
	{
		// The count is read once, so handlers added during dispatch are not called in this pass.
		for ( int i = 0, count = m_OnNetworkEvent.Count; i < count; i++ )
		{
			m_OnNetworkEvent[i]( netEvent );
		}
	}

	protected virtual void InitializeNetworking()
	{
		// Clamps the current count into the allowed range and drops the stored states, so the next
		// Unserialize rebuilds the buffer.
		SetInterpolationStatesCount ( interpolationStatesCount );
		states           = null;
		actualStateCount = 0;
		sendCounter      = 0;
		receiveCounter   = 0;
	}

	/// <summary>
	/// Sums this view's own size, each live sub-view's SerializedLength and every filled slot; for
	/// example 12 own bytes, one sub-view of 8 and one slot of 4 give 24. As a side effect it sets
	/// needsSerialization on this view and on each sub-view, which Serialize depends on.
	/// </summary>
	public int SerializedLength
	{
		get
		{
			if ( Id == null )
			{
				needsSerialization = false;
				return 0;
			}

			int serializedLength = Internal_SerializedLength();

			int count = 0;
			if ( HasSubViews )
			{
				count = subViews.Count;
				for ( int i = 0; i < count; i++ )
				{
					if ( subViews[ i ] != null )serializedLength += subViews[ i ].SerializedLength;
				}
			}

			// more delegates
			count	= m_OnSerializedLength.Length;
			for ( int i = 0; i < count; i++ )
			{
				if ( m_OnSerializedLength[ i ] != null ) serializedLength += m_OnSerializedLength[ i ]();
			}

			needsSerialization	= serializedLength > 0;

			return serializedLength;
		}
	}


	/// <summary>
	/// Writes own data, then sub-views by index, then slots by identifier, the same order
	/// Unserialize reads in; always returns true, even when nothing was written.
	/// </summary>
	public bool Serialize( RawBuffer intoStream )
	{

		if ( !needsSerialization )
		{
			return true;
		}

		Internal_Serialize ( intoStream );
		
		int count = 0;
		if ( HasSubViews )
		{
			count = subViews.Count;
			for ( int i = 0; i < count; i++ )
			{
				if ( subViews[ i ] != null ) subViews[ i ].Serialize( intoStream );
			}
		}

		// more delegates
		count	= m_OnSerialize.Length;
		for ( int i = 0; i < count; i++ )
		{
			if ( m_OnSerialize[ i ] != null ) m_OnSerialize[ i ]( intoStream );
		}
		
		sendCounter++;
		
		if (sendCounter < 0)
			sendCounter = 0;
		
		return true;
	}

	/// <summary>
	/// With the minimum of 3 and a maximum of 30, asking for 1 gives 3 and asking for 40 gives 30;
	/// actualStateCount is reduced if needed so it never exceeds the buffer in use.
	/// </summary>
	protected void SetInterpolationStatesCount( int newStateCount )
	{
		interpolationStatesCount = Mathf.Clamp(newStateCount, minInterpolationStatesCount, maxInterpolationStatesCount);
		if (actualStateCount > interpolationStatesCount)
		{
			actualStateCount = interpolationStatesCount;
		}
	}

	private int interpolationTarget
	{
		// Index of the state playback aims to sit at; with 6 states it is 3, so
		// ComputeInterpolatonTimeAdjustment steers playback toward the fourth-newest state.
		get { return interpolationStatesCount / 2; }
	}

	public bool Unserialize( RawBuffer fromStream, float timeStamp )
	{
		receiveCounter++;

		if( receiveCounter < 0 )
		{
			receiveCounter = 0;
		}

		if( interpolationStatesCount > 0 )
		{
			bool outOfOrder = false;

			if( states == null || states.Length == 0)
			{
				states = CreateStateArray( maxInterpolationStatesCount );
			}

			if( actualStateCount > 0 )
			{
				// A packet stamped earlier than the newest stored state is counted as out of
				// order, and its own data is skipped instead of stored.
				outOfOrder = states[ 0 ].time > timeStamp;
				if ( outOfOrder )
				{
					outOfOrderPackets++;
				}

				if ( !outOfOrder )
				{
					// Shifts the buffer one step older and moves the last slot's object to index 0
					// to be overwritten, so state objects are reused instead of allocated; with 3
					// states [A,B,C] becomes [C,A,B].
					int indexTemp	= interpolationStatesCount - 1;
					FNetViewState  stateTemp = states[ indexTemp ];
					for ( int i = indexTemp; i > 0; i-- )
					{
						states[ i ] = states[ i - 1 ];
					}
					states[ 0 ] = stateTemp;
				}
			}

			if ( !outOfOrder )
			{
				if ( states[ 0 ] == null )
				{
					states[ 0 ] = AllocNetviewState ();
				}
				FNetViewState cState = states[ 0 ];

				cState.time = timeStamp;

				ReadNetworkState( fromStream, cState );

				if ( actualStateCount == 0 )
				{
					SetFirstNetworkState ( cState );
				}

				// Playback time starts at this packet's stamp when the buffer is one state short
				// of interpolationTarget; with a target of 3 that is the third packet.
				if ( actualStateCount == interpolationTarget - 1 )
				{
					interpolationTime = timeStamp;
				}

				if ( actualStateCount >= interpolationTarget )
				{
					artificialLatency = timeStamp - interpolationTime;
					if ( actualStateCount >= 1 )
					{
						offsetFromBestPossibleLatency = states[ 1 ].time - interpolationTime;
					}
				}

				if ( actualStateCount < interpolationStatesCount )
				{
					actualStateCount ++;
				}
			}
			else
			{
				// Skips only this view's own bytes; sub-views and delegate slots below still read
				// their own data from the stream.
				fromStream.StreamPosition += Internal_SerializedLength();
			}
		}

		int count = 0;
		if ( HasSubViews )
		{
			count = subViews.Count;
			for ( int i = 0; i < count; i++ )
			{
				if ( subViews[ i ] != null ) subViews[ i ].Unserialize( fromStream, timeStamp );
			}
		}
		
		// more delegates
		count	= m_OnUnserialize.Length;
		for ( int i = 0; i < count; i++ )
		{
			if ( m_OnUnserialize[ i ] != null )  m_OnUnserialize[ i ]( fromStream );
		}

		return true;
	}

	#endregion External interface

	// this is used for serialization
	protected virtual FNetViewState AllocNetviewState()
	{
		return new FNetViewState();
	}

	protected virtual FNetViewState[] CreateStateArray( int size )
	{
		return new FNetViewState [ size ];
	}

	/// <summary>
	/// Subclasses override these hooks for their own state type and byte layout;
	/// Internal_SerializedLength must equal what Internal_Serialize writes and ReadNetworkState
	/// reads, because out-of-order packets are skipped by exactly that length.
	/// </summary>
	protected virtual int Internal_SerializedLength()
	{
		return 0;
	}

	protected virtual void Internal_Serialize( RawBuffer intoStream )
	{
		
	}

	protected virtual void ReadNetworkState(RawBuffer stream, FNetViewState cstate)
	{

	}

	protected virtual void SetFirstNetworkState(FNetViewState cstate)
	{
		
	}

	protected virtual void InterpolateNetworkStates(FNetViewState pstate, FNetViewState cstate, float lerpConstant)
	{
		
	}

	protected virtual void ExtrapolateNetworkStates(FNetViewState pstate, FNetViewState cstate, float lerpConstant)
	{
		
	}

	/// <summary>
	/// Nudges playback toward the target state's time: with the target 0.1 s ahead, a speed of 1.5
	/// and a 0.016 s frame, interpolationTime moves on an extra 0.0024 s. Staying within
	/// minTargetLatency for timeInGoodLatencyBeforePromotion seconds shrinks the buffer by 2
	/// states, which lowers latency.
	/// </summary>
	private void ComputeInterpolatonTimeAdjustment()
	{
		interpolationTargetLatency = states[ interpolationTarget ].time - interpolationTime;
		actualTimeAdjustment = interpolationTargetLatency * interpolationTimeAdjustSpeed * Time.deltaTime;

		if( Mathf.Abs( interpolationTargetLatency ) < minTargetLatency )
		{
			timeSpentInGoodLatency += Time.deltaTime;

			if( timeSpentInGoodLatency >= timeInGoodLatencyBeforePromotion )
			{
				timeSpentInGoodLatency = 0;

				SetInterpolationStatesCount ( interpolationStatesCount - 2 );
			}
		}
		else
		{
			timeSpentInGoodLatency = 0;
		}
	}

	protected void Interpolate()
	{
		// Until the buffer holds interpolationTarget + 1 states, this call only advances
		// interpolationTime.
		interpolationTime += Time.deltaTime;

		if (actualStateCount >= interpolationTarget + 1)
		{
			int i = 0;
			float deltaTime = 0.0f;
			float lerpConstant = 0.0f;

			FNetViewState cstate = states[ 0 ];
			cStateIndex = 0;

			float targetTime = cstate.time;

			bool timeReached = targetTime >= interpolationTime;

			// If the smallest time is overdue, a new lag compensation delta need to be found
			if (!timeReached && interpolationStatus == InterpolationStatus.Unresponsive)
			{
				interpolationTime = states[ 0 ].time;
				timeReached = true;
			}

			if( timeReached )
			{
				interpolationStatus = InterpolationStatus.Interpolating;
				ComputeInterpolatonTimeAdjustment();
				interpolationTime += actualTimeAdjustment;

				// Walks from newer to older states until it finds one at or before
				// interpolationTime, or reaches the oldest state in use, then blends that state
				// with the one just newer; with times 1.0 and 0.9 and interpolationTime 0.95,
				// lerpConstant is 0.5.
				for( i = 1; i < actualStateCount; i++ )
				{
					if ( states[ i ].time > interpolationTime && i < actualStateCount - 1)
					{
						// Keep seeking
						cstate = states[ i ];
						cStateIndex = i;
					}
					else
					{
						FNetViewState	pstate	= states[ i ];
						pStateIndex				= i;
						deltaTime				= cstate.time - pstate.time;
						if( deltaTime > 0 )
						{
							lerpConstant = ( interpolationTime - pstate.time )/deltaTime;

							InterpolateNetworkStates(pstate, cstate, lerpConstant);
						}
						break;
					}
				}
			}
			else
			{
				// Falling behind right after interpolating grows the buffer by 2 states, which
				// adds latency to absorb late packets.
				if ( interpolationStatus == InterpolationStatus.Interpolating )
				{
					// Add extra states for late clients
					extrapolationTime = interpolationTime;
					SetInterpolationStatesCount( interpolationStatesCount + 2 );
				}
				if (maxExtrapolationDelta > 0)
				{
					float extrapolate = 0;

					cstate = states[ 0 ];
					cStateIndex   = 0;

					FNetViewState  pstate = states[ 1 ];
					pStateIndex   = 1;

					if ( cstate != null && pstate != null)
					{
						// Measured from the older state, so lerpConstant exceeds 1: states at 0.9
						// and 1.0 with interpolationTime 1.05 give 0.15 / 0.1 = 1.5, which is
						// within the default 0.5 s limit.
						extrapolate = interpolationTime - pstate.time;
						if ( extrapolate < maxExtrapolationDelta )
						{
							interpolationStatus = InterpolationStatus.Extrapolating;
							deltaTime = cstate.time - pstate.time;
							if( deltaTime > 0 )
							{
								lerpConstant = ( extrapolate ) / deltaTime;

								ExtrapolateNetworkStates(pstate, cstate, lerpConstant);
							}
						}
						else
						{
							interpolationStatus = InterpolationStatus.Unresponsive;
						}
					}
					else
					{
						interpolationStatus = InterpolationStatus.Unresponsive;
					}
				}
				else
				{
					interpolationStatus = InterpolationStatus.Unresponsive;
				}
			}
		}
	}

	public override string ToString()
	{
		return string.Format ( "[FNetView: {0}, Id={1}, Owner={2}, IsSceneView={3}, BelongsToServer={4}, IsLocal={5}]", name, (Id != null)? Id.guid.ToString() : "(null)", (Owner != null)? Owner.Name : "(null)", IsSceneView, BelongsToServer, IsLocal );
	}
}
