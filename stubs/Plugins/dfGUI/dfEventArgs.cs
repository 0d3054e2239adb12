// Stand-in for dfGUI's event argument classes (mouse, keyboard, focus, touch, drag) and dfTouchInfo: plain data the stand-in's controls pass to handlers.
using UnityEngine;

public class dfControlEventArgs
{
    public dfControl Source { get; internal set; }
    /// <summary>
    /// Nothing in this stub ever sets Used, so it always stays false. dfGUI's event args have a
    /// Use() method that marks the event as handled.
    /// </summary>
    public bool Used { get; private set; }

    public dfControlEventArgs(dfControl source)
    {
        Source = source;
    }
}

public class dfMouseEventArgs : dfControlEventArgs
{
    public dfMouseButtons Buttons { get; private set; }
    public int Clicks { get; private set; }
    public Vector2 Position { get; private set; }

    public dfMouseEventArgs(dfControl source, dfMouseButtons buttons, int clicks, Vector2 position) : base(source)
    {
        Buttons = buttons;
        Clicks = clicks;
        Position = position;
    }
}

public class dfTouchEventArgs : dfMouseEventArgs
{
    public dfTouchInfo Touch { get; private set; }

    public dfTouchEventArgs(dfControl source, dfTouchInfo touch) : base(source, dfMouseButtons.Left, touch.tapCount, touch.position)
    {
        Touch = touch;
    }
}

public class dfKeyEventArgs : dfControlEventArgs
{
    public KeyCode KeyCode { get; set; }

    public dfKeyEventArgs(dfControl source, KeyCode key) : base(source)
    {
        KeyCode = key;
    }
}

public class dfFocusEventArgs : dfControlEventArgs
{
    public dfControl LostFocus { get; private set; }

    public dfFocusEventArgs(dfControl gotFocus, dfControl lostFocus) : base(gotFocus)
    {
        LostFocus = lostFocus;
    }
}

public class dfDragEventArgs : dfControlEventArgs
{
    public dfDragEventArgs(dfControl source) : base(source)
    {
    }
}

public struct dfTouchInfo
{
    public int fingerId;
    public TouchPhase phase;
    public Vector2 position;
    public int tapCount;

    public dfTouchInfo(int fingerId, TouchPhase phase, int tapCount, Vector2 position)
    {
        this.fingerId = fingerId;
        this.phase = phase;
        this.tapCount = tapCount;
        this.position = position;
    }
}
