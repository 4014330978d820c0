/// <summary>
/// Event handler signatures for dfControl, each tagged with a dfEventCategory label. Every one
/// except ValueChangedEventHandler passes the sending control first, followed by event-specific
/// data.
/// </summary>
[dfEventCategory("Child Controls")]
public delegate void ChildControlEventHandler(dfControl container, dfControl child);

[dfEventCategory("General")]
public delegate void ControlCallbackHandler(dfControl control);

[dfEventCategory("Mouse Input")]
public delegate void ControlMultiTouchEventHandler(dfControl control, dfTouchEventArgs touchData);

[dfEventCategory("Drag and Drop")]
public delegate void DragEventHandler(dfControl control, dfDragEventArgs dragEvent);

[dfEventCategory("Focus")]
public delegate void FocusEventHandler(dfControl control, dfFocusEventArgs args);

[dfEventCategory("Keyboard Input")]
public delegate void KeyPressHandler(dfControl control, dfKeyEventArgs keyEvent);

[dfEventCategory("Mouse Input")]
public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);

/// <summary>
/// Generic over T, so one delegate shape fits properties of any type.
/// </summary>
[dfEventCategory("Properties")]
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

/// <summary>
/// Unlike PropertyChangedEventHandler, the sender here is typed as object, so it need not be a
/// dfControl.
/// </summary>
[dfEventCategory("Properties")]
public delegate void ValueChangedEventHandler<T>(object sender, T value);
