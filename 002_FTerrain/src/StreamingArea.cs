/*
 * Keeps a registry of every enabled streaming area and decides which areas load fully, load at low
 * resolution or unload, based on which area a camera-layer object last entered. Entering an area's
 * collider makes it the main area. That resets every registered area's target to Unloaded, then
 * sets the main area to Loaded and its depth-list neighbours to Loaded or Preloaded, and schedules
 * updates for the areas whose target changed. Each update is debounced for 0.25 seconds of frame
 * time and then starts a coroutine that drives the lightmap, LOD group and generic object
 * enumerators in sequence, firing the load and unload events around them. Neighbour links are kept
 * two-way on request and flattened into a depth list up to preloadDepth hops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using FExtensions;

[AddComponentMenu("Streaming/Streaming Area")]
[DisallowMultipleComponent]
public class StreamingArea : MonoBehaviour
{
	#region STATIC MANAGEMENT

	/// <summary>
	/// Changed only through SetMainArea, except that OnDestroy clears it directly when the main
	/// area is destroyed.
	/// </summary>
	public static StreamingArea mainArea = null;
	/// <summary>
	/// Holds the value mainArea had before the last change made by SetMainArea.
	/// </summary>
	public static StreamingArea previousArea = null;
	/// <summary>
	/// Every enabled area is added in OnEnable and removed in OnDisable, so list order is
	/// registration order and the Find methods return the first match in that order.
	/// </summary>
	public static List<StreamingArea> AvailableStreamingAreas = new List<StreamingArea>(256);// Just for optimisation

	public static readonly Color selectedColor = new Color(0, 1, 0, 0.5f);

	public static readonly Color lightmapAreaColor = new Color(1, 0.8f, 0.5f, 0);
	public static readonly Color depthColorSingle = new Color(1, 1, 1, 0.5f);
	public static readonly Color depthColorCoupled = new Color(0, 0.5f, 1, 0.5f);
	public static readonly Color connectionColor = new Color(1, 0, 0, 0.5f);
	public static readonly Color preloadedColor = new Color(1, 1, 0, 0.2f);
	public static readonly Color loadedColor = new Color(1, 0, 1, 0.2f);
	public bool isMainArea { get { return mainArea == this; } }
	public bool isPreloaded { get { return state == State.Preloaded; } }
	public bool isLoaded { get { return state == State.Loaded; } }
	/// <summary>
	/// True for any state that is, or is heading towards, Preloaded or Loaded; false for Unloaded,
	/// UnloadingHighRes and Unloading.
	/// </summary>
	public bool hasActiveContent { get { return (state == State.Loaded || state == State.Loading || state == State.Preloaded || state == State.Preloading); } }
	/// <summary>
	/// Stays false while external code holds the high-res counter above zero, even after LoadAsync
	/// has set the state to Loaded.
	/// </summary>
	public bool hasLoadedContent { get { return isLoaded && !(objectsToLoadHighRes > 0); } }
	/// <summary>
	/// A linear search; returns -1 once the area is disabled and unregistered.
	/// </summary>
	public int Index { get { return AvailableStreamingAreas.IndexOf(this); } }

	/// <summary>
	/// Subscribed in SetMainArea; with a null new area, SetMainArea only moves the old main area
	/// into previousArea and skips all load logic.
	/// </summary>
	private static void OnSceneReset()
	{// resets the references to let them clean
		SetMainArea(null);
	}

	/// <summary>
	/// Only writes targets and starts no transition; areas locked by a portal ignore the call.
	/// </summary>
	private static void SetAllAreasUnloadState()
	{
		if (AvailableStreamingAreas != null)
		{
			for (int i = 0; i < AvailableStreamingAreas.Count; i++)
			{
				StreamingArea sa = AvailableStreamingAreas[i];
				if (sa)
				{
					sa.SetTargetState(State.Unloaded);
				}
			}
		}
	}


	/// <summary>
	/// Only areas whose target changed since their last RealUpdateState are scheduled; each of them
	/// still waits out the debounce delay.
	/// </summary>
	private static void UpdateAllPendingAreas()
	{
		if (AvailableStreamingAreas != null)
		{
			for (int i = 0; i < AvailableStreamingAreas.Count; i++)
			{
				StreamingArea sa = AvailableStreamingAreas[i];
				if (sa && sa.pendingStateUpdate)
				{
					sa.UpdateState();
				}
			}
		}
	}

	public static event System.Action onMainAreaChanged = null;
	/// <summary>
	/// The order matters: all targets go to Unloaded first, then the main area and its depth list
	/// overwrite theirs. An area that stays loaded goes Loaded to Unloaded to Loaded, so it is
	/// flagged pending, but RealUpdateState then finds state equal to target and does nothing.
	/// Setting null clears the main area without touching any area's target.
	/// </summary>
	public static void SetMainArea(StreamingArea newMainArea)
	{
		if (mainArea != newMainArea)
		{
			// Removing before adding keeps the handler subscribed once, however often the main
			// area returns to null and is set again.
			if (mainArea == null)
			{
				GameController.onSceneReset -= OnSceneReset;
				GameController.onSceneReset += OnSceneReset;
			}

			previousArea = mainArea;
			mainArea = newMainArea;

			if (mainArea != null)
			{
				mainArea.HandleLMAProbes();
				SetAllAreasUnloadState();
				mainArea.DeepSetLoadStates();
				UpdateAllPendingAreas();

				if (onMainAreaChanged != null)
				{
					// A throwing handler is logged so it cannot abort the caller, such as
					// ProcessColliderEnter.
					try
					{
						onMainAreaChanged();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}

	protected static void RegisterStreamingArea(StreamingArea area)
	{
		AvailableStreamingAreas.Add(area);
	}

	protected static void UnregisterStreamingArea(StreamingArea area)
	{
		AvailableStreamingAreas.Remove(area);
	}

	/// <summary>
	/// The match uses culture-sensitive string.CompareTo equality on the GameObject name; a null or
	/// empty name returns null without searching.
	/// </summary>
	public static StreamingArea FindByName(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;

		StreamingArea sa = AvailableStreamingAreas.Find(aa => (aa != null && aa.gameObject != null && aa.gameObject.name.CompareTo(name) == 0));
		return sa;
	}

	/// <summary>
	/// Where areas overlap, the earliest registered area containing the point wins.
	/// </summary>
	public static StreamingArea FindByPosition(Vector3 worldPosition)
	{
		StreamingArea sa = AvailableStreamingAreas.Find(aa => (aa != null && aa.PositionInsideArea(worldPosition)));
		return sa;
	}

	/// <summary>
	/// Costly because every area collects the object's child renderers again in
	/// GameObjectInsideArea.
	/// </summary>
	public static StreamingArea SlowFindByGameObject(GameObject gameObject)
	{
		StreamingArea sa = AvailableStreamingAreas.Find(aa => (aa != null && aa.GameObjectInsideArea(gameObject)));
		return sa;
	}

	/// <summary>
	/// Returns 0 outside play mode, where no area is loaded at runtime.
	/// </summary>
	public static int ActiveStreamingAreasCount()
	{
		if (!Application.isPlaying)
		{
			return 0;
		}

		int count = 0;
		for (int i = 0; i < AvailableStreamingAreas.Count; i++)
		{
			if (AvailableStreamingAreas[i].hasActiveContent)
				count++;
		}
		return count;
	}

	public static int LoadedStreamingAreasCount()
	{
		if (!Application.isPlaying)
		{
			return 0;
		}

		int count = 0;
		for (int i = 0; i < AvailableStreamingAreas.Count; i++)
		{
			if (AvailableStreamingAreas[i].hasLoadedContent)
				count++;
		}
		return count;
	}

	#endregion

	#region STREAMING LOGIC

	/// <summary>
	/// cameraLayer is resolved in Awake; ENTERED_MESSAGE is sent with SendMessage when a collider
	/// enters the area.
	/// </summary>
	public const string layerName = "StreamingArea";
	public const string cameraLayer = "Camera";
	public const string ENTERED_MESSAGE = "OnEnterStreamingArea";

	/// <summary>
	/// Forward path: Unloaded, Preloading, Preloaded, Loading, Loaded. UnloadingHighRes returns to
	/// Preloaded and Unloading returns to Unloaded. Only Unloaded, Preloaded and Loaded are
	/// accepted as targets.
	/// </summary>
	public enum State { Unloaded, Preloading, Preloaded, Loading, Loaded, UnloadingHighRes, Unloading }


	/// <summary>
	/// Direct neighbour links; AddNeighbor and DeleteNeighbor keep them mutual when asked to.
	/// </summary>
	[HideInInspector]
	public List<Neighbour> neighbours = new List<Neighbour>();

	/// <summary>
	/// Rebuilt by BuildDepthList from neighbours; it never contains this area itself.
	/// </summary>
	[HideInInspector]
	public List<Neighbour> neighbourDepthList = new List<Neighbour>();

	const int constPreloadDepth = 1;
	const float constUnloadTime = 1.00f;
	const float constUpdateStateDelay = 0.25f;

	/// <summary>
	/// Stays -1 until Awake, and NameToLayer also returns -1 for a missing layer, which no
	/// GameObject layer can equal.
	/// </summary>
	protected int cameraLayerValue = -1;
	protected State state = State.Unloaded;

	public float windVolume = 1;

	public int preloadDepth = constPreloadDepth;

	public float unloadTime = constUnloadTime;

	public State targetState = State.Unloaded;

	/// <summary>
	/// Set when the target changes and cleared at the start of RealUpdateState;
	/// UpdateAllPendingAreas reads it.
	/// </summary>
	protected bool pendingStateUpdate = false;

	/// <summary>
	/// While set, SetTargetState ignores every call, so an area entered through a portal keeps its
	/// Loaded target across main-area changes.
	/// </summary>
	protected bool lockTargetState = false;

	/// <summary>
	/// Reset to zero at the start of each LoadAsync and adjusted only by the public Increment and
	/// Decrement methods.
	/// </summary>
	protected int objectsToLoadHighRes = 0;

	public List<StreamableLODGroup> streamableLODS = new List<StreamableLODGroup>();
	public List<Collider> areaColliders = new List<Collider>();
	public List<StreamingAreaPortal> areaPortals = new List<StreamingAreaPortal>();
	public List<StreamingAreaObjectBase> genericObjects = new List<StreamingAreaObjectBase>();
	public LightmappedArea lightmappedArea = null;
	public FSACubemapStreamer cubemapStreamer = null;
	public GameObject staticBatchRoot = null;
	public GameObject[] batch;

	/// <summary>
	/// The bool passed is chosen per call below: true when high-res loading starts or ends and when
	/// high-res unloading starts, false otherwise.
	/// </summary>
	public event Action<StreamingArea, bool/*HighResLoaded*/> onLoadStart;
	public event Action<StreamingArea, bool/*HighResLoaded*/> onLoadEnd;
	public event Action<StreamingArea, bool/*HighResLoaded*/> onUnloadStart;
	public event Action<StreamingArea, bool/*HighResLoaded*/> onUnloadEnd;

	/// <summary>
	/// dsud_coroutine is the single running debounce coroutine, or null when none runs;
	/// dsud_timeout is its remaining delay in seconds.
	/// </summary>
	private Coroutine dsud_coroutine;
	private float dsud_timeout;

	/// <summary>
	/// Bit mask of running WaitForStateAndUpdate coroutines; only bit 1 is used here, so each area
	/// runs at most one waiter.
	/// </summary>
	private ulong waitStateAndDoFlag = 0;

	protected void DeepUpdateState()
	{
		// If state need changeing, do that
		UpdateState();

		// Loop neighbour list and let them update
		UpdateNeighbours();
	}

	protected void UpdateNeighbours()
	{
		int count = neighbourDepthList.Count;
		StreamingArea tempArea = null;
		for (int i = 0; i < count; i++)
		{
			tempArea = neighbourDepthList[i].area;
			if (tempArea != null)
			{
				tempArea.UpdateState();
			}
		}
	}

	protected void LockTargetState()
	{
		lockTargetState = true;
	}

	protected void UnlockTargetState()
	{
		lockTargetState = false;
	}

	/// <summary>
	/// pendingStateUpdate is raised only when the target actually differs from the previous target;
	/// the state itself is not changed here.
	/// </summary>
	protected void SetTargetState(State target)
	{
		if (!lockTargetState)
		{
			// SetTargetState current / visited areas and neighbours of neighbours
			// Just check if next state is different then current state, if so set pending update.
			if (targetState != target)
			{
				pendingStateUpdate = true;
			}
			targetState = target;
		}
	}

	protected void SetTargetStateAndUpdate(State target)
	{
		SetTargetState(target);
		UpdateState();
	}

	/// <summary>
	/// Every call resets the delay to 0.25 s, so calls at 0 s and 0.2 s produce a single
	/// RealUpdateState at about 0.45 s. Callers can yield on the returned coroutine.
	/// </summary>
	protected Coroutine UpdateState()
	{
		dsud_timeout = constUpdateStateDelay;

		if (dsud_coroutine == null)
		{
			dsud_coroutine = StartCoroutine(Dsud());
		}

		return dsud_coroutine;
	}

	/// <summary>
	/// Counts down by Time.deltaTime once per frame, so the delay follows scaled time and does not
	/// advance while timeScale is zero.
	/// </summary>
	private IEnumerator Dsud()
	{
		while (dsud_timeout > 0)
		{
			dsud_timeout -= Time.deltaTime;
			yield return null;
		}

		RealUpdateState();
		// Cleared after the update so that the next UpdateState call starts a fresh coroutine.
		dsud_coroutine = null;
	}

	/// <summary>
	/// Chooses a transition from the current state and the target. The transition coroutines are
	/// started and not tracked. When the area is mid-transition, a waiter retries once the state
	/// settles.
	/// </summary>
	protected void RealUpdateState()
	{
		pendingStateUpdate = false;

		if (state != targetState)
		{
			if (targetState == State.Unloaded) // UNLOAD
			{
				// The main area should never be asked to unload or preload; this only logs, and
				// the transition still runs.
				if (isMainArea)
				{
					Debug.LogError(this + " targetState: " + targetState + " is invalid for mainArea!\n" + UnityEngine.StackTraceUtility.ExtractStackTrace());
				}

				// From Loaded, UnloadLowResAsync first runs the high-res unload itself.
				if (state == State.Loaded || state == State.Preloaded)
				{
					StartCoroutine(UnloadLowResAsync());
				}
				else if (state == State.Loading || state == State.Preloading || state == State.UnloadingHighRes)
				{
					if (!IsWaitStateFlagSet(1))
					{
						StartCoroutine(WaitForStateAndUpdate(1));
					}
				}
			}
			else if (targetState == State.Preloaded) // PRELOAD
			{
				if (isMainArea)
				{
					Debug.LogError(this + " targetState: " + targetState + " is invalid for mainArea!\n" + UnityEngine.StackTraceUtility.ExtractStackTrace());
				}

				if (state == State.Loaded)
				{
					StartCoroutine(UnloadHighResAsync());
				}
				else if (state == State.Unloaded)
				{
					StartCoroutine(PreloadAsync());
				}
				else if (state == State.Unloading || state == State.Loading)
				{
					// Preloading and UnloadingHighRes are not listed because both already end in
					// Preloaded.
					if (!IsWaitStateFlagSet(1))
					{
						StartCoroutine(WaitForStateAndUpdate(1));
					}
				}
			}
			else if (targetState == State.Loaded) // LOAD
			{
				if (state == State.Preloaded)
				{
					StartCoroutine(LoadAsync());
				}
				else if (state == State.Unloaded)
				{
					StartCoroutine(LoadAsync());
				}
				else if (state == State.Unloading || state == State.UnloadingHighRes || state == State.Preloading)
				{
					if (!IsWaitStateFlagSet(1))
					{
						StartCoroutine(WaitForStateAndUpdate(1));
					}
				}
			}
			else
			{// Shouldn't happen
				Debug.LogError(this + " Forbidden target state: " + targetState);
				// Resets the target to the current state so that the next update sees nothing to
				// do.
				SetTargetState(state);// Reset to current
			}
		}
	}

	private bool IsWaitStateFlagSet(ulong flag)
	{
		return ((waitStateAndDoFlag & flag) != 0);
	}

	/// <summary>
	/// Waits while the area is in any transitional state, for at most timeout seconds, then calls
	/// UpdateState so the target is re-evaluated. A flag or timeout of zero returns at once. The
	/// flag is set before the first yield, so a second start for the same flag exits immediately.
	/// </summary>
	private IEnumerator WaitForStateAndUpdate(ulong flag, float timeout = 60)
	{
		if (flag == 0)
			yield break;
		if (timeout == 0)
			yield break;

		if (IsWaitStateFlagSet(flag))
			yield break;

		waitStateAndDoFlag |= flag; // Flag it so noone else call this

		Debug.LogWarning(string.Format("{0} WAITING {1} TO {2}...", this, state, targetState));
		while (state == State.Loading ||
				state == State.Preloading || 
				state == State.UnloadingHighRes || 
				state == State.Unloading)
		{
			timeout -= Time.deltaTime;
			if (timeout <= 0)
			{
				Debug.LogWarning(string.Format("{0} WaitForStateAndUpdate: timeout while {1}", this, state));
				break;
			}
			yield return null;
		}

		// After a timeout no update is scheduled; the target stays pending until something else
		// calls UpdateState.
		if (timeout > 0) // if time was up state is variable so let it be still pending for change
			UpdateState();

		waitStateAndDoFlag &= ~flag; // Remove the flag again

		yield break;
	}

	/// <summary>
	/// Sets targets only; nothing changes until UpdateState runs for each area.
	/// </summary>
	protected void DeepSetLoadStates()
	{
		// Set load states for current area and neighbours
		SetTargetState(State.Loaded);

		// SetTargetState all neighbours
		LoadNeighbours();
	}

	/// <summary>
	/// The loadInsteadOfPreloading flag comes from AddToDepthList: with preloadDepth 1 every entry
	/// is preloaded, and deeper settings fully load the nearer rings.
	/// </summary>
	protected void LoadNeighbours()
	{
		int count = neighbourDepthList.Count;
		StreamingArea tempArea = null;
		for (int i = 0; i < count; i++)
		{
			tempArea = neighbourDepthList[i].area;
			if (tempArea != null)
			{
				if (neighbourDepthList[i].loadInsteadOfPreloading)
				{
					tempArea.SetTargetState(State.Loaded);
				}
				else
				{
					tempArea.SetTargetState(State.Preloaded);
				}
			}
		}
	}

	protected void DeepSetUnloadStates()
	{
		// Set unload states for current area and neighbours
		SetTargetState(State.Unloaded);

		// SetTargetState all neighbours
		UnloadNeighbours();
	}

	protected void UnloadNeighbours()
	{
		int count = neighbourDepthList.Count;
		StreamingArea tempArea;
		for (int i = 0; i < count; i++)
		{
			tempArea = neighbourDepthList[i].area;
			if (tempArea != null)
			{
				tempArea.SetTargetState(State.Unloaded);
			}
		}
	}

	/// <summary>
	/// Leaves neighbours that are still Preloading, or are Loaded, untouched.
	/// </summary>
	protected void UnloadPreloadedNeighbours()
	{
		int count = neighbourDepthList.Count;
		StreamingArea tempArea;
		for (int i = 0; i < count; i++)
		{
			tempArea = neighbourDepthList[i].area;
			if (tempArea != null && tempArea.state == State.Preloaded)
			{
				tempArea.SetTargetState(State.Unloaded);
			}
		}
	}

	/// <summary>
	/// Acts only on the main area; the coroutine runs on the lightmappedArea component, so it is
	/// tied to that object rather than to this one.
	/// </summary>
	protected void HandleLMAProbes()
	{
		if (isMainArea && lightmappedArea != null)
		{
			lightmappedArea.StartCoroutine(lightmappedArea.Internal_BecomeProbesOwner());
		}
	}

	/// <summary>
	/// The lightmap loads first, and the method also waits while it is loading or becoming probe
	/// owner. Then each LOD group and each generic object loads its high-res content. Nested
	/// enumerators are stepped inline, so the items load one after another and the state stays
	/// Loading throughout.
	/// </summary>
	protected IEnumerator LoadAsync()
	{
		state = State.Loading;

		// Check lightmaparea for ownerShip of probes too, if so switch it on
		IEnumerator ie = null;
		if (lightmappedArea != null)
		{
			if (!lightmappedArea.IsLoading)
			{
				ie = lightmappedArea.LoadAsync(false);
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
			while (lightmappedArea.IsLoading || lightmappedArea.BecomingPO)
			{
				yield return null;
			}
		}

		// hasLoadedContent is false while this counter is above zero.
		objectsToLoadHighRes = 0;

		if (onLoadStart != null)
		{
			try
			{
				onLoadStart(this, true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Load High res elements of static batch
		//  many lods, many terrain segments, any other
		for (int i = 0; i < streamableLODS.Count; i++)
		{
			if (streamableLODS[i] != null)
			{
				ie = streamableLODS[i].LoadHighResAsync();
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
			else
			{
				Debug.LogError(string.Format("streamableLODS[{0}] is NULL while loading high res", i), this);
			}
		}

		// Load High res elements of generic objects
		for (int i = 0; i < genericObjects.Count; i++)
		{
			if (genericObjects[i] != null)
			{
				ie = genericObjects[i].LoadHighResAsync();
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
			else
			{
				Debug.LogError(string.Format("genericObjects[{0}] is NULL while loading high res", i), this);
			}
		}

		// Loaded is set before onLoadEnd, so handlers already see isLoaded as true.
		state = State.Loaded;

		if (onLoadEnd != null)
		{
			try
			{
				onLoadEnd(this, true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		yield break;
	}

	public void IncrementObjectToLoadCounter()
	{
		objectsToLoadHighRes++;
	}

	public void DecrementObjectToLoadCounter()
	{
		// Clamped so that extra decrements leave it at 0 instead of going negative.
		objectsToLoadHighRes = Mathf.Max(0, objectsToLoadHighRes - 1);
	}

	/// <summary>
	/// Mirrors LoadAsync with low-res loads and false passed to the events. It leaves the high-res
	/// counter alone and skips null entries without logging.
	/// </summary>
	protected IEnumerator PreloadAsync()
	{
		state = State.Preloading;

		IEnumerator ie = null;
		if (lightmappedArea != null)
		{
			if (!lightmappedArea.IsLoading)
			{
				ie = lightmappedArea.LoadAsync(false);
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
			while (lightmappedArea.IsLoading || lightmappedArea.BecomingPO)
			{
				yield return null;
			}
		}

		if (onLoadStart != null)
		{
			try
			{
				onLoadStart(this, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Load low res elements of streamableLODS
		if (streamableLODS != null)
		{
			for (int i = 0; i < streamableLODS.Count; i++)
			{
				if (streamableLODS[i] != null)
				{
					ie = streamableLODS[i].LoadLowResAsync();
					while (ie.MoveNext())
					{
						yield return ie.Current;
					}
				}
			}
		}

		// Load low res elements of generic objects
		for (int i = 0; i < genericObjects.Count; i++)
		{
			if (genericObjects[i] != null)
			{
				ie = genericObjects[i].LoadLowResAsync();
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
		}

		state = State.Preloaded;

		if (onLoadEnd != null)
		{
			try
			{
				onLoadEnd(this, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		yield break;
	}

	/// <summary>
	/// Ends in Preloaded; the lightmap stays loaded, because only UnloadLowResAsync unloads it.
	/// </summary>
	private IEnumerator UnloadHighResAsync()
	{
		state = State.UnloadingHighRes;

		if (onUnloadStart != null)
		{
			try
			{
				onUnloadStart(this, true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		if(streamableLODS != null)
		{
			IEnumerator ie = null;
			for (int i = 0; i < streamableLODS.Count; i++)
			{
				if(streamableLODS[i] != null)
				{
					ie = streamableLODS[i].UnloadHighResAsync();
					while (ie.MoveNext())
					{
						yield return ie.Current;
					}
				}
			}
		}

		// Unload High res elements of generic objects
		for (int i = 0; i < genericObjects.Count; i++)
		{
			if (genericObjects[i] != null)
			{
				IEnumerator ie = genericObjects[i].UnloadHighResAsync();
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
		}

		state = State.Preloaded;

		if (onUnloadEnd != null)
		{
			try
			{
				onUnloadEnd(this, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		yield break;
	}

	/// <summary>
	/// When called from Loaded, it first runs UnloadHighResAsync inline, which passes through
	/// UnloadingHighRes and Preloaded and fires that method's events, before the low-res unload
	/// starts. The lightmap is unloaded last, after onUnloadEnd.
	/// </summary>
	private IEnumerator UnloadLowResAsync()
	{
		IEnumerator ie = null;
		if (state == State.Loaded)
		{
			ie = UnloadHighResAsync();
			while (ie.MoveNext())
			{
				yield return ie.Current;
			}
		}

		state = State.Unloading;

		if (onUnloadStart != null)
		{
			try
			{
				onUnloadStart(this, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		if(streamableLODS != null)
		{
			for (int i = 0; i < streamableLODS.Count; i++)
			{
				if (streamableLODS[i] != null)
				{
					ie = streamableLODS[i].UnloadLowResAsync();
					while (ie.MoveNext())
					{
						yield return ie.Current;
					}
				}
			}
		}

		// Unload low res elements of generic objects
		for (int i = 0; i < genericObjects.Count; i++)
		{
			if (genericObjects[i] != null)
			{
				ie = genericObjects[i].UnloadLowResAsync();
				while (ie.MoveNext())
				{
					yield return ie.Current;
				}
			}
		}

		state = State.Unloaded;

		if (onUnloadEnd != null)
		{
			try
			{
				onUnloadEnd(this, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		// State was set to Unloaded just above, so this only logs if something run in between has
		// moved it to an active state.
		if (hasActiveContent)
		{
			Debug.LogError(string.Format("[SALoadingLogicError] hasActiveContent True after UnloadLOWResAsync, this is a bug please report!\n{0}", UnityEngine.StackTraceUtility.ExtractStackTrace()));
		}


		if (lightmappedArea != null)
		{
			lightmappedArea.Unload(false);
		}

		yield break;
	}

	#endregion

	/// <summary>
	/// Resolves the camera layer and runs AreaSetup once on each non-null generic object.
	/// </summary>
	void Awake()
	{
		cameraLayerValue = LayerMask.NameToLayer(cameraLayer);
		foreach (StreamingAreaObjectBase obj in genericObjects)
			if (obj != null) obj.AreaSetup();
	}

	/// <summary>
	/// Colliders are switched on only while the area is registered and switched off again in
	/// OnDisable.
	/// </summary>
	protected void OnEnable()
	{
		RegisterStreamingArea(this);

		// initialy activate all children objects of colliders found
		EnableAllColliders(true);
	}

	protected void OnDisable()
	{
		UnregisterStreamingArea(this);

		// initialy deactivate all children objects of colliders found
		EnableAllColliders(false);
	}

	void OnGameModeStart()
	{
		// Brings area and portal colliders in line with this component's enabled flag.
		EnableAllColliders(enabled);
	}

	/// <summary>
	/// Covers the area colliders and each portal's collider member, skipping null entries; a null
	/// list is skipped.
	/// </summary>
	public void EnableAllColliders(bool enable)
	{
		if (areaColliders != null && areaColliders.Count > 0)
		{
			Collider colliderref = null;
			for (int i=0;i<areaColliders.Count;i++)
			{
				colliderref = areaColliders[i];
				if(colliderref == null)
				{
					continue;
				}
				colliderref.enabled = enable;// Just activate all these colliders for now they get handled later with their areas anyway
			}
		}
		if (areaPortals != null && areaPortals.Count > 0)
		{
			StreamingAreaPortal portalref = null;
			for (int i = 0; i < areaPortals.Count; i++)
			{
				portalref = areaPortals[i];
				if (portalref == null)
				{
					continue;
				}
				if (portalref.collider != null)
				{
					portalref.collider.enabled = enable;// Just activate all these colliders for now they get handled later with their areas anyway
				}
			}
		}
	}

	/// <summary>
	/// A null object also counts as a trigger. With the Camera layer missing, cameraLayerValue is
	/// -1, so only null qualifies.
	/// </summary>
	public bool CanTriggerAreaLoading(GameObject enteredGO)
	{
		return (enteredGO == null || enteredGO.layer == cameraLayerValue);
	}

	/// <summary>
	/// The message is sent to the entered object and to its root, which is the same object twice
	/// when it has no parent. A null collider logs an error and still makes this area the main
	/// area, because null passes CanTriggerAreaLoading.
	/// </summary>
	public void ProcessColliderEnter(Collider other)
	{
		GameObject enteredGO = other != null ? other.gameObject : null;
		bool canTriggerLoading = CanTriggerAreaLoading(enteredGO);

		if (enteredGO != null)
		{
			// Send message to collider object that area has been entered
			enteredGO.SendMessage(ENTERED_MESSAGE, this, SendMessageOptions.DontRequireReceiver);

			// Send message to root gameobject of player that area has been entered.
			enteredGO.transform.root.gameObject.SendMessage(ENTERED_MESSAGE, this, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.LogError("[SALoadingLogicError] Other GO is NULL!");
		}

		if (canTriggerLoading)
		{
			BecomeMainArea();
		}
	}

	/// <summary>
	/// Leaving an area does nothing; areas change only when another area is entered.
	/// </summary>
	public void ProcessColliderExit(Collider other)
	{

	}

	/// <summary>
	/// If this is not the main area, targets are rebuilt from the current main area, then this area
	/// is set to Loaded and locked so later main-area changes cannot unload it. The target is set
	/// before the lock because a locked area ignores SetTargetState. If this is already the main
	/// area, only the target and the lock change and no update is scheduled.
	/// </summary>
	public void PortalEnter(Collider other)
	{
		bool canTriggerLoading = CanTriggerAreaLoading(other != null ? other.gameObject : null);
		if (canTriggerLoading)
		{
			if (!isMainArea)
			{
				SetAllAreasUnloadState();
				if (mainArea != null)
				{
					mainArea.DeepSetLoadStates();
				}
			}

			// It's not mandatory to apply stream state change here, as usually another trigger volume is crossed anyway, but it's safer to do so:
			SetTargetState(State.Loaded);
			LockTargetState();
			if (!isMainArea)
			{
				UpdateAllPendingAreas();
			}
		}
	}

	/// <summary>
	/// Unlocking does not recompute the target, so the area stays Loaded until the next main-area
	/// change or SetTargetState.
	/// </summary>
	public void PortalExit(Collider other)
	{
		bool canTriggerLoading = CanTriggerAreaLoading(other != null ? other.gameObject : null);
		if (canTriggerLoading)
		{
			UnlockTargetState();
		}
	}

	public void BecomeMainArea()
	{
		SetMainArea(this);
	}

	/// <summary>
	/// Clears the static references directly instead of calling SetMainArea, so no reload pass or
	/// onMainAreaChanged event follows.
	/// </summary>
	void OnDestroy()
	{
		StopAllCoroutines();

		if (previousArea == this)
		{
			previousArea = null;
		}

		if (mainArea == this)
		{
			mainArea = null;
		}
	}

	/// <summary>
	/// Tests the mean of the bounds centres of all child renderers, inactive ones included, or the
	/// transform position when there are none. For example, centres (0,0,0) and (2,0,4) give
	/// (1,0,2).
	/// </summary>
	public bool GameObjectInsideArea(GameObject go)
	{
		if(go == null)
		{
			return false;
		}
		if (areaColliders != null)
		{
			Vector3 pos = Vector3.zero;
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
			if (renderers == null || renderers.Length==0)
			{
				pos = go.transform.position;
			}
			else
			{
				// Calc center of all child renderes
				foreach (Renderer r in renderers)
				{
					pos += r.bounds.center;
				}
				pos *= (1f / renderers.Length);
			}

			return PositionInsideArea(pos);
		}
		return false;
	}

	/// <summary>
	/// True as soon as any non-null area collider contains the point; a null or empty list gives
	/// false.
	/// </summary>
	public bool PositionInsideArea(Vector3 worldPosition)
	{
		if (areaColliders != null)
		{
			Collider col = null;
			for (int i=0,count=areaColliders.Count;i<count;i++)
			{
				col = areaColliders[i];
				if (col != null && col.ContainsPoint(worldPosition))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same centre calculation as GameObjectInsideArea, tested against the portals.
	/// </summary>
	public bool GameObjectInsidePortal(GameObject go)
	{
		if (go == null)
		{
			return false;
		}
		if (areaPortals != null)
		{
			Vector3 pos = Vector3.zero;
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
			if (renderers == null || renderers.Length == 0)
			{
				pos = go.transform.position;
			}
			else
			{
				// Calc center of all child renderes
				foreach (Renderer r in renderers)
				{
					pos += r.bounds.center;
				}
				pos *= (1f / renderers.Length);
			}

			return PositionInsidePortals(pos);
		}
		return false;
	}

	public bool PositionInsidePortals(Vector3 worldPosition)
	{
		if (areaPortals != null)
		{
			StreamingAreaPortal sap = null;
			for (int i=0,count=areaPortals.Count;i<count;i++)
			{
				sap = areaPortals[i];
				// Uses each portal's portalCollider, not the collider member that
				// EnableAllColliders switches.
				if (sap != null && sap.portalCollider!=null && sap.portalCollider.ContainsPoint(worldPosition))
				{
					return true;
				}
			}
		}

		return false;
	}

	// Method to return the neighbor list
	public List<Neighbour> GetNeighborList()
	{
		return neighbours;
	}

	// Method to add a neighbor, if updateNeighbor is true
	// it will also update the neighbors so that this
	// node will also be a neighbor of its neighbor
	public int AddNeighbor(StreamingArea neighbor, bool updateNeighbor)
	{
		if (neighbours == null)
		{
			neighbours = new List<Neighbour>();
		}
		// If neighbor is not null and this node is not already one of our neighbors
		if ((neighbor != null) && (neighbor != this))
		{
			if (neighbours.FindIndex(n => n != null && n.area == neighbor) < 0)
			{
				neighbours.Add(new Neighbour(neighbor));

				if (updateNeighbor)
				{
					// update bidirectionality and add this node to the
					// other nodes list of neighbors
					neighbor.AddNeighbor(this, false);
				}

				// And rebuild depthList
				BuildDepthList();
			}
			else
			{
				return 1; // Not added because neighbour already available in neighbours list!
			}
		}
		else
		{
			return -1; // Not added because itself or null
		}
		return 0; // Added
	}

	/// <summary>
	/// Out-of-range indices return null instead of throwing.
	/// </summary>
	public StreamingArea NeighborAtIndex(int index)
	{
		if (index >= 0 && index < neighbours.Count)
		{
			return neighbours[index].area;
		}
		else
		{
			return null;
		}
	}

	public int NumberOfNeighbours()
	{
		if (neighbours != null)
		{
			return neighbours.Count;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// An entry whose area is null is not removed by this method.
	/// </summary>
	public void DeleteNeighborAtIndex(int index, bool updateNeighbor)
	{
		if (neighbours != null && index >= 0 && index < neighbours.Count)
		{
			StreamingArea otherSa = neighbours[index].area;
			if (otherSa != null)
			{
				neighbours.RemoveAt(index);

				// Remove bidirectional
				if (updateNeighbor)
				{
					otherSa.DeleteNeighbor(this, false);
				}

				// And rebuild depthList
				BuildDepthList();
			}
		}
	}

	/// <summary>
	/// Removes only the first entry that points at the neighbour and rebuilds the depth list only
	/// when something was removed.
	/// </summary>
	public void DeleteNeighbor(StreamingArea neighbor, bool updateNeighbor)
	{
		if (neighbours != null && neighbor != null)
		{
			int index = neighbours.FindIndex(n => n != null && n.area == neighbor);
			if (index >= 0)
			{
				neighbours.RemoveAt(index);

				// Remove bidirectional
				if (updateNeighbor)
				{
					neighbor.DeleteNeighbor(this, false);
				}

				// And rebuild depthList
				BuildDepthList();
			}
		}
	}

	/// <summary>
	/// The walk starts with a null setup, so this area itself is never added to its own list.
	/// </summary>
	public void BuildDepthList()
	{
		if (neighbourDepthList == null)
		{
			neighbourDepthList = new List<Neighbour>();
		}
		else
		{
			neighbourDepthList.Clear();
		}

		AddToDepthList(neighbourDepthList, preloadDepth, null);
	}

	// Method to add a SA to the list that needs changes
	public void AddToDepthList(List<Neighbour> DepthList, int depth, Neighbour neighbourSetup)
	{

		// Comparing against this area's own list keeps the starting area out; the index check
		// keeps any area from being added twice.
		if (neighbourDepthList != DepthList && neighbourSetup != null && DepthList.FindIndex(n => (n!=null && n.area == this))<0)
		{
			DepthList.Add(neighbourSetup);
		}
		if (depth > 0 && neighbours != null)
		{
			--depth;

			foreach (Neighbour n in neighbours)
			{
				if (n != null && n.area != null && DepthList.FindIndex(n2 => n2 != null && n2.area == n.area) < 0)
				{
					// Only entries reached while depth is still above zero after decrementing are
					// marked for full loading; the outermost ring stays preloaded.
					if (depth > 0)
					{
						n.loadInsteadOfPreloading = true;
					}
					n.area.AddToDepthList(DepthList, depth, n);
				}
			}
		}
	}

	public List<StreamableLODGroup> GetLODList()
	{
		return streamableLODS;
	}

	public void ClearLODList()
	{
		streamableLODS.Clear();
	}

	/// <summary>
	/// Creates the list if needed and ignores null and duplicate groups.
	/// </summary>
	public void AddLodObject(StreamableLODGroup lodObj)
	{
		if (streamableLODS == null)
		{
			streamableLODS = new List<StreamableLODGroup>();
		}

		if (lodObj != null && streamableLODS.Contains(lodObj) == false)
		{
			streamableLODS.Add(lodObj);
		}
	}

	public void DisableAllLODs()
	{
		if(streamableLODS != null)
		{
			int countLODG = streamableLODS.Count;
			for (int i = 0; i < countLODG; i++)
			{
				streamableLODS[i].DisableAllLODs();
			}
		}
	}

	public void EnableAllLODs()
	{
		if (streamableLODS != null)
		{
			int countLODG = streamableLODS.Count;
			for (int i = 0; i < countLODG; i++)
			{
				streamableLODS[i].EnableAllLODs();
			}
		}
	}

	/// <summary>
	/// A null index array does nothing; otherwise each LOD group receives the same indices.
	/// </summary>
	public void EnableLODs(int[] lodIndices)
	{
		if (lodIndices != null)
		{
			if (streamableLODS != null)
			{
				int countLODG = streamableLODS.Count;
				for (int i = 0; i < countLODG; i++)
				{
					streamableLODS[i].EnableLODs(lodIndices);
				}
			}
		}
	}

	public void DisableLODs(int[] lodIndices)
	{
		if (lodIndices != null)
		{
			if (streamableLODS != null)
			{
				int countLODG = streamableLODS.Count;
				for (int i = 0; i < countLODG; i++)
				{
					streamableLODS[i].DisableLODs(lodIndices);
				}
			}
		}
	}

	public void SetLODShadowSettings(int[] lodIndices, bool cast, bool receive)
	{
		if (lodIndices != null)
		{
			if (streamableLODS != null)
			{
				int countLODG = streamableLODS.Count;
				for (int i = 0; i < countLODG; i++)
				{
					streamableLODS[i].SetLODShadowSettings(lodIndices, cast, receive);
				}
			}
		}
	}

	#region EDITORCLASSES

	[System.Serializable]
	public class Neighbour
	{
		public StreamingArea area;
		public bool loadInsteadOfPreloading;

		public Neighbour()
		{
			area = null;
			loadInsteadOfPreloading = false;
		}

		public Neighbour(StreamingArea area)
			: this()
		{
			this.area = area;
		}
	}

	#endregion
}
