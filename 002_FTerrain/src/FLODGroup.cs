/*
 * Keeps an ordered list of detail levels, starting with three whose rates are 1, 0.6 and 0.3, and
 * switches their objects on and off. Setting LodValue to a new value hides the current level's
 * objects, picks a new index from the value with LodForValue and shows that level's objects. The
 * other methods add, remove, look up and renumber levels, and clamp currentLOD down when a removal
 * shrinks the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLODGroup : MonoBehaviour {
  public int currentLOD;

  private List<FLOD> lods= new List<FLOD>{new FLOD(0, 1f), new FLOD(1, 0.6f), new FLOD(2, 0.3f)}; 

  //---------------------------------------------------------------------------
  protected float m_LodValue = 1.0f;
  //---------------------------------------------------------------------------

  public float LodValue {
    get { return m_LodValue;}
    set { 
      // Only a real change switches renderers; assigning the same value again leaves the visible
      // level untouched.
      bool changingValues = m_LodValue != value;
      
      m_LodValue = value; 
      
      if(changingValues) {
        lods[currentLOD].SetRenderersOff();
        
        currentLOD = LodForValue(value);
        
        lods[currentLOD].SetRenderersOn();
      }
    }
  }

  /// <summary>
  /// Scans from the last level back and returns the first index whose rate is at least val. With
  /// rates 1, 0.6 and 0.3, the value 0.5 fails at index 2 (0.3) and matches index 1 (0.6), while
  /// 0.2 matches index 2. Values outside 0..1 log a warning and return -1.
  /// </summary>
  private int LodForValue(float val) {
    if(val < 0.0f || val > 1.0f) {
      Debug.LogWarning("Error: invalid value");
      return -1;      
    }
    
    // If no level's rate reaches val, index 0 is returned.
    int index = 0;
    for(int i=lods.Count-1; i>=0; i--) {
      if(val <= lods[i].rate) {
        index = i;
        break;
      }
    }
    
    return index;
  }

  //###########################################################################
  // Functions
  //###########################################################################
  public void AddLOD(FLOD newFLOD) {
    if(lods != null) {
      if(newFLOD != null) {
        lods.Add(newFLOD);
        
        // The first level added to an empty list becomes current.
        if(lods.Count == 1) {
          currentLOD = 0;
        }
      }
    }
  }
  //---------------------------------------------------------------------------
  public void DeleteFLOD(FLOD fLod) {
    if(lods != null) {
      if(fLod != null) {
        lods.Remove(fLod);
        
        // Highest valid index after the removal; it is -1 once the list is empty. currentLOD is
        // pulled down to it so it never points past the end.
        int newLods = lods.Count - 1;
      
        if(currentLOD > newLods) {
          currentLOD = newLods;
        }
      }
    }
  }
  //---------------------------------------------------------------------------
  public void DeleteFLODAtIndex(int index) {
    if(lods != null) {
      if(index >= 0 && index < lods.Count) {
        lods.RemoveAt(index);
        
        int newLods = lods.Count - 1;
      
        if(currentLOD > newLods) {
          currentLOD = newLods;
        }
      }
    }
  }
  //---------------------------------------------------------------------------
  public List<FLOD> GetFLODList() {
    // Returns the live list, so changes a caller makes to it affect this group directly.
    return lods;
  }
  //---------------------------------------------------------------------------
  public string[] GetFLODNames() {
    // Names come from list positions, not from each level's lodNumber; three levels give LOD:0,
    // LOD:1 and LOD:2.
    int numberOfLods     = GetNumberOfLOD();
    string[] lodsStrings = new string[numberOfLods];
    
    if(lods != null) {
      for(int i=0; i<numberOfLods; i++) {
        lodsStrings[i] = "LOD:" + i;
      }
    }
    
    return lodsStrings;
  }
  //---------------------------------------------------------------------------
  public FLOD GetFLODAtIndex(int index) {
    if(lods != null) {
      if(index >= 0 && index < lods.Count) {
        return lods[index];
      }
    }
    
    return null;
  }
  //---------------------------------------------------------------------------
  public int GetNumberOfLOD() {
    if(lods != null) {
      return lods.Count;
    }
    
    return 0;
  }
  //---------------------------------------------------------------------------
  public void Renaming() {
    // Sets each level's lodNumber to its list position, since removals can leave the numbers out
    // of step with the positions.
    for(int i=0; i<lods.Count; i++) {
      lods[i].lodNumber = i;
    }
  }
  //###########################################################################
}
