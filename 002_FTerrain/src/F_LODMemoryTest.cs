/*
 * A test harness that moves its object along the z axis and reports loaded assets and a LODGroup's
 * settings. The arrow keys or the + and - buttons move it, the slider sets the speed between 1 and
 * 30, and Space or the Test button append a report to a scrollable text. Two rows of buttons load,
 * instantiate, destroy and unload two Resources prefabs, and each button is shown only while its
 * step applies.
 */
using UnityEngine;
using System.Collections.Generic;

public class F_LODMemoryTest : MonoBehaviour {

  /// <summary>
  /// Each resource and instance pair tracks one load, instantiate and destroy cycle. A null field
  /// means that step has not happened or was undone, and OnGUI uses the fields to decide which
  /// buttons to show.
  /// </summary>
  private Object instance1;
  private Object instance2;
  private Object resource1;
  private Object resource2;

  /// <summary>
  /// Text shown in the scroll view; Analyze adds to it and the Clean button empties it.
  /// </summary>
  private string str = string.Empty;
  public float    speed = 5f;
  private Vector2 buttonSize     = new Vector2(80, 30);
  private Vector2 scrollPosition = Vector2.zero;

  //###########################################################################
  // C# Functions
  //###########################################################################

  void Start() {
    str = "Start()";
  }
  //---------------------------------------------------------------------------
  
  void Update() {

    // GetKey is true on every frame the key is held, so movement is continuous, and holding Space
    // runs Analyze once per frame.
    if(Input.GetKey(KeyCode.UpArrow)) {
      MoveCameraForward();
    }
    
    if(Input.GetKey(KeyCode.DownArrow)) {
      MoveCameraBackward();
    }
    
    if(Input.GetKey(KeyCode.Space)) {
      Analyze();
    }
  } 
  //---------------------------------------------------------------------------
  
  //###########################################################################
  // GUI Functions
  //###########################################################################
  void OnGUI() {
    
    float screenWidth  = Screen.width;
    float screenHeight = Screen.height;
    
    //-------------------------------------------------------------------------
    Rect scrollArea = new Rect(0, 0, screenWidth * 0.3f, 2000);
     
    // The content area is fixed at 2000 high, so the text scrolls only within that height; the
    // viewport fills the screen height less 5-unit margins.
    scrollPosition = GUI.BeginScrollView(
      new Rect(5, 5, screenWidth * 0.3f + 20, screenHeight - 10), scrollPosition, scrollArea, false, false);
   
      GUI.Label(scrollArea, str);
     
    GUI.EndScrollView();
    //-------------------------------------------------------------------------
    
    // Speed Slider
    //-------------------------------------------------------------------------
    speed = GUI.HorizontalSlider(
      new Rect(screenWidth - buttonSize.x*2 - buttonSize.y - 30, buttonSize.y + 10, buttonSize.x, 30), speed, 1f, 30f);
    //-------------------------------------------------------------------------  

    // Move Forward Button
    //-------------------------------------------------------------------------
    if(GUI.Button(new Rect(screenWidth-buttonSize.x - 10, 10, buttonSize.x, buttonSize.y), "+")) {
      MoveCameraForward();
    }
    
    // Move Backward Button
    //-------------------------------------------------------------------------
    if(GUI.Button(new Rect(screenWidth-buttonSize.x - 10, buttonSize.y + 20, buttonSize.x, buttonSize.y), "-")) {
      MoveCameraBackward();
    }   
    //-------------------------------------------------------------------------
    
    // Test Button
    //-------------------------------------------------------------------------   
    if(GUI.Button(
         new Rect(screenWidth - buttonSize.x*2 - 10, buttonSize.y + 60, buttonSize.x*2, buttonSize.y), "Test")) {
    
      Analyze();
    }
    //-------------------------------------------------------------------------
    if(GUI.Button(
         new Rect(screenWidth - buttonSize.x*2 - 10, buttonSize.y + 100, buttonSize.x*2, buttonSize.y), "Clean")) {
    
      str              = string.Empty;
      scrollPosition = Vector2.zero;
      
      OnGUI();
    }    
    //-------------------------------------------------------------------------       
    if(resource1 == null) {
      if(GUI.Button(new Rect(screenWidth - buttonSize.x - 10, screenHeight - buttonSize.y - 10, buttonSize.x, buttonSize.y), "LOAD R1")) {
        resource1 = Resources.Load("LOD_OBJ", typeof(Object));
      }
    }
    //-------------------------------------------------------------------------    
    if(instance1 == null && resource1 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*2 - 20, screenHeight - buttonSize.y - 10, buttonSize.x, buttonSize.y), "INST R1")) {
        // Instantiate is offered only while the resource is loaded and no instance exists, so at
        // most one copy per resource is tracked.
        instance1 = Instantiate(resource1);
      }
    }
    
    if(resource1 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*3 - 30, screenHeight - buttonSize.y - 10, buttonSize.x, buttonSize.y), "UNL R1")) {
        Resources.UnloadUnusedAssets();
        resource1 = null;
      }    
    }
    //-------------------------------------------------------------------------      
    if(instance1 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*4 - 40, screenHeight - buttonSize.y - 10, buttonSize.x, buttonSize.y), "UNL I1")) {
        // Clearing the field after Destroy brings back the INST button while the resource stays
        // loaded.
        Destroy(instance1);
        instance1 = null;
      }
    }
    //-------------------------------------------------------------------------
    
    if(resource2 == null) {
      // The second resource uses the same four buttons one row higher.
      if(GUI.Button(new Rect(screenWidth - buttonSize.x - 10, screenHeight - buttonSize.y*2-20, buttonSize.x, buttonSize.y), "LOAD R2")) {
        resource2 = Resources.Load("LOD_OBJ_2", typeof(Object));
      }
    }
    //-------------------------------------------------------------------------    
    if(instance2 == null && resource2 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*2 - 20, screenHeight - buttonSize.y*2-20, buttonSize.x, buttonSize.y), "INST R2")) {
        instance2 = Instantiate(resource2);
      }
    }
    
    if(resource2 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*3 - 30, screenHeight - buttonSize.y*2-20, buttonSize.x, buttonSize.y), "UNL R2")) {
        Resources.UnloadUnusedAssets();
        resource2 = null;
      }    
    }
    //-------------------------------------------------------------------------      
    if(instance2 != null) {
      if(GUI.Button(new Rect(screenWidth-buttonSize.x*4 - 40, screenHeight - buttonSize.y*2-20, buttonSize.x, buttonSize.y), "UNL I2")) {
        Destroy(instance2);
        instance2 = null;
      }
    }
  }
  //---------------------------------------------------------------------------
  
  //###########################################################################
  // Extra Functions
  //###########################################################################
  private void MoveCameraForward() {
    // Moves speed units per second along world z, scaled by the frame time; a click on a GUI
    // button moves it by only one frame's worth.
    transform.position += new Vector3(0, 0, speed*Time.deltaTime);
  }
  //---------------------------------------------------------------------------
  private void MoveCameraBackward() {
    transform.position -= new Vector3(0, 0, speed*Time.deltaTime);
  }
  //---------------------------------------------------------------------------
  private void Analyze() {
    
    // FindObjectsOfTypeAll also returns loaded objects that are not in the scene, such as assets
    // and inactive objects, so the list reflects what is in memory.
    Texture[] texturesArray = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];
    
    MeshRenderer[] meshRendererArray = Resources.FindObjectsOfTypeAll(typeof(MeshRenderer)) as MeshRenderer[];  
    
    // Renderer names are listed first, then texture names.
    List<string> renderList = new List<string>();
    
    foreach(MeshRenderer mr in meshRendererArray) {
      renderList.Add(mr.name);
    }

    foreach(Texture tex in texturesArray) {
      renderList.Add(tex.name);
    }
    
    texturesArray = null;
    meshRendererArray = null;
    
    // Reports the LODGroup on the active object named LOD_OBJ. On failure, str is replaced rather
    // than added to, which discards all earlier output.
    GameObject lodobj = GameObject.Find("LOD_OBJ");
    if(lodobj != null) {
      LODGroup lod = lodobj.GetComponent(typeof(LODGroup)) as LODGroup;
      if(lod != null) {
        str += "LOD levels: " + lod.lodCount + "\n";
        str += "size: " + lod.size + "\n";
        str += "name: " + lod.name + "\n";
        str += "\n";
      } else {
        str = "Error: LODGroup component not found in LOD_OBJ";
      }
    } else {
      str = "Error: LOD_OBJ not found";
    }
    
    // The object count and names are added even after an error line.
    str += "\n";
    str += "#allObj: " + renderList.Count + "\n";
    foreach(string st in renderList) {
      str += "[" + st + "] ";
    }     

    // Event.current is set only while GUI events are handled, so the redraw call happens when
    // Analyze runs from the Test button, not from Update.
    if(Event.current != null) {
      OnGUI();
    }
  }
  //---------------------------------------------------------------------------
  //###########################################################################
}
