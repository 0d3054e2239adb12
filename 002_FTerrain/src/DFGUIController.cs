/*
 * Pauses and resumes the game with Escape, switching between a main menu root ("UI Root") and a
 * run-time root ("UI Root Run"). Start must run first: it finds both roots by name, hides the main
 * root and caches their GUI and input managers, logging a warning for any that are missing.
 * PauseGame saves the time scale, freezes time and audio, shows the main root and disables run
 * input. UnPauseGame reverses each step. currentMenuPosition records which of the two states is
 * active.
 */
using UnityEngine;

public class DFGUIController : MonoBehaviour
{
    public enum MenuPosition
    {
        None,
        Main
    }

    /// <summary>
    /// Time scale in effect when the game was last paused, restored on unpause; for example, a 0.5
    /// slow-motion scale survives a pause instead of resetting to 1.
    /// </summary>
    float savedTimeScale;
    /// <summary>
    /// None means the game is running and Main means it is paused with the main menu shown.
    /// </summary>
    MenuPosition currentMenuPosition;
    GameObject uiRootGO = null;
    GameObject uiRootGORun = null;

    dfGUIManager _dfGUIManager = null;
    dfGUIManager _dfGUIManagerRun = null;

    dfInputManager _dfInputManager = null;
    dfInputManager _dfInputManagerRun = null;

    dfSprite batteryCell;
    dfLabel itemLabel;

    void Start()
    {
        savedTimeScale = Time.timeScale;
        currentMenuPosition = MenuPosition.None;

        // Get the main UI Root dfControl
        uiRootGO = GameObject.Find("UI Root");
        if (uiRootGO == null)
        {
            Debug.LogWarning("DFGUIController: uiRootGO is null");
        }
        else
        {
            _dfGUIManager = uiRootGO.GetComponent<dfGUIManager>();
            if (_dfGUIManager == null)
                Debug.LogWarning("DFGUIController: _dfGUIManager is null");


            // The main menu root starts hidden so play begins in run mode until PauseGame shows
            // it.
            uiRootGO.SetActive(false);

            _dfInputManager = uiRootGO.GetComponent<dfInputManager>();
            if (_dfInputManager == null)
                Debug.LogWarning("DFGUIController: _dfInputManager is null");

        }

        // Get the Run UI Root dfControl
        uiRootGORun = GameObject.Find("UI Root Run");
        if (uiRootGORun == null)
        {
            Debug.LogWarning("DFGUIController: uiRootGORun is null");
            return;
        }
        else
        {
            _dfGUIManagerRun = uiRootGORun.GetComponent<dfGUIManager>();
            if (_dfGUIManagerRun == null)
                Debug.LogWarning("DFGUIController: _dfGUIManagerRun is null");

            _dfInputManagerRun = uiRootGORun.GetComponent<dfInputManager>();
            if (_dfInputManagerRun == null)
                Debug.LogWarning("DFGUIController: _dfInputManagerRun is null");
        }
    }

    void LateUpdate()
    {
        // DFGUIController listens for Escape to pause game and open up main menu
        if (Input.GetKeyDown("escape"))
        {
            // One key toggles both ways: from None it pauses, from Main it resumes.
            switch (currentMenuPosition)
            {
                case MenuPosition.None:
                    PauseGame();
                    break;

                case MenuPosition.Main:
                    UnPauseGame();
                    break;
            }
        }
    }

    #region dfGUI events

    public void Test()
    {
        Debug.Log("Test() CALLED");

        UnPauseGame();
    }

    public void Test_Round()
    {
        Debug.Log("Test_Round() CALLED");

        UnPauseGame();
    }

    public void Test_Rect()
    {
        Debug.Log("Test_Rect() CALLED");

        UnPauseGame();
    }

    public void Test_Alpha()
    {
        // Unlike the other handlers, this one only logs and leaves the game paused.
        Debug.Log("Test_Alpha() CALLED");
    }

    #endregion

    #region Public Methods

    public void PauseGame()
    {
        // The scale is read again here, not only in Start, so the value current at the moment of
        // pausing is the one restored.
        savedTimeScale = Time.timeScale;
        Time.timeScale = 0;
        AudioListener.pause = true;
        currentMenuPosition = MenuPosition.Main;

        // Activate root UI and disable run root UI
        uiRootGO.SetActive(true);
        // Turning off the run root's input manager stops the run UI from reacting while the menu
        // is open.
        _dfInputManagerRun.enabled = false;
    }

    #endregion

    #region Private Methods

    void UnPauseGame()
    {
        Time.timeScale = savedTimeScale;
        AudioListener.pause = false;
        currentMenuPosition = MenuPosition.None;

        // Activate Run UI and disable main root UI
        uiRootGO.SetActive(false);
        _dfInputManagerRun.enabled = true;
    }

    #endregion

}
