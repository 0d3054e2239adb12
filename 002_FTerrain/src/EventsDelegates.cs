using UnityEngine;

#region Delegates

/// <summary>
/// Event delegate for focus events
/// </summary>
[dfEventCategory("Focus")]
public delegate void FocusEventHandler( dfControl control, dfFocusEventArgs args );

/// <summary>
/// Occurs when a control is added to another control
/// </summary>
[dfEventCategory("Child Controls")]
public delegate void ChildControlEventHandler(dfControl container, dfControl child);

/// <summary>
/// Event delegate for multi-touch mouse events
/// </summary>
[dfEventCategory("Mouse Input")]
public delegate void ControlMultiTouchEventHandler(dfControl control, dfTouchEventArgs touchData);

/// <summary>
/// Event delegate for general callback events
/// </summary>
[dfEventCategory("General")]
public delegate void ControlCallbackHandler(dfControl control);

/// <summary>
/// Event delegate for drag & drop events
/// </summary>
[dfEventCategory("Drag and Drop")]
public delegate void DragEventHandler(dfControl control, dfDragEventArgs dragEvent);
#endregion 
