using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach this to any gameObject that should be activated/deactivated only when an 
/// item is bought.
/// </summary>
public class InAppGameObjectActivator : MonoBehaviour {
    /// <summary>
    /// Setup is called in Awake, so this must be assigned before the object wakes.
    /// </summary>
    public FInAppItemHandler inApp;
    public GameObject[] gos;

    public FGeneralObjMessageHandler messageUnlocked;
    public FGeneralObjMessageHandler messageLocked;
    public bool activateOnPurchase = false;

    /// <summary>
    /// Guards against adding the same handlers twice, which would make each event fire them twice.
    /// </summary>
    private bool eventsRegistered = false;

    public void RegisterEvents() {
        if (eventsRegistered) {
            // events are already registered. so just return!
            return;
        }
        FLoginManager.evt_PlayerLoggedIn += Handleevt_PlayerLoggedIn;
        if (FInAppStore.instance != null) {
            // Purchases reuse the login handler so the objects are reevaluated after a purchase as
            // well as after login.
            FInAppStore.instance.itemPurchased += Handleevt_PlayerLoggedIn;
        }
        eventsRegistered = true;
    }

    public void DeRegisterEvents() {
        if (!eventsRegistered) {
            // unregistered before so just return!
            return;
        }
        FLoginManager.evt_PlayerLoggedIn -= Handleevt_PlayerLoggedIn;
        if (FInAppStore.instance != null) {
            // If the store instance is gone by now its subscription is not removed here.
            FInAppStore.instance.itemPurchased -= Handleevt_PlayerLoggedIn;
        }
        eventsRegistered = false;
    }

    // Use this for initialization
    void Awake() {
        inApp.Setup();
    }
    // Use this for initialization
    void Start() {
        // subscribe to events
        // test for in-app purchases...
        messageUnlocked.Setup();
        messageLocked.Setup();

        // Applies the current purchase state once before any event arrives, so objects start in
        // the right state.
        Handleevt_PlayerLoggedIn();
        RegisterEvents();
    }

    void OnDestroy() {
        // call this to unsubscribe from all the registered events!
        DeRegisterEvents();
    }

    // This function gets all the child gameobjects under it
    public void GatherChildGOs() {
        // GetComponentsInChildren includes this object's own Transform, so this object ends up in
        // gos and may deactivate itself.
        Transform[] childGOs = gameObject.GetComponentsInChildren<Transform>();
        List<GameObject> childGOList = new List<GameObject>();
        if (gos != null && gos.Length > 0) {
            for (int i = 0; i < gos.Length; i++) {
                childGOList.Add(gos[i]);
            }
        }
        for (int i = 0; i < childGOs.Length; i++) {
            if (!childGOList.Contains(childGOs[i].gameObject)) {
                childGOList.Add(childGOs[i].gameObject);
            }
        }
        gos = childGOList.ToArray();
    }

    void Handleevt_PlayerLoggedIn() {
        if (inApp.IsAvailable()) {
            messageUnlocked.Communicate();
            // activateOnPurchase true shows the objects once bought and hides them otherwise;
            // false inverts both.
            ToggleObjects(activateOnPurchase);
        } else {
            messageLocked.Communicate();
            ToggleObjects(!activateOnPurchase);
        }
    }

    private void ToggleObjects(bool st) {
        if (gos != null && gos.Length > 0) {
            for (int i = 0; i < gos.Length; i++) {
                // Null entries are skipped so destroyed or unassigned slots do not throw.
                if (gos[i] != null) {
                    gos[i].SetActive(st);
                }
            }
        }
    }
}
