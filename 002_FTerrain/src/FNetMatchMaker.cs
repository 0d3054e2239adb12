/*
 * An abstract base for platform-specific matchmaking components. Each enabled instance whose
 * supportedPlatforms include the running platform registers in a static list, with its Constructor
 * hook run first. SelectActiveMatchMaker promotes the first registered instance of a requested
 * kind to be the single active one, cancelling the search of the one it replaces. Subclasses
 * implement the search and report progress through OnFindMatchStart, OnMatchFound and
 * OnFindMatchCancel. These change the screen sleep timeout and raise static events. While the app
 * is paused without running in the background, the active instance cancels its search and starts
 * it again on resume.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class FNetMatchMaker : MonoBehaviour
{
	// ------------------------------------------------------------------------
	public delegate void FindMatchEventHandler();
	/// <summary>
	/// These events are static, so a subscriber hears from whichever matchmaker raises them.
	/// </summary>
	public static event FindMatchEventHandler onFindMatchStart;

    // ------------------------------------------------------------------------
	public delegate void MatchFoundEventHandler();
	public static event MatchFoundEventHandler onMatchFound;

	// ------------------------------------------------------------------------
	public delegate void FindMatchCancelEventHandler();
	public static event FindMatchCancelEventHandler onFindMatchCancel;

	// ------------------------------------------------------------------------
	public enum MatchMakerType
	{
		Unassigned,
		Programmatic,
		UserDriven
	}
    // ------------------------------------------------------------------------
	public static FNetMatchMaker ActiveMatchMaker
	{
		get { return m_ActiveMatchMaker; }
	}

    // ------------------------------------------------------------------------
	public static bool SelectActiveMatchMaker(MatchMakerType type)
	{
		// Find returns the earliest registered instance of that kind, so with duplicates the order
		// of registration decides. When nothing matches, mm is null and the method returns false
		// without changing the active matchmaker.
		var mm = s_AvailableMatchMakers.Find(x => x.matchMakerType == type);
		if (mm)
		{
			mm.BecomeActiveMatchMakerIfNot();
			return true;
		}
		return false;
	}

	// ------------------------------------------------------------------------
	private void OnEnable()
	{
		RegisterAsAvailableMatchmaker();
	}

    // ------------------------------------------------------------------------
	private void RegisterAsAvailableMatchmaker()
	{
		// supportedPlatforms must be assigned, because Array.IndexOf throws on a null array. The
		// Contains check stops a second Constructor call and a duplicate entry when the component
		// is enabled again.
		if (System.Array.IndexOf(supportedPlatforms, Application.platform) >= 0 &&
			!s_AvailableMatchMakers.Contains(this))
		{
			Constructor();
			s_AvailableMatchMakers.Add(this);
			Debug.Log(string.Format("Available Match Maker for Runtime Platform '<b>{0}</b>' -> '<b>{1}</b>' kind: <b>{2}</b>", Application.platform, this, matchMakerType));
		}
	}

	// ------------------------------------------------------------------------
	private void OnDisable()
	{
		// Remove succeeds only for an instance that actually registered, so Destructor never runs
		// for one that was skipped on an unsupported platform.
		if (s_AvailableMatchMakers.Remove(this))
		{
			Destructor();
			CeaseBeingActiveMatchMaker();
		}
	}

	// ------------------------------------------------------------------------
	private void BecomeActiveMatchMakerIfNot()
	{
		// The previous active matchmaker has its search cancelled before it gives up the slot, so
		// two searches never run at once through this switch.
		if (m_ActiveMatchMaker != this)
		{
			if (m_ActiveMatchMaker)
			{
				m_ActiveMatchMaker.FindMatchCancel();
				m_ActiveMatchMaker.CeaseBeingActiveMatchMaker();
			}
			m_ActiveMatchMaker = this;
		}
	}

    // ------------------------------------------------------------------------
	private void CeaseBeingActiveMatchMaker()
	{
		if (m_ActiveMatchMaker == this)
		{
			m_ActiveMatchMaker = null;
		}
	}

	// ------------------------------------------------------------------------
	private void OnApplicationPause(bool pause)
	{
		// Only the active matchmaker reacts. m_AppPaused makes sure a resume acts only after a
		// pause this instance recorded. Matchmaking restarts only if it was running at pause time
		// and was cancelled because the app does not run in the background.
		if (IsActiveMatchMaker)
		{
			if (pause)
			{
				m_AppPaused = true;
				m_WasMatchMakingWhenPaused = IsMatchMaking;
				if (m_WasMatchMakingWhenPaused && !Application.runInBackground)
				{
					Debug.Log(this + ": cancelling matchmaking due to application pause");
					FindMatchCancel();
				}
			}
			else if (m_AppPaused)
			{
				m_AppPaused = false;
				if (m_WasMatchMakingWhenPaused && !Application.runInBackground)
				{
					Debug.Log(this + ": resuming matchmaking after application resume");
					FindMatch();
				}
			}
		}
	}

	// ------------------------------------------------------------------------
	#region Matchmaker implementation contract
	protected abstract void Constructor();
	protected abstract void Destructor();
	public abstract bool IsMatchMaking { get; }
	protected abstract void Internal_FindMatch();
	protected abstract void Internal_FindMatchCancel();
    #endregion

    // ------------------------------------------------------------------------
	#region Public API
	public bool	IsActiveMatchMaker
	{
		get { return m_ActiveMatchMaker == this; }
	}
	/// <summary>
	/// These forward straight to the subclass and do not check whether this instance is active.
	/// </summary>
	public void	FindMatch()
	{
		Internal_FindMatch();
	}
	public void	FindMatchCancel()
	{
		Internal_FindMatchCancel();
	}
	#endregion

    // ------------------------------------------------------------------------
	#region Notifications
	protected void OnFindMatchStart()
	{
        // The custom sleep timeout is applied when a search starts, and it is restored when a
        // match is found or the search is cancelled.
        SetScreenSleepTimeout();

		if (onFindMatchStart != null)
			onFindMatchStart();
	}
	protected void OnMatchFound()
	{
		ResetScreenSleepTimeout();

        if (onMatchFound != null)
			onMatchFound();
	}
	protected void OnFindMatchCancel()
	{
		ResetScreenSleepTimeout();

        if (onFindMatchCancel != null)
			onFindMatchCancel();
	}
	#endregion

	// ------------------------------------------------------------------------
	#region FMatchMaker screenSleepTimeout
	public FScreenController.SleepTimeout screenSleepTimeout = FScreenController.SleepTimeout.NeverSleep;
	private bool m_AppPaused;
	private bool m_WasMatchMakingWhenPaused;

	protected void SetScreenSleepTimeout()
	{
        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("{0}: Screen.sleepTimeout = screenSleepTimeout: {1}", this, screenSleepTimeout));
        }
		FScreenController.SetCustomSleepTimeout(screenSleepTimeout);
	}
	protected void ResetScreenSleepTimeout()
	{
        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("{0}: restoring Screen.sleepTimeout", this));
        }
		FScreenController.RestoreSleepTimeout();
	}
	#endregion

	// ------------------------------------------------------------------------
	private static List<FNetMatchMaker> s_AvailableMatchMakers = new List<FNetMatchMaker>(16);
	private static FNetMatchMaker m_ActiveMatchMaker = null;

	// ------------------------------------------------------------------------
    public MatchMakerType matchMakerType = MatchMakerType.Unassigned;
	public RuntimePlatform[] supportedPlatforms;
}
