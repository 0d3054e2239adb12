/*
 * Switches a door between two stored poses and keeps related scene state in step. Rotation doors
 * set doorTr's world rotation, Position doors set its world position, and Animation doors move no
 * transform. Opening and closing also set the occlusion portal, the hint object and the two object
 * lists. RegisterOpened and RegisterClosed capture doorTr's current pose as the open or closed
 * pose.
 */
using UnityEngine;

public class FScenarioDoor : MonoBehaviour{

    public string name;
    public FScenarioDoorType type;
    public int doorId;
    public Transform doorTr;
    public Quaternion closedRotation;
    public Quaternion openedRotation;

    public Vector3 closedPosition;
    public Vector3 openedPosition;

    public bool ignoreController;

    public GameObject doorHint;
    public bool showHint;

    public GameObject[] toEnableOnOpen;
    public GameObject[] toEnableOnClose;

    [Header("Occlusion")]
    public OcclusionPortal portal;

    public void OpenDoor() {
        switch (type) {
            case FScenarioDoorType.Rotation:
                doorTr.rotation = openedRotation;
                break;
            case FScenarioDoorType.Position:
                doorTr.position = openedPosition;
                break;
            case FScenarioDoorType.Animation:
                break;
        }

        if (portal != null) portal.open = true;

        ToggleHint(false);

        HandleObjects(true);
    }
                          
    public void CloseDoor()	 {
        switch (type) {
            case FScenarioDoorType.Rotation:
                doorTr.rotation = closedRotation;
                break;
            case FScenarioDoorType.Position:
                doorTr.position = closedPosition;
                break;
            case FScenarioDoorType.Animation:
                break;
        }

        if (portal != null) portal.open = false;
        // Closing shows the hint only when showHint is set, while opening always hides it.
        if (showHint)
            ToggleHint(true);

        HandleObjects(false);
    }

    /// <summary>
    /// True means open: toEnableOnOpen objects are activated and toEnableOnClose objects are
    /// deactivated. False does the reverse. Null entries are skipped.
    /// </summary>
    public void HandleObjects(bool doorStatus) {
        for (int i = 0; i < toEnableOnOpen.Length; i++) {
            if (toEnableOnOpen[i] != null)
                toEnableOnOpen[i].SetActive(doorStatus);
        }

        for (int i = 0; i < toEnableOnClose.Length; i++) {
            if (toEnableOnClose[i] != null)
                toEnableOnClose[i].SetActive(!doorStatus);
        }
    }               
       
    public void HintSetup(bool sH) {
        showHint = sH;
        ToggleHint(showHint);       
    }

    public void ToggleHint(bool st) {
        if (doorHint != null)
            doorHint.SetActive(st);
    }

    /// <summary>
    /// Stores both rotation and position whatever the door type, so every kind of door is captured
    /// the same way.
    /// </summary>
    public void RegisterOpened() {
		openedRotation = doorTr.rotation;
		openedPosition = doorTr.position;
	}
	public void RegisterClosed() {
		closedRotation = doorTr.rotation;
		closedPosition = doorTr.position;
	}   
 }
