/*
 * Collects debug tickets and draws them together in one draggable, scrollable window. Awake stores
 * the instance in GameController.debugGUIController, and RegisterDebugSpace appends tickets to the
 * list. MainWindowShow has the (int id) signature of a GUI.Window callback and calls each ticket's
 * Update inside the scroll view, so tickets draw in the order they were registered.
 */
using UnityEngine;
using System.Collections.Generic;
public class FDebugGUIController : MonoBehaviour
{

  

    public bool showDebugGUIWindow;
    public bool debugGUIMainSwitch = true;
    public Rect windowRect = new Rect(0, 0, 320, 290);
    [SerializeField]
    public List<FDebugGUITicket> debugTickets;
    int i;//iter

    public Vector2 scrollPosition;

    private void Awake()
    {
        GameController.debugGUIController = this;
    }

    public  void RegisterDebugSpace(FDebugGUITicket fn)
    {
        debugTickets.Add(fn);
    }
    // Make the contents of the window
    public void MainWindowShow(int id)
    {
        GUILayout.BeginVertical();
     
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(windowRect.width), GUILayout.Height(windowRect.height));

            
            foreach (FDebugGUITicket f in debugTickets)
            {
                // Null entries are skipped, so a cleared slot does not stop the remaining tickets
                // from drawing.
                if (f != null)
                    f.Update();
            }
            GUILayout.EndScrollView();
        
        GUILayout.EndVertical();
        GUI.DragWindow();
    }
}
