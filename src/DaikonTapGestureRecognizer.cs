/*
 * Event argument types for drag-and-drop and touch input on dfControl elements, where
 * dfTouchEventArgs also rescales a touch's movement to the current frame's duration.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class dfDragEventArgs : dfControlEventArgs
{
    internal dfDragEventArgs(dfControl source) : base(source)
    {
        State = dfDragDropState.None;
    }

    internal dfDragEventArgs(dfControl source, dfDragDropState state, object data, Ray ray, Vector2 position) : base(source)
    {
        this.Data = data;
        this.State = state;
        this.Position = position;
        this.Ray = ray;
    }

    public dfDragDropState State { get; set; }
    public object Data { get; set; }
    public Vector2 Position { get; set; }
    public dfControl Target { get; set; }
    public Ray Ray { get; set; }
}

public class dfTouchEventArgs : dfMouseEventArgs
{
    public dfTouchEventArgs(dfControl Source, dfTouchInfo touch, Ray ray) : base(Source, dfMouseButtons.Left, touch.tapCount, ray, touch.position, 0)
    {
        this.Touch = touch;
        this.Touches = new List<dfTouchInfo>() { touch };

        // Undoes a slow-motion timeScale so the step matches real time: deltaTime 0.01 at
        // timeScale 0.5 becomes 0.02, while scales of 0 or at least 1 leave deltaTime as it is.
        var actualTimeStep = Time.deltaTime;
        if (Time.timeScale > 0 && Time.timeScale < 1)
            actualTimeStep *= 1f / Time.timeScale;

        // Scales the touch's movement to one frame: deltaPosition (4,0) over a touch deltaTime of
        // 0.04 with a step of 0.02 gives (2,0), and times at or below float.Epsilon fall back to
        // the raw delta.
        if (touch.deltaTime > float.Epsilon && actualTimeStep > float.Epsilon)
            this.MoveDelta = touch.deltaPosition * (actualTimeStep / touch.deltaTime);
        else
            this.MoveDelta = touch.deltaPosition;
    }

    public dfTouchEventArgs(dfControl source, List<dfTouchInfo> touches, Ray ray) : this(source, touches.First(), ray)
    {
        this.Touches = touches;
    }

    public dfTouchEventArgs(dfControl Source) : base(Source)
    {
        this.Position = Vector2.zero;
    }

    public dfTouchInfo Touch { get; private set; }
    public List<dfTouchInfo> Touches { get; private set; }
    public bool IsMultiTouch { get { return this.Touches.Count > 1; } }
}
