using UnityEngine;
using System.Collections.Generic;
using System;

public class FTargetingSystem : MonoBehaviour
{
	public enum TargetInfoStatus
	{
		Unlocked = 0,
		Locking = 1,
		Locked = 2,
	}

	[System.Serializable]
	public class TargetInfo
	{
		public FTarget target;
		public float acquireTime;
		public float lockStartTime;
		/// <remarks>
		/// Tells whether the target is unlocked, being locked or locked by the targeting system.
		/// </remarks>
		public TargetInfoStatus lockstatus;
		public bool isFriendly;
		public bool lineOfSight;
		public bool outOfRange;
		public Vector3 position;
		public Vector3 dir;
		public float dist;
		public float hideTime;
		public float engageTime;
		public float losCheckTime;
		public TargetInfo()
		{
			target = null;
			acquireTime = 0.0f;
			lockStartTime = 0.0f;
			lockstatus = TargetInfoStatus.Unlocked;
			isFriendly = false;
			lineOfSight = false;
			outOfRange = false;
			position = Vector3.zero;
			dir = Vector3.zero;
			dist = 0.0f;
			hideTime = 0.0f;
			engageTime = 0.0f;
			losCheckTime = 0f;
		}

		public bool locked
		{
			get
			{
				return lockstatus == TargetInfoStatus.Locked;
			}
			set
			{
				// Setting false always yields Unlocked, even from Locking.
				lockstatus = value ? TargetInfoStatus.Locked : TargetInfoStatus.Unlocked;
			}
		}

		public bool locking
		{
			get
			{
				return lockstatus == TargetInfoStatus.Locking;
			}
			set
			{
				// Setting false clears only the Locking state; a Locked or Unlocked status is left
				// as it is.
				lockstatus = value ? TargetInfoStatus.Locking : locking ? TargetInfoStatus.Unlocked : lockstatus;
			}
		}

		/// <summary>
		/// Resets every field so a pooled instance carries nothing over from the target it held
		/// before.
		/// </summary>
		public void Set(FTarget t)
		{
			target = t;
			if (t == null)
			{
				acquireTime = 0.0f;
			}
			else
			{
				acquireTime = Time.time;
			}
			lockStartTime = 0.0f;
			lockstatus = TargetInfoStatus.Unlocked;
			isFriendly = false;
			lineOfSight = false;
			outOfRange = false;
			position = Vector3.zero;
			dir = Vector3.zero;
			dist = 0.0f;
			hideTime = 0.0f;
			engageTime = 0.0f;
			losCheckTime = 0f;
		}

		public void Copy(TargetInfo other)
		{
			target = other.target;
			acquireTime = other.acquireTime;
			lockStartTime = other.lockStartTime;
			lockstatus = other.lockstatus;
			isFriendly = other.isFriendly;
			lineOfSight = other.lineOfSight;
			outOfRange = other.outOfRange;
			position = other.position;
			dir = other.dir;
			dist = other.dist;
			hideTime = other.hideTime;
			engageTime = other.engageTime;
			losCheckTime = other.losCheckTime;
		}
	}

	public enum DelegateCommand
	{
		SortTargets,
		UpdateTargetInfo,
		CanBeBestTarget
	}
	/// <summary>
	/// Return value depends on cmd: a comparison for SortTargets, non-zero meaning true for
	/// CanBeBestTarget, ignored for UpdateTargetInfo.
	/// </summary>
	public delegate int TargetSystemDelegate(DelegateCommand cmd, TargetInfo tiA, TargetInfo tiB);

	[Header("General")]
	public float updateRate = 1f/15f;

	[Tooltip("Max Number of Targets. Set to zero to remove the limit.")]
	public int maxTargets = 4;

	[Header("References")]
	/// <summary>
	/// NetView assigned to this targeting system.
	/// </summary>
	public FNetView netView;

	/// <summary>
	/// The reference transform used to do all calculations
	/// </summary>
	[Tooltip("The reference transform used to do all calculations")]
	public Transform thisTransform;

	/// <summary>
	/// The reference transform where missiles will be spawned.
	/// </summary>
	/// <remarks>
	/// Serves as a base for <see cref="importanceOfTargetAngleOverDistance"/> property.
	/// </remarks>
	public Transform fireMouth;

	[Header("Targeting Sensor")]
	/// <summary>
	/// Targeting sensor to be used.
	/// </summary>
	/// <remarks>
	/// This field can be null, in that case every target
	/// is considered detectable.
	/// </remarks>
	public FTSysSensorBase sensor;

	public FPlayer owner;

	[Header("Target Sorting")]
	[Range(0f,1f)]
	[Tooltip("0: always choose closer targets over closer to pointer targets.\n1: always choose targets closer to pointer over closer targets.")]
	public float importanceOfTargetAngleOverDistance = 0.8f;

	[Header("Target Validation")]
	public FTargetConditional[] targetConditionals;

	public FTargetSorter[] targetSorters;

	[Header("Target Locking")]
	public bool lockFriendlyTargets = false;
	public bool lockTargetOnDetect = false;
	public float targetLockDelay = 0.0f;
	public bool dontWarnLockedTargets = false;
	public bool unlockTargetOnLost = true;

	[Header("Runtime")]
	public List<TargetInfo> actualTargets = new List<TargetInfo>();
	public float nextUpdateTime = 0f;
	protected bool targetListChanged = false;
	protected TargetSystemDelegate m_delegate = null;
	/// <remarks>
	/// The target currently locked by this targeting system, or null.
	/// </remarks>
	public TargetInfo lockedTarget
	{
		get
		{
			return m_lockedTarget;
		}
	}
	protected TargetInfo m_lockedTarget;
	protected TargetInfo lastBest;

	public virtual void SetTSysDelegate(TargetSystemDelegate del)
	{
		if (m_delegate == null)
		{
			m_delegate = del;
		}
		else
		{
			Debug.LogWarning("RegisterTSysDelegate called twice", gameObject);
		}
	}

	public virtual void UnsetTSysDelegate(TargetSystemDelegate del)
	{
		if (m_delegate == del)
		{
			m_delegate = null;
		}
	}

	public event Action targetListUpdated;
	public event Action<TargetInfo> targetDetected;
	public event Action<TargetInfo> targetLost;
	public event Action<TargetInfo, TargetInfoStatus> bestTargetLockStatusChanged;
	public event Action<TargetInfo, TargetInfoStatus, bool> anyTargetLockStatusChanged; // bool: whether the target info is the locked target

	public void PlayerSet(FPlayer player)
	{
		Internal_OwnerSet(player);

		// potential override
		owner = player;
	}

	protected virtual void Internal_OwnerSet(FPlayer player)
	{
	}
   
	protected void Awake()
	{
		// Cache references.
		if (netView == null)
		{
			netView = GetComponent<FNetView>();
		}
		if (thisTransform == null)
		{
			thisTransform = GetComponent<Transform>();
		}
		if (fireMouth == null)
		{
			fireMouth = thisTransform;
		}

		// Room for twice maxTargets plus one: new detections are added before TrimExcessTargets
		// cuts the list back.
		actualTargets = new List<TargetInfo>(maxTargets * 2 + 1);
	}

	protected void OnDestroy()
	{
	}

	protected void Update()
	{
		// Only ticks at defined update rate and if there is
		// authority (RPC) or is local.
		if ((netView == null || netView.IsLocal) &&
			Time.time >= nextUpdateTime)
		{
			// Sets next update time.
			SetNextUpdateTime();
			
			// ticks the "locking" system
			TickSystem();
		}
	}

	/// <summary>
	/// Order matters: the list is pruned, refilled, sorted and trimmed before locking picks the
	/// first acceptable entry.
	/// </summary>
	protected void TickSystem()
	{
		// Update information about targets in a new list,
		// works as a missile-friendly list.
		UpdateTargetList();

		if (actualTargets.Count > 0)
		{
			ProcessFinalTargetList();
		}

		SystemTick();

		if (targetListChanged)
		{
			targetListChanged = false;
			FireTargetListUpdatedEvent();
		}
	}

	protected void FireTargetListUpdatedEvent()
	{
		if (targetListUpdated != null)
		{
			targetListUpdated();
		}
	}

	protected virtual void SystemTick()
	{

	}

	protected virtual void ProcessFinalTargetList()
	{
		if (lockTargetOnDetect)
		{
			TargetInfo newBest = null;
			// iterate all over targetInfos, even if the prev best is still valid
			TargetInfo item;
			// actualTargets is already sorted, so the first entry accepted by CanBeBestTarget is
			// the best one.
			for (int i = 0; i < actualTargets.Count; i++)
			{
				item = actualTargets[i];
				if (CanBeBestTarget(item))
				{
					newBest = item;
					// found a good best target
					break;
				}
			}
			/// best target may be null
			/// if found, fire delegate when there are changes
			if (newBest != null)
			{
				/// We have a new or different best target
				if (newBest != lastBest)
				{
					/// use current time or start the locking delay
					newBest.lockStartTime = Time.time;
					lastBest = newBest;
				}
				if (!newBest.locked)
				{
					if (Time.time >= newBest.lockStartTime + targetLockDelay)
					{
						SetBestTargetLockStatus(newBest, TargetInfoStatus.Locked);
					}
					else if (!newBest.locking)
					{
						// if delay has not elapsed, set the state to "locking" or keep that one as is.
						SetBestTargetLockStatus(newBest, TargetInfoStatus.Locking);
					}
				}
			}
			else if (lastBest != null)
			{
				SetTargetStatus(lastBest, TargetInfoStatus.Unlocked);
				lastBest = null;
			}
		}
	}

	/// <summary>
	/// Delegated check for Boss FTSys implementations. If no delegate, always true.
	/// </summary>
	/// <param name="ti"></param>
	/// <returns></returns>
	protected virtual bool CanBeBestTarget(TargetInfo ti)
	{
		bool ret = true;
		if (m_delegate != null)
		{
			ret = m_delegate(DelegateCommand.CanBeBestTarget, ti, null) != 0;
		}
		if (ret)
		{
			// Don't lock onto friendlies
			ret = !ti.isFriendly || lockFriendlyTargets;
		}
		return ret;
	}

	protected void SetTargetStatus(TargetInfo target, TargetInfoStatus lockstatus)
	{
		TargetInfoStatus oldstatus = target.lockstatus;
		if (oldstatus != lockstatus)
		{
			target.lockstatus = lockstatus;

			// this "listset" change ensures the periodical use of FireTargetListUpdatedEvent if no missile weapon is present
			targetListChanged = true;

			// notices respective flags and fires events
			TargetStatusChanged(target, oldstatus);
		}
	}

	protected void TargetStatusChanged(TargetInfo ti, TargetInfoStatus oldstatus)
	{
		if (ti.lockstatus == TargetInfoStatus.Locked)
		{
			// if state is "locked", not "locking"
			if (ti.target != null && !dontWarnLockedTargets)
			{
				ti.target.LockedBy(this);
			}
		}
		else if (ti.lockstatus == TargetInfoStatus.Unlocked && ti.target != null)
		{
			// UnlockedBy fires only after a real lock, so a target that was only Locking gets no
			// unlock notice.
			if (!dontWarnLockedTargets && oldstatus == TargetInfoStatus.Locked)
			{
				ti.target.UnlockedBy(this);
			}
			// Clears m_lockedTarget before the event so handlers see that nothing is locked.
			if (m_lockedTarget == ti)
			{
				// unset the locked target
				m_lockedTarget = null;
				FireBestTargetStatusChangedEvent(ti, oldstatus);
			}
		}
		FireAnyTargetLockStatusChanged(ti, oldstatus);
	}

	protected virtual void FireAnyTargetLockStatusChanged(TargetInfo ti, TargetInfoStatus oldstatus)
	{
		if (anyTargetLockStatusChanged != null)
		// ti may be null when targetInfo gets reset as it is released to pool
		anyTargetLockStatusChanged(ti, oldstatus, ti != null && ti == m_lockedTarget);
	}

	/// <summary>
	/// Private method that is needed to handle the lockedTarget and dependent UI singleton operations based on that OUTSIDE the cost of subclassing implementations of these targeting systems.
	/// </summary>
	/// <param name="best"></param>
	/// <param name="lockstatus"></param>
	protected void SetBestTargetLockStatus(TargetInfo best, TargetInfoStatus lockstatus)
	{
		TargetInfoStatus oldstatus = best.lockstatus;
		if (oldstatus != lockstatus)
		{
			SetTargetStatus(best, lockstatus);
			// Only one target is locked at a time: the old locked target is unlocked before the
			// new one takes its place.
			if (best.locked && m_lockedTarget != best)
			{
				if (m_lockedTarget != null)
				{
					SetTargetStatus(m_lockedTarget, TargetInfoStatus.Unlocked);
				}
				m_lockedTarget = best;
			}
			FireBestTargetStatusChangedEvent(best, oldstatus);
			if (lockstatus != TargetInfoStatus.Unlocked)
			{
				// Moving to Locking or Locked resets every other entry except the best and the
				// locked one, so at most these two are not Unlocked.
				SetAllTargetsStatusButBestAndLocked(best, TargetInfoStatus.Unlocked);
			}
		}
	}

	/// <summary>
	/// Private method that keeps the integrity of this component and clean processing target list for next ticks
	/// </summary>
	/// <param name="best"></param>
	/// <param name="lockstatus"></param>
	protected void SetAllTargetsStatusButBestAndLocked(TargetInfo best, TargetInfoStatus lockstatus)
	{
		int n = actualTargets.Count;
		TargetInfo ti = null;
		for (int i = 0; i < n; i++)
		{
			ti = actualTargets[i];
			if (ti.lockstatus != lockstatus && ti != best && ti != m_lockedTarget)
			{
				SetTargetStatus(ti, lockstatus);
			}
		}
	}

	protected virtual void FireBestTargetStatusChangedEvent(TargetInfo ti, TargetInfoStatus oldstatus)
	{
		if (bestTargetLockStatusChanged != null)
		{
			bestTargetLockStatusChanged(ti, oldstatus);
		}
	}

	protected void OnEnable()
	{
		ResetSystem();
	}

	protected void OnDisable()
	{
		ClearTargetList();
	}

	/// <summary>
	/// Resets Targeting System and initializes its sensor.
	/// </summary>
	public void ResetSystem()
	{
		ClearTargetList();

		if (sensor != null)
		{
			sensor.InitializeSensor();
		}
	}

	protected void SetNextUpdateTime()
	{
		nextUpdateTime = Time.time + updateRate;
	}

	protected void UpdateTargetList()
	{
		// iterate the current target alert list and remove non-valid targets
		TargetInfo ti = null;
		// i is decremented after each removal so the element shifted into slot i is still tested.
		for (int i = 0; i < actualTargets.Count; i++)
		{
			// test fast conditionals
			ti = actualTargets[i];
			if (ti.target != null)
			{
				if (!IsTargetValidFast(ti.target) || !IsTargetValid(ti.target))
				{
					Internal_RemoveTargetAt(i);
					i--;
					continue;
				}
			}
			else
			{
				Internal_RemoveTargetAt(i);
				i--;
				continue;
			}
		}

		// iterate registered targets and process them to insert if necessary.
		// store in local variable
		List<FTarget> lst = FTargetManager.GetTargetList();
		int n2 = lst.Count;

		FTarget t;
		for (int i = 0; i < n2; i++)
		{
			t = lst[i];
			if (t != null)
			{
				// method only adds valid targets to list
				Internal_AddTarget(t);
			}
		}

		UpdateActualTargetInfos();
		SortActualTargets();
		TrimExcessTargets();
	}

	protected void UpdateActualTargetInfos()
	{
		TargetInfo ti = null;
		for (int i = 0; i < actualTargets.Count; i++)
		{
			ti = actualTargets[i];

			// Update its data.
			UpdateTargetInfos(ti);
						
			// invoke delegate
			if (m_delegate != null)
			{
				m_delegate(DelegateCommand.UpdateTargetInfo, ti, null);
			}
		}
	}
	
	/// <summary>
	/// Updates this specific target infos.
	/// </summary>
	/// <param name='ti'>
	/// Ti.
	/// </param>
	protected virtual void UpdateTargetInfos(TargetInfo ti)
	{
		if (owner != null && ti.target != null)
		{
			// A target counts as friendly when it has the same owner or its team is a teammate of
			// the owner's team.
			ti.isFriendly = owner == ti.target.owner || FTeamInfo.AreTeamMates(owner.teamId, ti.target.teamId);
		}
	}

	public bool AcquireTarget(FTarget t)
	{
		if (t != null && Internal_AddTarget(t))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds the target.
	/// </summary>
	/// <param name='t'>
	/// T.
	/// </param>
	/// <returns>
	/// True if the target was added or is already in the list.
	/// </returns>
	protected bool Internal_AddTarget(FTarget t)
	{
		int index = -1;
		// early test
		if (IsTargetValidFast(t))
		{
			// check for dups
			if ((index = actualTargets.FindIndex((x) => {return x.target == t;})) < 0)
			{
				// check if target is valid
				if (IsTargetValid(t))
				{
					// Pooled instance; every path that drops an entry from actualTargets must
					// release it back to the pool exactly once.
					TargetInfo ti = FClassPool<TargetInfo>.sharedPool.Alloc();
					ti.Set(t);
					actualTargets.Add(ti);
					targetListChanged = true;
					TargetDetected(ti);
					return true;
				}
			}
		}
		/// target not added
		return index >= 0;
	}

	/// <summary>
	/// Removes the target.
	/// </summary>
	/// <param name='t'>
	/// T.
	/// </param>
	public void LoseTarget(FTarget t)
	{
		int i;
		if ((i = actualTargets.FindIndex((x) => { return x.target == t; })) >= 0)
		{
			Internal_RemoveTargetAt(i);
		}
	}

	protected void Internal_RemoveTargetAt(int index)
	{
		TargetInfo ti = actualTargets[index];
		actualTargets.RemoveAt(index);
		targetListChanged = true;
		// SetTargetStatus runs after the entry leaves the list, so the locked-target events still
		// fire, but before it returns to the pool.
		if (unlockTargetOnLost)
		{
			SetTargetStatus(ti, TargetInfoStatus.Unlocked);
		}
		TargetLost(ti);
		ForgetReleasedInfo(ti);
		FClassPool<TargetInfo>.sharedPool.Release(ti);
	}

	private void ForgetReleasedInfo(TargetInfo ti)
	{
		if (lastBest == ti)
		{
			lastBest = null;
		}
		if (m_lockedTarget == ti)
		{
			m_lockedTarget = null;
		}
	}

	protected void TrimExcessTargets()
	{
		int n = actualTargets.Count;
		// Zero or negative maxTargets means no limit; for example with 4 allowed and 6 present,
		// the two lowest-ranked entries are released.
		if (maxTargets > 0 && n > maxTargets)
		{
			// Trimmed entries are released without status changes or lost events, so a trimmed
			// locked target does not raise unlock events.
			for (int i = maxTargets; i < n; i++)
			{
				ForgetReleasedInfo(actualTargets[i]);
				FClassPool<TargetInfo>.sharedPool.Release(actualTargets[i]);
			}
			actualTargets.RemoveRange(maxTargets, n - maxTargets);
		}
	}

	/// <summary>
	/// Clears the target list.
	/// </summary>
	/// <remarks>
	/// Releases the target infos back to the pool.
	/// </remarks>
	public void ClearTargetList()
	{
		int n = actualTargets.Count;
		for (int i = 0; i < n; i++)
		{
			SetTargetStatus(actualTargets[i], TargetInfoStatus.Unlocked);
			ForgetReleasedInfo(actualTargets[i]);
			FClassPool<TargetInfo>.sharedPool.Release(actualTargets[i]);
		}
		actualTargets.Clear();
		if (n > 0)
		{
			FireTargetListUpdatedEvent();
		}
	}

	/// <summary>
	/// Determines whether a given target is valid or not, but quickly.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the specified target passes the fast checks; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='target'>
	/// Target to test.
	/// </param>
	protected virtual bool IsTargetValidFast(FTarget target)
	{
		if (!target.enabled)
		{
			return false;
		}
		if (!target.isRegistered)
		{
			return false;
		}
		// A target sharing this system's owner is never tracked, so a player cannot target itself.
		if (target.owner != null && target.owner == this.owner)
		{
			return false;
		}
		if (target.dead)
		{
			return false;
		}
		// Every rule must pass: a target without a compared property is rejected.
		int n = targetConditionals.Length;
		for (int i = 0; i < n; i++)
		{
			FTargetConditional cond = targetConditionals[i];
			if (!cond.IsValidForTarget(target))
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Determines whether a given target is valid or not. Possibly expensive.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the specified target is detectable; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='target'>
	/// Target to test.
	/// </param>
	protected virtual bool IsTargetValid(FTarget target)
	{
		// DON'T use line of sight test at this isValid test, that may cause unexpected behaviour on target lock
		if (sensor != null)
		{
			return sensor.TestSensor(thisTransform, target);
		}

		// No sensor: every target is detectable.
		return true;
	}

	/// <summary>
	/// Raises the target detected event.
	/// </summary>
	/// <param name='ti'></param>
	protected void TargetDetected(TargetInfo ti)
	{
		// Subclass events
		Internal_TargetDetected(ti);

		// General event
		FireTargetDetectedEvent(ti);
	}

	protected virtual void Internal_TargetDetected(TargetInfo ti)
	{

	}

	/// <summary>
	/// Fires the target detected event.
	/// </summary>
	/// <param name="ti"></param>
	protected void FireTargetDetectedEvent(TargetInfo ti)
	{
		if (targetDetected != null)
		{
			targetDetected(ti);
		}
	}

	/// <summary>
	/// Raises the target lost event.
	/// </summary>
	/// <param name='ti'>
	/// Ti.
	/// </param>
	protected void TargetLost(TargetInfo ti)
	{
		// Subclass events
		Internal_TargetLost(ti);

		// General event
		FireTargetLostEvent(ti);
	}

	protected virtual void Internal_TargetLost(TargetInfo ti)
	{

	}

	/// <summary>
	/// Fires the target lost event.
	/// </summary>
	/// <param name="ti"></param>
	protected void FireTargetLostEvent(TargetInfo ti)
	{
		if (targetLost != null)
		{
			targetLost(ti);
		}
	}
	
	/// <summary>
	/// Sorts current actual targets.
	/// </summary>
	protected void SortActualTargets()
	{
		actualTargets.Sort((a, b) =>
		{
			int ret = TargetSorter(a, b);
			if (ret == 0)
			{
				// targetSorters are used only to break ties left by TargetSorter, in array order.
				for (int j = 0; j < targetSorters.Length; j++)
				{
					ret = targetSorters[j].CompareTargets(a.target, b.target);
					if (ret != 0)
					{
						return ret;
					}
				}
			}
			return ret;
		});
		targetListChanged = true;
	}

	protected int TargetSorter(TargetInfo a, TargetInfo b)
	{
		int ret = 0;

		// test null references
		if (a == b)
		{
			return 0;
		}
		if (a == null)
		{
			return 1;
		}
		if (b == null)
		{
			return -1;
		}

		// test null FTargets
		if (a.target == b.target)
		{
			return 0;
		}
		if (a.target == null)
		{
			return 1;
		}
		if (b.target == null)
		{
			return -1;
		}

		// test states
		if (a.target.dead && b.target.dead)
		{
			return 0;
		}
		if (a.target.dead)
		{
			return 1;
		}
		if (b.target.dead)
		{
			return -1;
		}

		if (m_delegate != null)
		{
			ret = m_delegate(DelegateCommand.SortTargets, a, b);
		}

		if (ret == 0)
		{
			ret = Internal_TargetSorter(a, b);

			if (ret == 0)
			{
				// Score is distance times (1 - alignment * weight), lowest first. With weight 0.8
				// a target 100 away straight ahead scores 20 and beats one 50 away off to the
				// side, which scores 50.
				Vector3 da = a.target._transform.position - fireMouth.position;
				Vector3 db = b.target._transform.position - fireMouth.position;
				float ma = da.magnitude;
				float mb = db.magnitude;
				// Divides by the distance; a target exactly at fireMouth gives NaN here.
				da /= ma;
				db /= mb;
				Vector3 forward = thisTransform.forward;
				float sa = Mathf.Max(0, Vector3.Dot(forward, da)); // positive or zero
				float sb = Mathf.Max(0, Vector3.Dot(forward, db)); // positive or zero
				sa = 1 - sa * importanceOfTargetAngleOverDistance;
				sb = 1 - sb * importanceOfTargetAngleOverDistance;
				ma *= sa;
				mb *= sb;
				ret = ma.CompareTo(mb);

				if (ret == 0)
				{
					ret = Internal_LastResortTargetSort(a, b);
					if (ret == 0)
					{
						// Debug message so we can notice if two targets are confusing the targeting system.
						if (Debug.isDebugBuild)
						{
							Debug.LogWarning("Targets are completely identical, sorting by id!");
						}
						// Identifier order keeps the sort deterministic when every other key ties.
						return a.target.identifier.CompareTo(b.target.identifier);
					}
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Internal_TargetSorter always operates on two non-null and sortable targets, no need to test anymore.
	/// </summary>
	/// <param name='a'>
	/// A.
	/// </param>
	/// <param name='b'>
	/// B.
	/// </param>
	protected virtual int Internal_TargetSorter(FTargetingSystem.TargetInfo a, FTargetingSystem.TargetInfo b)
	{
		// no sort applied
		return 0;
	}

	/// <summary>
	/// Sorts last-resort targets so even if all the other sorting returns equal values, targets could still be sorted, ensures targets are always sorted in the same order.
	/// </summary>
	/// <returns>
	/// The last resort target sort.
	/// </returns>
	/// <param name='a'>
	/// A.
	/// </param>
	/// <param name='b'>
	/// B.
	/// </param>
	protected virtual int Internal_LastResortTargetSort(FTargetingSystem.TargetInfo a, FTargetingSystem.TargetInfo b)
	{
		// no last resort sort applied
		return 0;
	}
}
