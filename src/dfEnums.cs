/*
 * Global-namespace enums and one delegate for a UI toolkit: clipping, orientation, drag-and-drop,
 * fill and play direction, gesture states, markup layout and tokens, keyboard triggers, mouse
 * buttons, pivots, sprite flips, text scaling, and tween loops and states. Every enum member is
 * given an explicit value.
 */
using System;

public enum dfClippingMethod
{
    Software = 0,
    Shader = 1
}

public enum dfControlOrientation
{
    Horizontal = 0,
    Vertical = 1
}

public enum dfDragDropState
{
    None = 0,
    Dragging = 1,
    Dropped = 2,
    Denied = 3,
    Cancelled = 4,
    CancelledNoTarget = 5
}

public enum dfFillDirection
{
    Horizontal = 0,
    Vertical = 1
}

/// <summary>
/// Generic handler whose gesture parameter must derive from dfGestureBase.
/// </summary>
public delegate void dfGestureEventHandler<T>(T gesture) where T : dfGestureBase;

public enum dfGestureState
{
    None = 0,
    Possible = 1,
    Began = 2,
    Changed = 3,
    Ended = 4,
    Cancelled = 5,
    Failed = 6
}

public enum dfIntersectionType
{
    None = 0,
    Inside = 1,
    Intersecting = 2
}

/// <summary>
/// Member names mirror CSS display keywords in camel case.
/// </summary>
public enum dfMarkupDisplayType
{
    inline = 0,
    block = 1,
    listItem = 2,
    inlineBlock = 3,
    table = 4,
    inlineTable = 5,
    tableRowGroup = 6,
    tableHeaderGroup = 7,
    tableFooterGroup = 8,
    tableRow = 9,
    tableColumnGroup = 10,
    tableColumn = 11,
    tableCell = 12,
    tableCaption = 13,
    none = 14,
    inherit = 15
}

public enum dfMarkupTextAlign
{
    Left = 0,
    Right = 1,
    Center = 2,
    Justify = 3
}

public enum dfMarkupTextDecoration
{
    None = 0,
    Underline = 1,
    Overline = 2,
    LineThrough = 3
}

public enum dfMarkupTokenType
{
    Invalid = 0,
    Text = 1,
    Whitespace = 2,
    Newline = 3,
    StartTag = 4,
    EndTag = 5
}

public enum dfMarkupVerticalAlign
{
    Baseline = 0,
    Top = 1,
    Middle = 2,
    Bottom = 3,
    /// <summary>
    /// None is 4 here, not 0, so a default-initialised field reads as Baseline.
    /// </summary>
    None = 4
}

public enum dfMobileKeyboardTrigger
{
    Manual = 0,
    ShowOnFocus = 1,
    ShowOnClick = 2,
    ShowOnFocusOrClick = 3
}

/// <summary>
/// Powers of two, so buttons combine: Left | Right is 3.
/// </summary>
[Flags]
public enum dfMouseButtons
{
    None = 0,
    Left = 1,
    Right = 2,
    Middle = 4
}

public enum dfPivotPoint
{
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    MiddleLeft = 3,
    MiddleCenter = 4,
    MiddleRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8
}

public enum dfPlayDirection
{
    Forward = 0,
    Reverse = 1
}

public enum dfProgressFillMode
{
    Stretch = 0,
    Fill = 1
}

/// <summary>
/// FlipHorizontal | FlipVertical is 3, meaning both flips.
/// </summary>
[Flags]
public enum dfSpriteFlip
{
    None = 0,
    FlipHorizontal = 1,
    FlipVertical = 2
}

public enum dfTextScaleMode
{
    None = 0,
    ControlSize = 1,
    ScreenResolution = 2
}

public enum dfTweenLoopType
{
    Once = 0,
    Loop = 1,
    PingPong = 2
}

public enum dfTweenState
{
    Stopped = 0,
    Paused = 1,
    Playing = 2,
    Started = 3
}

public enum dfVerticalAlignment
{
    Top = 0,
    Middle = 1,
    Bottom = 2
}
