/*
 * Drives one on-screen arrow that points from the local player toward an FTarget and tints it by
 * allegiance. SetTarget stores the target and picks friendly or enemy material, with an alarm for
 * missiles. UpdatePosition is meant to be called repeatedly: it turns the arrow toward the target,
 * shows an up/down height marker and, when enabled, scales the graphic by distance. Toggle shows
 * or hides the whole object and re-checks the material on show. RemoveTarget clears the target and
 * hides the arrow. Missing target, inactive target or no local player make the update calls do
 * nothing or report failure.
 */
using UnityEngine;

public class FGUINavigationArrow_Target : MonoBehaviour {
    private Transform thisTransform;
    private GameObject thisGo;
    public bool active;

    public float rotationSpeed = 10f;

    public Transform heightLine;
    private GameObject heightLineGo;

    public FTarget target;
    /// <summary>
    /// Kept in step with target by SetTarget and RemoveTarget; the update methods test this flag
    /// rather than target itself.
    /// </summary>
    public bool hasTarget;
    public float actualDistance;

    public float minHeightDiff = 50f;
    public Vector3 localUpRotation;
    public Vector3 localDownRotation;

    public Material friendlyMat;
    public Material enemyMat;

    public Renderer[] renderers;

    public bool scaleWithDistance;
    public Vector3 maxScale = new Vector3(1f, 1f, 1f);
    public Vector3 minScale = new Vector3(0.1f, 0.1f, 0.1f);
    public Vector2 distanceRange = new Vector2(100f, 2000f);
    public float minScaleMultiplier;

    public Transform graphicRoot;

    private Vector3 wScale;
    /// <summary>
    /// Width of distanceRange, cached in Awake for the scale formula; with the default (100, 2000)
    /// it is 1900, and later edits to distanceRange are not reflected.
    /// </summary>
    private float dR;

    /// <summary>
    /// Makes LockSound play the alarm once per missile lock; only RemoveTarget on a missile target
    /// clears it.
    /// </summary>
    private bool sndPlayed;

    // Use this for initialization
    public void Awake() {
        thisTransform = transform;
        thisGo = gameObject;
        heightLineGo = heightLine.gameObject;

        // Renderers assigned in the inspector win; otherwise every Renderer under this object is
        // collected so SetMaterial can recolor them all.
        if (renderers == null || renderers.Length == 0) {
            renderers = thisGo.GetComponentsInChildren<Renderer>();
        }

        dR = distanceRange.y - distanceRange.x;
    }

    public void SetTarget(FTarget tgt) {
        target = tgt;
        hasTarget = true;

        TargetMatCheck();
    }

    /// <summary>
    /// Needs a non-null target. A missile is always shown as enemy and sounds the lock alarm
    /// whatever its team; any other target is enemy only when its owner's teamId differs from the
    /// local player's. A target with no owner keeps the current material.
    /// </summary>
    public void TargetMatCheck() {
        if (target.owner != null) {
            if (target.targetType == FTarget.TargetType.Missile) {
                SetMaterial(enemyMat);
                LockSound();
            } else {
                if (target.owner.teamId != GameController.localPlayer.teamId) {
                    SetMaterial(enemyMat);
                } else {
                    SetMaterial(friendlyMat);
                }
            }
        }
    }

    public void SetMaterial(Material mat) {
        if (renderers != null) {
            for (int a = 0; a < renderers.Length; a++) {
                if (renderers[a] != null) {
                    // sharedMaterial is assigned, so no per-renderer material copy is created.
                    renderers[a].sharedMaterial = mat;
                }
            }
        }
    }

    public void RemoveTarget() {
        if (target != null) {
            // Only missile targets reset the alarm flag, so the next missile lock sounds again.
            if (target.targetType == FTarget.TargetType.Missile) {
                sndPlayed = false;
            }
        }

        target = null;
        hasTarget = false;

        if (active) {
            Toggle(false);
        }
    }

    public void Toggle(bool st) {

        active = st;

        thisGo.SetActive(st);

        if (st) {
            // Material is re-evaluated on every show, so the tint matches the current target even
            // if it changed while hidden.
            TargetMatCheck();
        }
    }

    public void ProcessDistance() {
        if (hasTarget && GameController.localPlayer != null) {
            if (target._gameObject.activeInHierarchy) {
                actualDistance = Mathf.Abs((GameController.localPlayer._transform.position - target._transform.position).magnitude);
            } else {
                // Sentinel for an inactive target; callers comparing distances must treat a
                // negative value as no distance.
                actualDistance = -999f;
            }
        }
    }

    /// <summary>
    /// Returns false when there is no target, no local player or the target object is inactive,
    /// leaving the arrow untouched; returns true after rotation, height marker and scale have been
    /// updated.
    /// </summary>
    public bool UpdatePosition() {
        if (hasTarget && GameController.localPlayer != null) {
            if (target._gameObject.activeInHierarchy == false) {
                return false;
            }

            Vector3 tPos = target._transform.position - GameController.localPlayer._transform.position;

            // With minHeightDiff 50: a target 80 above shows the marker at localUpRotation, 80
            // below at localDownRotation, and 30 above hides it.
            if (Mathf.Abs(tPos.y) > minHeightDiff) {
                if (!heightLineGo.activeSelf) {
                    heightLineGo.SetActive(true);
                }

                if (tPos.y > minHeightDiff) {
                    heightLine.localEulerAngles = localUpRotation;
                } else if (tPos.y < -minHeightDiff) {
                    heightLine.localEulerAngles = localDownRotation;
                }
            } else {
                heightLineGo.SetActive(false);
            }

            actualDistance = Mathf.Abs((GameController.localPlayer._transform.position - target._transform.position).magnitude);

            if (scaleWithDistance) {
                // Maps distance to 1 at the near end and 0 at the far end. With range (100, 2000):
                // 100 or closer gives 1 (maxScale), 2000 or farther gives 0 (minScale), 1050 gives
                // 0.5, halfway between.
                float a = 1f - ((Mathf.Clamp(actualDistance, distanceRange.x, distanceRange.y) - distanceRange.x) / dR);

                wScale = Vector3.Lerp(minScale, maxScale, a);
                if (target.targetType == FTarget.TargetType.Missile) {
                    // Missile arrows are drawn three times the distance-based size.
                    wScale *= 3f;
                }
                graphicRoot.localScale = wScale;
            }

            // Converting into the player's local space makes the yaw relative to the player's
            // facing rather than to world north.
            Vector3 targetRot = GameController.localPlayer._transform.InverseTransformDirection(tPos);
            Vector3 nRot = thisTransform.localEulerAngles;
            Quaternion qrot = Quaternion.LookRotation(targetRot, Vector3.up);
            nRot.y = qrot.eulerAngles.y;
            // LerpAngle takes the short way round 0/360. With rotationSpeed 10 at a 0.016 s frame
            // it closes about 16% of the remaining angle per frame, giving an easing turn.
            nRot.y = Mathf.LerpAngle(thisTransform.localEulerAngles.y, nRot.y, Time.deltaTime * rotationSpeed);
            thisTransform.localEulerAngles = nRot;

            return true;
        }

        return false;
    }

    public void LockSound() {
        if (!sndPlayed) {
            GuiSoundController.PlayClip("LockAlarm");
            sndPlayed = true;
        }
    }
}
