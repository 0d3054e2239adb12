/*
 * Shows a timed text console and a pool of floating "dynamic" messages on a UI panel. Setup
 * creates the message list, builds the pool from the prototype plus clones, and schedules
 * MessagesUpdate every messageUpdateRate seconds. That update drops expired messages and, if any
 * went, rebuilds the console text through UpdateConsole, which shows or hides the label. Print
 * adds a message and appends its text at once. Every PrintDynamicMessage overload ends in the last
 * one, which takes the first idle pooled message and may play a sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGUIMessageConsole : MonoBehaviour
{
    public string consoleSound = "ConsoleSound";
    public string dynamicMessageSound = "ConsoleSound";
    public float messageLifeTime;
    public List<FGUIConsoleBase.FGUIConsoleMessage> messages;
    public float messageUpdateRate;
    public dfLabel textDisplay;
    public bool txtShowStatus;
    public dfControl panel;
    public dfControl panelBackground;
    public float dynamicMsgDisplayTime;
    public Transform dynamicMessagesEndPosition;
    public FGUIDynamicMessage[] dynamicMessagesPool;
    public FGUIDynamicMessage dynamicMessagePrototype;
    public float dynamicMessageAnimationTime;
    public float wantedDynamicZ;
    public int dynamicPoolSize;
    public Vector3 defaultCenterPos = new Vector3(0.5f, 0.5f, 0f);
    int i;
    bool changeCheck;
    bool panelStatus;
    /// <summary>
    /// Console text shared by Print, which appends to it, and UpdateConsole, which rebuilds it from
    /// the list.
    /// </summary>
    string completeString;
    public float defaultDynamicDisplayTime;
    public Color32 defaultDynamicMessageColor;

    FGUIDynamicMessage actualDynamicMessage;

    public void Start()
    {
        Setup();
    }

    public void Setup()
    {
        messages = new List<FGUIConsoleBase.FGUIConsoleMessage>();
        SetupDynamicMessagePool();

        // The first expiry check runs at once, then repeats every messageUpdateRate seconds.
        InvokeRepeating("MessagesUpdate", 0f, messageUpdateRate);
    }

    public void SetupDynamicMessagePool()
    {
        // dynamicPoolSize must be at least 1 because slot 0 is written next. The prototype itself
        // becomes slot 0 and is renamed before it is cloned, so "Msg" becomes "Msg_0" and the
        // clones become "Msg_0(Clone)_1", "Msg_0(Clone)_2" and so on.
        dynamicMessagesPool = new FGUIDynamicMessage[dynamicPoolSize];
        dynamicMessagesPool[0] = dynamicMessagePrototype;
        dynamicMessagesPool[0].gameObject.name = dynamicMessagesPool[0].gameObject.name +
                                                 "_" + 0;

        for (int i = 1; i < dynamicMessagesPool.Length; i++)
        {
            dynamicMessagesPool[i] =
                    ((GameObject)Instantiate(dynamicMessagePrototype.gameObject)).GetComponent<FGUIDynamicMessage>();

            // Each clone's label is added to the console panel so it is laid out with it.
            panel.AddControl(dynamicMessagesPool[i].label);

            dynamicMessagesPool[i].gameObject.name = dynamicMessagesPool[i].gameObject.name + "_" + i;
        }
    }

    public FGUIDynamicMessage GetAvailableDynamic()
    {
        // Returns the first non-null, non-busy entry in index order. When all entries are busy it
        // returns null, and the caller then shows nothing.
        for (int i = 0; i < dynamicMessagesPool.Length; i++)
        {
            if (dynamicMessagesPool[i] != null)
            {
                if (!dynamicMessagesPool[i].busy)
                {
                    return dynamicMessagesPool[i];
                }
            }
        }

        return null;
    }

    public void MessagesUpdate()
    {
        changeCheck = false;
        for (i = 0; i < messages.Count; i++)
        {
            if (messages[i] != null)
            {
                // A message expires once its endTime is earlier than Time.time. Any removal
                // triggers a single rebuild after the loop.
                if (messages[i].endTime < Time.time)
                {
                    messages.RemoveAt(i);
                    changeCheck = true;
                }
            }
        }
        if (changeCheck)
        {
            UpdateConsole();
        }
    }

    public void UpdateConsole()
    {
        // The text is rebuilt from scratch so expired messages vanish; each line reads " - " +
        // message + newline.
        completeString = String.Empty;
        for (i = 0; i < messages.Count; i++)
        {
            if (messages[i] != null)
            {
                completeString = completeString + " - " + messages[i].message + "\n";
            }
        }
        // An empty list hides the label, since the string overload ignores empty text and would
        // keep the old lines.
        if (messages.Count == 0)
        {
            HideTextConsole();
        }
        else
        {
            if (!txtShowStatus)
            {
                ShowTextConsole();
            }
            UpdateConsole(completeString);
        }
    }

    public void UpdateConsole(string cpS)
    {
        // Null or empty input leaves the previous text. The background layout is still refreshed.
        if (cpS != null && cpS.Length > 0)
        {
            textDisplay.Text = cpS;
        }
        panelBackground.PerformLayout();
    }

    public void Print(string str)
    {
        if (!panelStatus)
            ShowTextConsole();

        GuiSoundController.PlayClip(consoleSound);
        // The message lives messageLifeTime seconds before MessagesUpdate removes it.
        FGUIConsoleBase.FGUIConsoleMessage msg = new FGUIConsoleBase.FGUIConsoleMessage(str, messageLifeTime);
        messages.Add(msg);
        // The text is appended directly so it shows at once; the next rebuild replaces it with the
        // list-based format.
        completeString = completeString + "- " + str + "\n";
        UpdateConsole(completeString);
    }

    public void PrintDynamicMessage(string message, bool move)
    {
        PrintDynamicMessage(defaultCenterPos, message, defaultDynamicDisplayTime, move, false, defaultDynamicMessageColor);
    }

    public void PrintDynamicMessage(string message, bool move, string sound)
    {
        PrintDynamicMessage(defaultCenterPos, message, defaultDynamicDisplayTime, move, sound,
                            defaultDynamicMessageColor);
    }

    public void PrintDynamicMessage(Vector3 viewportPos, string message, float time, bool move, bool sound,
                                    Color32 color)
    {
        // True selects the dynamicMessageSound clip. False passes null, so no clip plays.
        if (sound)
        {
            PrintDynamicMessage(viewportPos, message, time, move, dynamicMessageSound,
                                color);
        }
        else
        {
            PrintDynamicMessage(viewportPos, message, time, move, 
								(string)null, color);
        }
    }

    public void PrintDynamicMessage(Vector3 viewportPos, string message, float time, bool move, string sound,
                                    Color32 color)
    {
        actualDynamicMessage = GetAvailableDynamic();
        if (actualDynamicMessage != null)
        {
            actualDynamicMessage.DisplayMsg(viewportPos, message, color, time, move);
            // A sound plays only when a pooled message was free and displayed.
            if (sound != null && sound.Length > 0)
            {
                GuiSoundController.PlayClip(sound);
            }
        }
    }

    public void ShowTextConsole()
    {
        textDisplay.IsVisible = true;
        txtShowStatus = false;
    }

    public void HideTextConsole()
    {
        textDisplay.IsVisible = false;
        txtShowStatus = false;
    }
}
