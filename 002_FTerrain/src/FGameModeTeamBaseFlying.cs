/*
 * Moves a flying team base through a series of positions as its targets fall, and can drop it
 * under gravity when it dies.
 */
using UnityEngine;

public class FGameModeTeamBaseFlying : FGameModeTeamBase {
    public Transform[] positions;
    public FRigidbodyLerpBack rigidController;
    public bool notKinematicOnDeath = false;
    public override void Awake() {
        base.Awake();
        if (this.rigidController == null) {
            this.rigidController = base.gameObject.GetComponent<FRigidbodyLerpBack>();
        }
    }
    public override void UpdateTargets()
    {
        base.UpdateTargets();
        // deadCounter picks the next position: with 3 positions and 1 dead target the controller
        // targets positions[1]; counts at or beyond the array length leave the target unchanged.
        if (this.rigidController != null && this.positions.Length > this.deadCounter && deadCounter >= 0) {
            this.rigidController.tgtPosition = this.positions[this.deadCounter].position;
        }
    }

    /// <summary>
    /// With notKinematicOnDeath set, physics and gravity take over the body and the controller is
    /// disabled.
    /// </summary>
    public override void BaseDead()
    {
        base.BaseDead();
        if (notKinematicOnDeath && this.rigidbody != null) {
            this.rigidbody.isKinematic = false;
            this.rigidbody.useGravity = true;
            if (this.rigidController != null) {
                this.rigidController.enabled = false;
            }
        }
    }
}
