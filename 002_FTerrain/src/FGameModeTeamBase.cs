/*
 * Treats a group of targets as one team base. It subscribes to each target's onDestroyed and
 * recounts the dead targets on every destruction; when all are gone it marks itself dead. After
 * destructionTime seconds it completes the linked area objective for the last killer and raises
 * onBaseDestroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGameModeTeamBase : MonoBehaviour {
    public List<FGameModeTarget> mainTargets;
    protected int deadCounter = 0;
    public FGameModeAreaObjective areaObjective;

    public int teamId;
    
    public float destructionTime = 0.0f;

    public bool alive = true;
    public bool gatherTargetsOnAwake = true;

    public Action<FGameModeTeamBase> onBaseDestroyed;
    /// <summary>
    /// Prevents subscribing twice or removing handlers twice.
    /// </summary>
    protected bool eventsRegistered = false;
    FPlayer lastKiller;

    protected virtual void RegisterEvents() {
        if (this.eventsRegistered) {
            return;
        }
        if (this.mainTargets != null) {
            for (int i = 0; i < mainTargets.Count; i++) {
                if (mainTargets[i] != null) {
                    mainTargets[i].onDestroyed += this.TargetDestroyed;
                }

            }
        }

        this.eventsRegistered = true;
    }
    protected virtual void DeRegisterEvents() {
        if (!this.eventsRegistered) {
            return;
        }
        if (this.mainTargets != null) {
            for (int i = 0; i < mainTargets.Count; i++) {
                if (mainTargets[i] != null) {
                    mainTargets[i].onDestroyed -= this.TargetDestroyed;
                }

            }
        }

        this.eventsRegistered = false;

    }


    /// <summary>
    /// When gathering is enabled, appends every FGameModeTarget on this object and its children to
    /// mainTargets. It must run before RegisterEvents so the gathered targets get subscribed, which
    /// is the order Awake uses.
    /// </summary>
    protected virtual void GatherTargets() {
        if (!this.gatherTargetsOnAwake) {
            return;
        }
        if (this.mainTargets == null) {
            this.mainTargets = new List<FGameModeTarget>();
        }
        FGameModeTarget[] ss = base.gameObject.GetComponentsInChildren<FGameModeTarget>();
        if (ss != null) {
            for (int i = 0; i < ss.Length; i++) {
                this.mainTargets.Add(ss[i] as FGameModeTarget);
            }
        }
    }

    // Use this for initialization
    public virtual void Awake() {
        GatherTargets();
        RegisterEvents();
        this.alive = true;
    }
    public void OnDestroy() {
        DeRegisterEvents();

        this.onBaseDestroyed = null;
    }

    protected virtual void TargetDestroyed(FGameModeTarget tgt, FPlayer destroyer) {
        this.lastKiller = destroyer;
        UpdateTargets();
    }

    /// <summary>
    /// Null entries count as dead, since a destroyed target becomes null. An empty list also
    /// passes, because 0 dead equals 0 targets. With 3 targets, one dead and one null gives a count
    /// of 2, so the base stays alive.
    /// </summary>
    public virtual void UpdateTargets() {
        if (mainTargets != null) {
             this.deadCounter = 0;
            for (int i = 0; i < mainTargets.Count; i++) {
                if (mainTargets[i] != null) {
                    if (!mainTargets[i].alive) {
                        deadCounter++;
                    }
                } else {
                    deadCounter++;
                }
            }
            if (deadCounter == this.mainTargets.Count) {
                BaseDead();
            }
        }
    }

    /// <summary>
    /// The alive flag makes the death run only once; the notification is delayed by
    /// destructionTime.
    /// </summary>
    public virtual void BaseDead() {
        if (!this.alive) {
            return;
        }
        this.alive = false;
        this.Invoke("CommunicateDeath", this.destructionTime);
    }

    /// <summary>
    /// lastKiller is whoever destroyed the most recent target.
    /// </summary>
    protected virtual void CommunicateDeath() {
        if (this.areaObjective != null) {
            this.areaObjective.Completed(this.lastKiller);
        }
        if (this.onBaseDestroyed != null) {
            this.onBaseDestroyed(this);
        }
    }
}
