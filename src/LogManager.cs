/*
 * Unity component that hides the debug console on start and disables itself in production for
 * non-developers. Static calls queue debug rectangles and spheres, which the next gizmo pass draws
 * and then clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogManager : MonoBehaviour {

	private float lastViewChange = 0f;
	
	static List<QTree.BoundingRect> rectsToDrawInQueue;
	
	static List<Vector3> spheresToDrawInQueue;

	private float lastTouchTime;
	
	/// <summary>
	/// manage Debugging Console
	/// </summary>
	public void Start(){
		Hide();
		
		// The queues are static but created here, so DrawRect and DrawSphere throw if called
		// before any LogManager has started.
		rectsToDrawInQueue = new List<QTree.BoundingRect>();
		spheresToDrawInQueue = new List<Vector3>();

        // disable console on production for non developers
        if (Singleton<BuildInfo>.instance.stage == Stage.PRODUCTION && LegalityCheck.IsDeveloper == false)
        {
            this.enabled = false;
        }
	}
	
	/// <summary>
	/// Show the Log
	/// </summary>
	public void Show(){
		DebugConsole.IsOpen = true;
	}
	
	/// <summary>
	/// Hide the Log
	/// </summary>
	public void Hide(){
		DebugConsole.IsOpen = false;
	}
	
	public static void DrawRect(Vector3 pos, float size){
		// Centres a square on the position in the XZ plane, e.g. pos (10, 0, 20) with size 4 gives
		// a rect at (8, 18) sized 4 by 4.
		QTree.BoundingRect rect = new QTree.BoundingRect(pos.x - (size * 0.5f), pos.z - (size * 0.5f), size, size);
		DrawRect(rect);	
	}
	
	public static void DrawRect(QTree.BoundingRect r){
		// Once more than 1000 rects are queued without a gizmo pass, the whole queue is dropped
		// instead of growing.
		if(rectsToDrawInQueue.Count > 1000)
			rectsToDrawInQueue.Clear();		
		rectsToDrawInQueue.Add(r);
	}
	
	public static void DrawSphere(Vector3 pos){
		 if(spheresToDrawInQueue.Count > 1000)
			spheresToDrawInQueue.Clear();	
		spheresToDrawInQueue.Add(pos);
	}
	
	private void OnDrawGizmos(){
		if(rectsToDrawInQueue == null && spheresToDrawInQueue == null) 
			return;
		
		Gizmos.color = Color.green;
		foreach (QTree.BoundingRect r in rectsToDrawInQueue) {
			// Rect X and Y map to world X and Z, and the box is raised by half its height so it
			// rests on y = 0, e.g. rect (8, 18, 4, 4) gives centre (10, 2, 20).
			Vector3 cTemp = new Vector3(r.X + r.Width * 0.5f, r.Height * 0.5f, r.Y + r.Height * 0.5f);
			Gizmos.DrawWireCube( cTemp, new Vector3(r.Width, r.Height, r.Height) );
		}
		rectsToDrawInQueue.Clear();
		
		Gizmos.color = Color.blue;
		foreach (Vector3 sphere in spheresToDrawInQueue) {
			Gizmos.DrawSphere( sphere, (float)0.2);
		}
		spheresToDrawInQueue.Clear();	
	}
}
