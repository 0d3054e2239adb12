/*
 * Keeps one scene-wide list of FGUIPlatformTip objects so any code can show, hide or briefly show
 * a tip by its name through static calls. Every static call does nothing, or returns null, until
 * Awake has set the instance, so a tip registered earlier is dropped, not queued.
 */
using UnityEngine;
using System.Collections.Generic;

public class FGUITipController : MonoBehaviour {
	public static FGUITipController instance;

	public List<FGUIPlatformTip> tips;


	public static void RegisterTip(FGUIPlatformTip tp) {
		if (instance == null) { return; }
		if (instance.tips == null) { instance.tips = new List<FGUIPlatformTip>(); }
		// Skipping duplicates means a tip registered twice is listed once.
		if (!instance.tips.Contains(tp)) {
			instance.tips.Add(tp);
		}
	}
	public static void DeRegisterTip(FGUIPlatformTip tp) {
		if (instance == null) { return; }
		if (instance.tips == null) { instance.tips = new List<FGUIPlatformTip>(); }
		instance.tips.Remove(tp);
	}

	public static void ToggleTip(string nm, bool st) {
		if (instance == null) { return; }
		if (instance.tips == null) { return; }
		FGUIPlatformTip tip = GetTip(nm);
		if (tip != null) {
			tip.Toggle(st);
		}
	}
	
	public static void TimedToggleTip(string nm, float tm = 5.0f) {
		if (instance == null) { return; }
		if (instance.tips == null) { return; }
		FGUIPlatformTip tip = GetTip(nm);
		if (tip != null) {
			tip.TimedToggle(tm);
		}
	}
		
	public static FGUIPlatformTip GetTip(string nm) {
		if (instance == null) { return null; }
		if (instance.tips == null) { return null; }
		for (int i=0; i<instance.tips.Count; i++) {
			// Matches the Unity object name, so if names repeat, the earliest registered tip wins.
			if (instance.tips[i].name == nm) { return instance.tips[i]; }
		}
		return null;
	}

	public void Awake () {
		instance = this;
	}

	public void OnDestroy () {
		// Clears only if still pointing here, so a newer controller set by its own Awake stays
		// current.
		if (instance == this) { instance = null; }
	}
}
