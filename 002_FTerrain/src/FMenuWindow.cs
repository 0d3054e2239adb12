/*
 * Describes a popup window by title, type, size and a list of button descriptions, and builds it
 * from dfGUIManager controls. Create adds a panel clamped to the screen, a sliced-sprite
 * background and a title label, then adds a control for each FMenuButton and lays it out by type.
 * Alert puts buttons on one row at 60% of the height, and Normal stacks them in one column. Each
 * button's FGUIButton message is aimed at the object named "UI Root controller". The static
 * CreateAlertWindow builds a fixed two-button window from its arguments alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class FMenuWindow {
    
  /// <summary>
  /// Selects which button layout Create uses.
  /// </summary>
  public enum FWindowType {
    Alert = 0,
    Normal = 1
  }
    
  public FWindowType type;
  public string      title;
    
  /// <summary>
  /// Requested window size, in the same units as the GUI manager's screen size; Create clamps each
  /// axis to the screen.
  /// </summary>
  public Vector2 size;
  public List<FMenuButton> buttonsList;
    
  public float displayTime;

  //###########################################################################
  // Constructor
  //###########################################################################
  public FMenuWindow() {
    // Defaults produce an alert-style 700x500 window with no buttons.
    title       = "Window title";
    type        = FWindowType.Alert;
    size        = new Vector2(700, 500);
    buttonsList = new List<FMenuButton>();
    displayTime = 0f;
  }
  //---------------------------------------------------------------------------
  
  //###########################################################################
  // Functions
  //###########################################################################
  public void Create(dfGUIManager guiManager) {
    if(guiManager != null) {
      // A missing atlas stops the build before anything is added; a missing font only logs a
      // warning and the build continues.
      if(guiManager.DefaultAtlas == null) {
        Debug.LogWarning("DefaultAtlas of dfGUIManager is null");
        return;
      }
      if(guiManager.DefaultFont  == null) {
        Debug.LogWarning("DefaultFont of dfGUIManager is null");
      }

      dfPanel panel= guiManager.AddControl(typeof(dfPanel)) as dfPanel;
      if(panel != null) {
        Vector2 screenSize = guiManager.GetScreenSize();
        // Each axis is clamped to 0..screen size; for example, the default 700x500 on a 640x480
        // screen becomes 640x480.
        Vector2 clampSize  = new Vector2(Mathf.Clamp(size.x, 0, screenSize.x), Mathf.Clamp(size.y, 0, screenSize.y));
      
        panel.Size   = clampSize;
        panel.Anchor = dfAnchorStyle.CenterVertical;
        panel.Anchor = dfAnchorStyle.CenterHorizontal;
        //--------------------------------------------------------------------
      
        // Add Background
        //--------------------------------------------------------------------
        dfSlicedSprite background = panel.AddControl(typeof(dfSlicedSprite)) as dfSlicedSprite;
        if(background) {
          background.name       = "Background image";
          background.SpriteName = "smallScreenGeneral";
          background.Pivot      = dfPivotPoint.MiddleCenter;
          // The background covers the whole panel.
          background.Size       = panel.Size;
          background.Anchor     = dfAnchorStyle.CenterVertical;
          background.Anchor     = dfAnchorStyle.CenterHorizontal;
        }
        //--------------------------------------------------------------------
      
        // Add Title
        //--------------------------------------------------------------------
        dfLabel titleLabel = panel.AddControl(typeof(dfLabel)) as dfLabel;
        if(titleLabel) {
          titleLabel.name              = "Title label";
          titleLabel.Text              = title;
          titleLabel.TextScaleMode     = dfTextScaleMode.ControlSize;
          titleLabel.TextScale         = 1.5f;
          titleLabel.Color             = Color.black;
          titleLabel.TextAlignment     = TextAlignment.Center;
          titleLabel.VerticalAlignment = dfVerticalAlignment.Middle;
          titleLabel.Anchor            = dfAnchorStyle.CenterHorizontal;
          titleLabel.RelativePosition  = Vector3.zero;
          // The title spans the full panel width and the top 20% of its height, starting at the
          // panel's origin.
          titleLabel.Size              = new Vector2(panel.Size.x, panel.Size.y * 0.2f);
        }
        //--------------------------------------------------------------------
      
        switch(type) {
          case FWindowType.Alert: {
            for(int i=0; i<buttonsList.Count; i++) {
              // If GetButtonInstance returns nothing, or AddPrefab does not yield a dfButton, that
              // entry is skipped, but it still uses up its index i in names and positions.
              GameObject button = buttonsList[i].GetButtonInstance();
              if(button) {
                dfButton btn = panel.AddPrefab(button) as dfButton;
                if(btn) {
                  btn.name = "Button_" + i.ToString();
                  // Round buttons are square, with a side of 30% of the panel height; other
                  // buttons are 30% of the width by 30% of the height. A 700x500 panel gives
                  // 150x150 for round buttons and 210x150 for the rest.
                  btn.Size = (buttonsList[i].type == FMenuButton.FButtonType.Round) ? new Vector2(panel.Size.y*0.3f, panel.Size.y*0.3f) : new Vector2(panel.Size.x*0.3f, panel.Size.y*0.3f);
              
                  if(buttonsList.Count == 1) {
                    // A single button is centred across the panel with its top at 60% of the
                    // height: for a 700x500 panel and a 210-wide button, x = 350 - 105 = 245 and y
                    // = 300.
                    Vector3 pos = new Vector3(panel.Size.x/2f - btn.Size.x/2f, panel.Size.y * 0.6f);
                    btn.RelativePosition = pos;
                  }
                  else if(buttonsList.Count > 1) {
                    Vector3 pos1 = new Vector3(panel.Size.x/4f - btn.Size.x/2f, panel.Size.y * 0.6f);
                    Vector3 pos2 = new Vector3(panel.Size.x/4f*3f - btn.Size.x/2f, panel.Size.y * 0.6f);                  
            
                    // Index 0 is centred on the left quarter, and every later index on the
                    // three-quarter mark: for 700 wide and 210-wide buttons, x = 175 - 105 = 70
                    // and x = 525 - 105 = 420.
                    btn.RelativePosition = i == 0 ? pos1 : pos2;
                  } 
                  
                  FGUIButton buttonScript = btn.GetComponent(typeof(FGUIButton)) as FGUIButton;
                  if(buttonScript) {
                    // The target is looked up by name for each button; GameObject.Find yields null
                    // if no active object has that name.
                    buttonScript.message.tgtObj = GameObject.Find("UI Root controller");
                  }
                }
              }
            }
          } break;
          
          case FWindowType.Normal: {
            for(int i=0; i<buttonsList.Count; i++) {
              GameObject button = buttonsList[i].GetButtonInstance();
              if(button) {
                dfButton btn = panel.AddPrefab(button) as dfButton;
                if(btn) {
                  btn.name = "Button_" + i.ToString();
                  btn.Size = (buttonsList[i].type == FMenuButton.FButtonType.Round) ? new Vector2(panel.Size.y*0.3f, panel.Size.y*0.3f) : new Vector2(panel.Size.x*0.3f, panel.Size.y*0.3f);
              
                  if(buttonsList.Count == 1) {
                    // A single button is centred in the area below the title. On a 500-high panel
                    // the title is 100 high, so a 150-high button gets y = 100 + 200 - 75 = 225.
                    Vector3 pos = new Vector3(panel.Size.x/2f - btn.Size.x/2f, titleLabel.Size.y + (panel.Size.y - titleLabel.Size.y)/2f - btn.Size.y/2f);
                    btn.RelativePosition = pos;
                  }
                  else if(buttonsList.Count > 1) {
                    // Several buttons are stacked at equal steps of the panel height divided by
                    // count + 1. With 3 buttons on a 500-high panel the step is 125, and their
                    // tops sit at 125, 250 and 375.
                    float sections     = panel.Size.y/(buttonsList.Count+1);
                    btn.RelativePosition = new Vector3(panel.Size.x/2f - btn.Size.x/2f, (i+1)*sections);
                  } 
                  
                  FGUIButton buttonScript = btn.GetComponent(typeof(FGUIButton)) as FGUIButton;
                  if(buttonScript) {
                    buttonScript.message.tgtObj = GameObject.Find("UI Root controller");
                  }
                }
              }
            }
          } break;
        }
      }
    }
  }
  //---------------------------------------------------------------------------
  public static void CreateAlertWindow(dfGUIManager guiManager, Vector2 windowSize, string titleMsg, string okMsg, string cancelMsg) {
    // Builds a standalone two-button alert from the given arguments, without any instance fields.
    // It repeats Create's panel, background and title steps, but the buttons are plain dfButtons
    // configured here rather than FMenuButton prefabs.
    if(guiManager != null) {
      if(guiManager.DefaultAtlas == null) {
        Debug.LogWarning("DefaultAtlas of dfGUIManager is null");
        return;
      }
      if(guiManager.DefaultFont  == null) {
        Debug.LogWarning("DefaultFont of dfGUIManager is null");
      }

      dfPanel panel= guiManager.AddControl(typeof(dfPanel)) as dfPanel;
      if(panel != null) {
        Vector2 screenSize = guiManager.GetScreenSize();
        Vector2 clampSize  = new Vector2(Mathf.Clamp(windowSize.x, 0, screenSize.x), Mathf.Clamp(windowSize.y, 0, screenSize.y));
      
        panel.Size   = clampSize;
        panel.Anchor = dfAnchorStyle.CenterVertical;
        panel.Anchor = dfAnchorStyle.CenterHorizontal;
        //--------------------------------------------------------------------
      
        // Add Background
        //--------------------------------------------------------------------
        dfSlicedSprite background = panel.AddControl(typeof(dfSlicedSprite)) as dfSlicedSprite;
        if(background) {
          background.name       = "Background image";
          background.SpriteName = "smallScreenGeneral";
          background.Pivot      = dfPivotPoint.MiddleCenter;
          background.Size       = panel.Size;
          background.Anchor     = dfAnchorStyle.CenterVertical;
          background.Anchor     = dfAnchorStyle.CenterHorizontal;
        }
        //--------------------------------------------------------------------
      
        // Add Title
        //--------------------------------------------------------------------
        dfLabel titleLabel = panel.AddControl(typeof(dfLabel)) as dfLabel;
        if(titleLabel) {
          titleLabel.name              = "Title label";
          titleLabel.Text              = titleMsg;
          titleLabel.TextScaleMode     = dfTextScaleMode.ControlSize;
          titleLabel.TextScale         = 1.5f;
          titleLabel.Color             = Color.black;
          titleLabel.TextAlignment     = TextAlignment.Center;
          titleLabel.VerticalAlignment = dfVerticalAlignment.Middle;
          titleLabel.Anchor            = dfAnchorStyle.CenterHorizontal;
          titleLabel.RelativePosition  = Vector3.zero;
          // The title here takes the top 50% of the height, not Create's 20%, so it ends just
          // above the buttons at 60%.
          titleLabel.Size              = new Vector2(panel.Size.x, panel.Size.y * 0.5f);
        }
        //--------------------------------------------------------------------
      
        // Add Ok Button
        //--------------------------------------------------------------------
        dfButton okButton = panel.AddControl(typeof(dfButton)) as dfButton;
        if(okButton) {
          okButton.name                   = "Ok button";
          okButton.Size                   = new Vector2(panel.Size.x * 0.3f, panel.Size.y * 0.3f);
          // The OK button is centred on the left quarter, and the cancel button, below, on the
          // three-quarter mark, both with tops at 60% of the height.
          okButton.RelativePosition       = new Vector3(panel.Size.x/4f - okButton.Size.x/2f, panel.Size.y * 0.6f);
          okButton.Text                   = okMsg;
          okButton.TextScaleMode          = dfTextScaleMode.ControlSize;
          okButton.TextScale              = 1.0f;
          okButton.TextColor              = Color.black;
          okButton.FocusTextColor         = Color.black;
          okButton.PressedTextColor       = Color.white;
          okButton.TextAlignment          = TextAlignment.Center;
          okButton.VerticalAlignment      = dfVerticalAlignment.Middle;
          // The background sprite is taken by position from the default atlas's item list, so it
          // depends on the atlas's item order and size.
          okButton.BackgroundSprite       = guiManager.DefaultAtlas.Items[23].name;
          // The click component is added by type name and given a new message; the OK and cancel
          // buttons differ only in their message text, and both target the object named
          // "_DF_Test".
          FGUIButton okButtonScript       = okButton.gameObject.AddComponent("FGUIButton") as FGUIButton;
          okButtonScript.message          = new FGeneralObjMessage();
          okButtonScript.message.messageType = FGeneralObjMessageType.Simple;
          okButtonScript.message.ready       = true;
          okButtonScript.message.tgtObj      = GameObject.Find("_DF_Test");
          okButtonScript.message.message     = "Test";
        }
        //--------------------------------------------------------------------
      
        // Add Cancel Button
        //--------------------------------------------------------------------
        dfButton cancelButton = panel.AddControl(typeof(dfButton)) as dfButton;
        if(cancelButton) {
          cancelButton.name            = "Cancel button";
          cancelButton.Size            = new Vector2(panel.Size.x * 0.3f, panel.Size.y * 0.3f);
          cancelButton.RelativePosition= new Vector3(panel.Size.x/4f*3f - cancelButton.Size.x/2f, panel.Size.y * 0.6f);
          cancelButton.Text            = cancelMsg;
          cancelButton.TextScaleMode   = dfTextScaleMode.ControlSize;
          cancelButton.TextScale       = 1.0f;
          cancelButton.TextColor       = Color.black;
          cancelButton.FocusTextColor  = Color.black;
          cancelButton.PressedTextColor= Color.white;
          cancelButton.TextAlignment   = TextAlignment.Center;
          cancelButton.VerticalAlignment=dfVerticalAlignment.Middle;
          // Uses the same atlas item as the OK button, so both buttons share one background
          // sprite.
          cancelButton.BackgroundSprite= guiManager.DefaultAtlas.Items[23].name;
          FGUIButton cancelScript      = cancelButton.gameObject.AddComponent("FGUIButton") as FGUIButton;
          cancelScript.message         = new FGeneralObjMessage();
          cancelScript.message.messageType = FGeneralObjMessageType.Simple;
          cancelScript.message.ready       = true;
          cancelScript.message.tgtObj      = GameObject.Find("_DF_Test");
          cancelScript.message.message     = "Test_1";
        }
        //--------------------------------------------------------------------
      }
    }
  }
  //---------------------------------------------------------------------------
  //###########################################################################
}
