// Stand-in for the Daikon Forge GUI library's gesture components (dfGestureBase, dfFlickGesture); the
// library is not served by any registry. A gesture sits beside a control and follows the mouse
// events the control signals to it: a press released soon enough and far enough away is a flick.
using UnityEngine;

public abstract class dfGestureBase : MonoBehaviour
{
	public dfGestureState State { get; protected set; }
	public Vector2 StartPosition { get; protected set; }
	public Vector2 CurrentPosition { get; protected set; }
	protected float StartTime { get; set; }
}

public class dfFlickGesture : dfGestureBase
{
	[SerializeField] protected float timeout = 0.25f;
	[SerializeField] protected float minDistance = 25f;

	public event dfGestureEventHandler<dfFlickGesture> FlickGesture;

	protected void OnMouseDown(dfControl source, dfMouseEventArgs args)
	{
		State = dfGestureState.Possible;
		StartPosition = CurrentPosition = args.Position;
		StartTime = Time.realtimeSinceStartup;
	}

	protected void OnMouseUp(dfControl source, dfMouseEventArgs args)
	{
		if (State != dfGestureState.Possible)
			return;
		CurrentPosition = args.Position;
		bool flick = Time.realtimeSinceStartup - StartTime <= timeout && Vector2.Distance(StartPosition, CurrentPosition) >= minDistance;
		State = flick ? dfGestureState.Ended : dfGestureState.Failed;
		if (flick && FlickGesture != null)
			FlickGesture(this);
	}
}
