/*
 * Holds one level of detail: an index, a threshold rate and a list of GameObjects that are
 * switched active or inactive together. Objects are deactivated as they are inserted, so a level
 * stays hidden until SetRenderersOn runs, and SetRenderersOff hides them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLOD {
  //###########################################################################
  // Variables
  //###########################################################################
  public int lodNumber;
  /// <summary>
  /// Upper bound of the 0..1 value range this level answers to in FLODGroup; a value picks the last
  /// level whose rate is still at least that value.
  /// </summary>
  public float rate;
  public List<GameObject> renderers;
  //---------------------------------------------------------------------------
  
  //###########################################################################
  // Constructor
  //###########################################################################
  public FLOD(int n) {
    lodNumber  = n;
    // A level built without a rate gets 1, the top of the range FLODGroup accepts, so it matches
    // every valid value.
    rate       = 1f;
    renderers  = new List<GameObject>();
  }
  //---------------------------------------------------------------------------
  public FLOD(int n, float rateValue) {
    lodNumber  = n;
    rate       = rateValue;
    renderers  = new List<GameObject>();
  } 
  //---------------------------------------------------------------------------
  
  //###########################################################################
  // Functions
  //###########################################################################
  public void InsertGameObject(GameObject go) {
    if(renderers != null) {
      // Removing an existing entry first keeps each object in the list once and moves it to the
      // end.
      if(renderers.Contains(go)) {
        renderers.Remove(go);
      }
      // Every inserted object starts hidden, whatever its earlier state, until the whole level is
      // switched on.
      go.SetActive(false);
      renderers.Add(go);
    }
  }
  //---------------------------------------------------------------------------
  public void RemoveGameObject(GameObject go) {
    if(renderers != null) {
      renderers.Remove(go);
    }
  }
  //---------------------------------------------------------------------------
  public void SetRenderersOn() {
    foreach(GameObject go in renderers) {
      go.SetActive(true);
    }
  }
  //---------------------------------------------------------------------------
  public void SetRenderersOff() {
    foreach(GameObject go in renderers) {
      go.SetActive(false);
    }
  }
  //---------------------------------------------------------------------------
  //###########################################################################
}
