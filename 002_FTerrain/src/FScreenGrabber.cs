/*
 * Runs a per-frame input loop that toggles a paused free-camera mode: pauseKey swaps
 * Time.timeScale for timeScaleToSet and gathers the transforms under the active camera's parent,
 * movement and arrow keys then move and turn them, and captureKey hides the game GUI and saves a
 * screenshot. Leaving the mode puts each gathered transform back to a zero local pose and restores
 * the saved time scale. The loop starts in Start and can be restarted with RestartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System;

public class FScreenGrabber : MonoBehaviour
{
    public string SaveFolder;
    public AudioClip captureSound;
    public KeyCode captureKey = KeyCode.Space;
    public KeyCode pauseKey = KeyCode.X;
    public float speed = .1f;
    public float rotSpeed = .01f;
    public float timeScaleToSet;
    /// <summary>
    /// 0 is normal play and 1 is the paused free-camera mode; no other value is used.
    /// </summary>
    private int state = 0;
    private float timeScale;
    /// <summary>
    /// Filled on entering mode 1 and includes the parent itself, since GetComponentsInChildren also
    /// returns the calling object's own component; null before the first toggle.
    /// </summary>
    private Transform[] camTrs;
	// Use this for initialization
	void Start () 
    {
        StartCoroutine(UpdateCoroutine());
	}

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Yielding null once per pass makes the loop run once per frame, like Update.
    /// </summary>
    IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            if (Input.GetKeyUp(pauseKey))
            {
                if (state == 0)
                {
                    // The current scale is saved first so leaving the mode can restore it.
                    timeScale = Time.timeScale;
                    Time.timeScale = timeScaleToSet;
                    camTrs = GameController.actualCameraTransform.parent.GetComponentsInChildren<Transform>();
                    state = 1;
                }
                else if (state == 1)
                {
                    // Only the local pose is reset, so each transform ends up sitting exactly on
                    // its parent.
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.localPosition = Vector3.zero;
                        camTr.localRotation = Quaternion.identity;
                    }
                    Time.timeScale = timeScale;
                    state = 0;
                }
            }
            if (state == 1)
            {
                if (Input.GetKeyUp(captureKey))
                {
                    StartCoroutine(CaptureScreen());
                }
                // Steps are per frame and not scaled by deltaTime, so movement still works when
                // timeScaleToSet is 0; with speed 0.1, holding W for 60 frames moves each
                // transform 6 units along its local forward.
                if (Input.GetKey(KeyCode.W))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(speed * Vector3.forward, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.S))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(-speed * Vector3.forward, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.A))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(-speed * Vector3.right, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.D))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(speed * Vector3.right, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.G))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(speed * Vector3.up, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.H))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Translate(-speed * Vector3.up, Space.Self);
                    }
                }
                // Yaw turns about world up while pitch below turns about each transform's own
                // right axis; rotSpeed 0.01 gives 0.01 * 360 = 3.6 degrees per frame.
                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Rotate(Vector3.up, -rotSpeed * 360, Space.World);
                    }
                }
                if (Input.GetKey(KeyCode.RightArrow))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Rotate(Vector3.up, rotSpeed * 360, Space.World);
                    }
                }
                if (Input.GetKey(KeyCode.UpArrow))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Rotate(Vector3.right, -rotSpeed * 360, Space.Self);
                    }
                }
                if (Input.GetKey(KeyCode.DownArrow))
                {
                    foreach (Transform camTr in camTrs)
                    {
                        camTr.Rotate(Vector3.right, rotSpeed * 360, Space.Self);
                    }
                }
            }
            yield return null;
        }
    }

    IEnumerator CaptureScreen()
    {
        // The name joins the current game mode and track names with a timestamp whose slashes and
        // colons are replaced.
        string screenName = String.Format("{0}-{1}-{2}", FGameData.actualGameMode.name, FGameData.actualTrack.name, DateTime.Now.ToString().Replace("/", "-").Replace(":", "."));
        if (string.IsNullOrEmpty(SaveFolder)) SaveFolder = string.Empty;
        // A backslash separator is used here when a folder is set.
        string completePath = string.IsNullOrEmpty(SaveFolder) ? string.Format("{0}.png", screenName) : string.Format("{0}\\{1}.png", SaveFolder, screenName);
        // The GUI is hidden first, then one frame plus the end of the next is waited so the
        // screenshot is taken of a frame drawn without it.
        GameController.sceneGUIController.ToggleGameGUI(false);
        yield return null;
        yield return new WaitForEndOfFrame();
        Application.CaptureScreenshot(completePath);
        if (captureSound) AudioSource.PlayClipAtPoint(captureSound, transform.position);
        GameController.sceneGUIController.ToggleGameGUI(true);
        yield return null;
        Debug.Log("Screen captured to '" + completePath + "'");
    }

    /// <summary>
    /// Stops every coroutine on this component, including a capture in progress, then starts a
    /// fresh loop; state, camTrs and the time scale are left as they were.
    /// </summary>
    public void RestartCoroutine()
    {
        StopAllCoroutines();
        StartCoroutine(UpdateCoroutine());
    }

}
