/*
 * Makes an objective destructible: it has health, takes damage from shots or from network events,
 * and when health reaches zero it notifies listeners, completes the objective and deactivates
 * itself. ShotHit filters the shooter, may broadcast the damage through the FNetView, and then
 * applies it locally. Copies that receive the broadcast apply it in OnRawNetEvent without those
 * filters. The rigidbody stays kinematic until a hit with force releases it.
 */
using UnityEngine;
using System;

public class FGameModeTarget: FGameModeAreaObjective {

    public FNetView netView;
    public float health = 100.0f;
    public bool allowDamageFromScenario = false;
    public bool allowFriendlyFire = false;
    public int teamId = -1;

    public bool needs_death_sound = false;
    public FGeneralSoundEmitter soundEmitter;

    bool deactivated = false;

    /// <summary>
    /// Health of exactly 0 counts as dead.
    /// </summary>
    public bool alive {
        get {
            return health > 0.0f;
        }
    }
    protected Rigidbody this_rigidbody;

    public bool handleIsKinematic = true;
    public bool handleParenting = false;
    public float deactivationTime = 0.0f;

    public FSound deathSound;

    /// <summary>
    /// Fired once per death with the target and the damage owner; FGameModeTeamBase subscribes to
    /// it.
    /// </summary>
    public Action<FGameModeTarget, FPlayer> onDestroyed;

    /// <summary>
    /// When handleIsKinematic is set, pins the rigidbody until the first hit with force. Fills in
    /// any missing sound emitter and net view from this object before subscribing to network
    /// events.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        this_rigidbody = this.GetComponent<Rigidbody>();

        if (this.handleIsKinematic && this_rigidbody != null) {
            this_rigidbody.isKinematic = true;
        }

        if (soundEmitter == null) {
            soundEmitter = this.GetComponent<FGeneralSoundEmitter>();
        }
        if (netView == null) {
            this.netView = this.GetComponent<FNetView>();
        }

        if (netView != null) {
            netView.OnNetworkEvent += this.OnRawNetEvent;
        }
    }
    /// <summary>
    /// Unsubscribes from the net view and drops all onDestroyed listeners.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (netView != null) {
            netView.OnNetworkEvent -= this.OnRawNetEvent;
        }

        this.onDestroyed = null;
    }


    /// <summary>
    /// Applies received damage with no shooter or team filtering.
    /// </summary>
    private void OnRawNetEvent(FNetEvent netEvent) {
        switch (netEvent.Method) {
            case (int)FNetEvent.Base.ApplyDamage:

                FDamage damage = netEvent.GetArg<FDamage>(0);
                if (damage != null) {
                    this.ApplyDamageUnchecked(damage);
                }

                break;
        }
    }
    /// <summary>
    /// Filters in order: scenario hits unless allowed, then, when friendly fire is off, ownerless
    /// damage and teammates. The null-owner check runs before pl.teamId is read. CanApplyDamage
    /// decides using whether the net view is local; applyBload asks for a network broadcast as
    /// well.
    /// </summary>
    public void ShotHit(FDamagerBase damager)
    {
        FPlayer pl = damager.damage.Owner;

        if (!this.allowDamageFromScenario && pl == GameController.scenarioPlayer) {
            return;
        }
        if (!this.allowFriendlyFire && pl == null) {
            return;
        }
        
        if (!this.allowFriendlyFire && FTeamInfo.AreTeamMates(teamId, pl.teamId)) {
            return;
        }

        bool applyBload;
        if (!damager.damage.CanApplyDamage(FNetView.NetViewIsLocal(this.netView), out applyBload)) {
            return;
        }

        if (applyBload && this.netView != null) {
            this.netView.Event((int)FNetEvent.Base.ApplyDamage, damager.damage);
        }

        ApplyDamageUnchecked(damager.damage);
    }
    /// <summary>
    /// wasAlive is read before subtracting, so Die runs only on the change from alive to dead.
    /// Health 30 hit for 50 becomes -20 and dies; later hits keep it below zero without a second
    /// Die.
    /// </summary>
    protected void ApplyDamageUnchecked(FDamage damage) {
        bool wasAlive = this.alive;

        this.health -= damage.damage;

        // Hit forces with a squared magnitude of 0.001 or less are ignored.
        if (this_rigidbody != null && damage.hitForce.sqrMagnitude > 0.001f) {
            if (this_rigidbody.isKinematic && this.handleIsKinematic) {
                this_rigidbody.isKinematic = false;
            }
            if (!this_rigidbody.isKinematic) {
                this_rigidbody.AddForceAtPosition(damage.hitForce, damage.hitPoint);
            }
        }


        if (wasAlive && !this.alive) {
            this.Die(damage);
        }
    }
    /// <summary>
    /// Listeners are told first, then the sound plays, the target is unparented and completion is
    /// credited to the damage owner; deactivation waits deactivationTime seconds.
    /// </summary>
    protected virtual void Die(FDamage damage) {
        if (this.onDestroyed != null) {
            this.onDestroyed(this, damage.Owner);
        }

        if (this.needs_death_sound) {
            FMainAudioController.PlayClipAtPositionWithCustomProperties(
                new AudioSourceProps(deathSound, this.transform.position, FAudioLayer.Effects)
                );
        }
        if (handleParenting) {
            this.gameObject.transform.parent = null;
        }
        this.Completed(damage.Owner);
        this.Invoke("DeActivateObj", deactivationTime);
    }

    /// <summary>
    /// The flag makes deactivation happen at most once.
    /// </summary>
    protected virtual void DeActivateObj() {
        if (!this.deactivated) {
            this.gameObject.SetActive(false);
            this.deactivated = true;
        }
    }
}
