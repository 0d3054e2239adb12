/*
 * Shows a hint suited to the running platform. Each FGUIPlatformTipSettings entry pairs a platform
 * filter with objects to switch and an optional console message. The component registers with
 * FGUITipController on Start and deregisters on destroy. Toggle, TimedToggle and SimpleDisable
 * each resolve the entry through GetTip before switching it.
 */
using UnityEngine;

public class FGUIPlatformTip : MonoBehaviour {

    public string name;

    public FGUIPlatformTipSettings[] tips;

    /// <summary>
    /// Scratch reference reused by the toggle methods; it holds nothing between calls that other
    /// code relies on.
    /// </summary>
    private FGUIPlatformTipSettings tmpT;

    public void Start() {
        FGUITipController.RegisterTip(this);
    }

    public void OnDestroy() {
        FGUITipController.DeRegisterTip(this);
    }

    public void Toggle(bool st) {
        if (tips == null) {
            return;
        }

        tmpT = GetTip();

        if (tmpT != null) {
            tmpT.Toggle(st);
        }
    }

    /// <summary>
    /// Returns the first entry whose filter accepts MainController.actualPlatform. If none match,
    /// the first entry is used as a default. Null only when tips is null or empty.
    /// </summary>
    public FGUIPlatformTipSettings GetTip() {
        if (tips == null) {
            return null;
        }

        for (int a = 0; a < tips.Length; a++) {
            if (tips[a].CheckPlatform(MainController.actualPlatform)) {
                return tips[a];
            }
        }

        if (tips.Length >= 1) {
            return tips[0];
        }

        return null;
    }

    public void TimedToggle(float tm = 5f) {
        tmpT = GetTip();

        if (tmpT != null) {
            tmpT.Toggle(true);

            // After tm seconds (5 by default) SimpleDisable runs; it looks the entry up again
            // rather than reusing this one.
            FMonoTools.FInvoke(() => SimpleDisable(), tm);
        }
    }

    public void SimpleDisable() {
        tmpT = GetTip();

        if (tmpT != null) {
            tmpT.Toggle(false);
        }
    }

    [System.Serializable]
    public class FGUIPlatformTipSettings {

        public FRuntimePlatformHandler platforms;
        public GameObject[] objects;
        public string consoleMessage;

        public bool CheckPlatform(RuntimePlatform rp) {
            return platforms.Check(rp);
        }

        public void Toggle(bool st) {
            if (objects != null) {
                for (int a = 0; a < objects.Length; a++) {
                    if (objects[a] != null) {
                        objects[a].SetActive(st);
                    }
                }
            }

            // The message is logged only when showing, not when hiding.
            if (st && !string.IsNullOrEmpty(consoleMessage)) {
                FConsole.LogGeneral(consoleMessage);
            }
        }
    }
}
