/*
 * Chains two targeting systems: the inner one detects and locks, and this outer one mirrors its
 * results. Awake subscribes once to the inner system's detect, lost and lock-status events, and
 * OnDestroy removes those handlers; eventsRegistered stops either step from running twice. Inner
 * detections add or update outer targets, inner lock changes are copied onto the matching outer
 * entry, and outer losses are pushed back down. OnEnable splits the settings: inner locks on
 * detect and keeps targets when lost, outer does neither. Owner and delegate changes go to both
 * systems.
 */
using UnityEngine;

public class FDoubleTSys : FTargetingSystem {
	[Header("Double Frustum System")]
	public FTargetingSystem innerSystem;
	
	private bool eventsRegistered;
	
	protected new void Awake() {
		base.Awake();
		if (!eventsRegistered) {
			eventsRegistered = true;
			
			innerSystem.bestTargetLockStatusChanged += OnInnerSystemBestTargetStatusChanged;
			innerSystem.targetLost += OnInnerSystemTargetLost;
			innerSystem.targetDetected += OnInnerSystemTargetDetected;
		}
	}
	
	protected new void OnDestroy() {
		base.OnDestroy();
		if (eventsRegistered) {
			eventsRegistered = false;
			
			innerSystem.bestTargetLockStatusChanged -= OnInnerSystemBestTargetStatusChanged;
			innerSystem.targetLost -= OnInnerSystemTargetLost;
			innerSystem.targetDetected -= OnInnerSystemTargetDetected;
		}
	}
	
	void OnInnerSystemBestTargetStatusChanged(FTargetingSystem.TargetInfo ti, FTargetingSystem.TargetInfoStatus oldstatus) {
		// Inner and outer keep separate TargetInfo objects, so entries are matched by their
		// target, not by reference.
		FTargetingSystem.TargetInfo t = actualTargets.Find(x => x.target == ti.target);
		if (t != null) {
			SetBestTargetLockStatus(t, ti.lockstatus);
		}
	}
	
	void OnInnerSystemTargetLost(FTargetingSystem.TargetInfo ti) {
		FTargetingSystem.TargetInfo t = actualTargets.Find(x => x.target == ti.target);
		// Only an outer entry still mid-lock falls back to Unlocked; entries in any other status
		// keep it.
		if (t != null && t.lockstatus == FTargetingSystem.TargetInfoStatus.Locking) {
			SetTargetStatus(t, FTargetingSystem.TargetInfoStatus.Unlocked);
		}
	}
	
	void OnInnerSystemTargetDetected(FTargetingSystem.TargetInfo ti) {
		FTargetingSystem.TargetInfo t = actualTargets.Find(x => x.target == ti.target);
		if (t != null) {
			ti.Copy(t);
		} else {
			AcquireTarget(ti.target);
		}
	}
	
	protected new void OnEnable() {
		base.OnEnable();
		
		innerSystem.enabled = true;
		innerSystem.lockTargetOnDetect = true;
		innerSystem.unlockTargetOnLost = false;
		innerSystem.dontWarnLockedTargets = true;
		
		// Set this behaviour state:
		lockTargetOnDetect = false;
		unlockTargetOnLost = true;
	}
	
	protected new void OnDisable() {
		base.OnDisable();
		innerSystem.enabled = false;
	}
	
	protected override void Internal_OwnerSet(FPlayer player) {
		base.Internal_OwnerSet(player);
		innerSystem.PlayerSet(player);
	}
	
	protected override void Internal_TargetLost(FTargetingSystem.TargetInfo ti) {
		base.Internal_TargetLost(ti);
		innerSystem.LoseTarget(ti.target);
	}

	public override void SetTSysDelegate(TargetSystemDelegate del) {
		base.SetTSysDelegate(del);
		innerSystem.SetTSysDelegate(del);
	}

	public override void UnsetTSysDelegate(TargetSystemDelegate del) {
		base.UnsetTSysDelegate(del);
		innerSystem.UnsetTSysDelegate(del);
	}
}
