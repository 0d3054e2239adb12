/*
 * A scene singleton that copies Unity's Time values into static fields on every Update and
 * FixedUpdate. It runs coroutines and delayed actions for plain classes, and can force garbage
 * collection and asset unloading at frame intervals. The instance property finds or creates the
 * object, so the static helpers need no setup. FStartCoroutine hands work to YieldableTaskManager
 * first and only falls back to this object's StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
public class FMonoTools : MonoBehaviour {

    private static FMonoTools _instance;



    public static float realtimeSinceStartup;
    public static float time;
    public static float deltaTime;
    public static float smoothDeltaTime;

    /// <summary>
    /// Mean of the real, scaled and smoothed frame times; for example, 0.020, 0.016 and 0.018 give
    /// about 0.018.
    /// </summary>
    public static float superDeltaTime;


    /// <summary>
    /// Starts at zero, so the first realDeltaTime is the whole time since startup.
    /// </summary>
    float prevTime;
    public static float realDeltaTime;

    public float realD;
    public float unityD;

    public static float fixedTime;
    public static float fixedDeltaTime;
    public static float fixedRealtimeSinceStartup;

    public float coPrintTime = 3f;
    float nextCoPrintTime;

    public bool constantGcCollect;
    public bool constantUnloadUnused;
    public float gcCollectEvery=30f;
    public float unloadUnusedEvery = 45f;
    
    AsyncOperation aOp;

    /// <summary>
    /// Copied into the instance flags only in Awake, so changing these afterwards does not affect
    /// an existing instance.
    /// </summary>
    public static bool use_constantGcCollect = false;
    public static bool use_constantUnloadUnused= false;

    public static int startedCoroutines=0;

    public static List<Coroutine> coList = new List<Coroutine>();

    private static bool mWarnedUserAboutNoYTM = false;

    /// <summary>
    /// If no instance exists, a new GameObject with HighlanderGameObject and FMonoTools is created.
    /// Adding the component runs its Awake at once, which sets _instance before it is returned.
    /// </summary>
    public static FMonoTools instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FMonoTools>();
                if (_instance == null)
                {
                   new GameObject("FMonoTools", typeof(HighlanderGameObject),typeof(FMonoTools));
                }
            }
            return _instance;
        }
    }


    
    //this method needs to be called whenever a coroutine is started in place of StartCoroutine()
    public static Coroutine FStartCoroutine(IEnumerator co)
    {
        // When YieldableTaskManager accepts the task, callers get null instead of a Coroutine
        // handle.
        if (YieldableTaskManager.AddImmortalTask(0, co, null, "FMonoTools.FStartCoroutine"))
            return null;

        if (!mWarnedUserAboutNoYTM)
        {
            mWarnedUserAboutNoYTM = true;
            if (Debug.isDebugBuild)
                Debug.LogWarning("FMonoTools: YieldableTaskManager is not available, starting a normal coroutine");
        }
        return FMonoTools.instance.StartCoroutine(co);
    }

    public static void FStopCoroutine(Coroutine co)
    {
        FMonoTools.instance.StopCoroutine(co);
    }

    //invokes an action after the given time
    public static void FInvoke(System.Action action, float time)
    {
        // The action runs on this object's coroutine after FTools.FWaitForSeconds(time). OnDestroy
        // stops all coroutines, so the action never runs if the object is destroyed before the
        // wait ends.
        FMonoTools.instance.StartCoroutine(instance.FInvokeCoroutine(action, time));
    }

    private IEnumerator FInvokeCoroutine(System.Action action, float time)
    {
        yield return StartCoroutine(FTools.FWaitForSeconds(time));
        action.Invoke();
    }

    private void Awake()
    {
        _instance = this;

        constantGcCollect = use_constantGcCollect;
        constantUnloadUnused = use_constantUnloadUnused;
    }


    private void Update()
    {
        realtimeSinceStartup = Time.realtimeSinceStartup;
        time = Time.time;

        realD = realtimeSinceStartup - prevTime;
        realDeltaTime = realD;

        deltaTime = Time.deltaTime;

        prevTime = realtimeSinceStartup;

        smoothDeltaTime = Time.smoothDeltaTime;
        superDeltaTime = (realDeltaTime + deltaTime + smoothDeltaTime) * 0.33333f;

        // gcCollectEvery counts frames, not seconds: with 30, collection runs on every thirtieth
        // frame.
        if (constantGcCollect && Time.frameCount % gcCollectEvery == 0)
        {
            System.GC.Collect();
        }
        if (constantUnloadUnused)
        {

            // A new unload starts only when the previous operation has finished, even if its frame
            // comes up first.
            if (aOp == null || aOp.isDone)
            {
                if (Time.frameCount % unloadUnusedEvery == 0)
                {
                    aOp = Resources.UnloadUnusedAssets();
                }
            }
            
        }
    }

    private void FixedUpdate()
    {
        fixedTime = Time.fixedTime;
        fixedDeltaTime = Time.fixedDeltaTime;
        fixedRealtimeSinceStartup = Time.realtimeSinceStartup;

        
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }


}
