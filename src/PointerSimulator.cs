/*
 * Replays recorded pointer input. Pressing P loads an event array from a JSON file in the data
 * folder and starts a coroutine. The coroutine waits out the gap between event timestamps and
 * passes each phase to the input manager's pointer controller as pointer 0. On each release it
 * also raycasts from the GUI camera and clicks the controls it hits. Pressing P again, or reaching
 * the end of the recording, stops playback.
 */
using UnityEngine;
using System.Collections;
using System.IO;
public class PointerSimulator : PersistentSingleton<PointerSimulator>
{
	/// <summary>
	/// Filled by Load; events replay in array order, and each time is read as seconds since
	/// playback started.
	/// </summary>
	PointerEvent [] pointerEvents;
	bool isPlaying = false;
	float lastEventTime = 0f;
	/// <summary>
	/// Kept so StopPlaying can stop this exact coroutine instance and then null it.
	/// </summary>
	IEnumerator playingCoroutine;
	
	void Update ()
	{
		// The else-if keeps one key press from both starting and stopping playback in the same
		// frame.
		if(isPlaying == false && Input.GetKeyDown(KeyCode.P))
		{
			StartPlaying ();
		}
		else if(isPlaying == true && Input.GetKeyDown(KeyCode.P) == true)
		{
			StopPlaying();
		}
	}
	
	public void StartPlaying ()
	{
		// The file is reread on every start; if it cannot be opened, the exception is thrown here,
		// before isPlaying is set.
		Load ();
		isPlaying = true;
		playingCoroutine = Playing_Coroutine();
		StartCoroutine(playingCoroutine);
	}
	
	IEnumerator Playing_Coroutine ()
	{
		lastEventTime = 0f;
		foreach (PointerEvent evt in pointerEvents) {
			// The wait is the gap from the previous event. lastEventTime is reset at the start
			// of each run.
			yield return new WaitForSeconds (evt.time - lastEventTime);
			lastEventTime = evt.time;
			Debug.Log (evt.ToString ());
			switch (evt.phase) {
			case PointerPhase.Began:
					InputManager.PointerController.OnPhaseBegan (0, evt.position);
				break;
			case PointerPhase.Moved:
					InputManager.PointerController.OnPhaseMoved (0, evt.position);
				break;
			case PointerPhase.Ended:
					InputManager.PointerController.OnPhaseEnded (0, evt.position);
				// A release also sends a synthetic click to the GUI under the pointer.
				SimulateClick (evt.position);
				break;
				}
		}
		// StopPlaying clears the flag and halts the running coroutine.
		StopPlaying ();
	}
	
	public void StopPlaying ()
	{
		isPlaying = false;
		if (playingCoroutine != null)
		{
			StopCoroutine(playingCoroutine);
			playingCoroutine = null;
		}
	}
	public void Load ()
	{
		string toLoad = "";
		// Only the first line of pointer.rec is read, so the whole JSON array must sit on that one
		// line.
		StreamReader reader = new StreamReader(Application.dataPath+"/pointer.rec");
		toLoad = reader.ReadLine();
		reader.Close();
		Debug.Log(toLoad);
		// This empty array only supplies the PointerEvent[] type that Deserialize needs.
		pointerEvents = new PointerEvent[0];
		Pathfinding.Serialization.JsonFx.JsonReaderSettings readerSettings = new Pathfinding.Serialization.JsonFx.JsonReaderSettings();
		readerSettings.AddTypeConverter(new Pathfinding.Serialization.VectorConverter());
		readerSettings.AddTypeConverter(new Pathfinding.Serialization.UnityObjectConverter());
		readerSettings.AddTypeConverter(new Pathfinding.Serialization.IdConverter());
		readerSettings.AddTypeConverter(new Pathfinding.Serialization.IdKeyValuePairConverter());
		Pathfinding.Serialization.JsonFx.JsonReader reader2 = new Pathfinding.Serialization.JsonFx.JsonReader(toLoad,readerSettings);
		pointerEvents = (PointerEvent[])reader2.Deserialize(pointerEvents.GetType());
	}
	
	void SimulateClick (Vector2 position)
	{
		Ray ray = GUIManager.instance.guiCamera.ScreenPointToRay(position);
		RaycastHit[] hit = null;
		// The range is infinite, so scaling the direction by 100 does not change which colliders
		// are hit.
		hit = Physics.RaycastAll(ray.origin, ray.direction * 100, float.PositiveInfinity);
        if (hit != null && hit.Length > 0)
        {
			double distNear = -10000.0f;
            int nearIndex = -1;
            for (int i = 0; i < hit.Length; ++i)
            {
                Vector3 pnt = hit[i].point;
				Vector3 pnt2 = GUIManager.instance.guiCamera.worldToCameraMatrix.MultiplyPoint(pnt);
                if (pnt2.z > distNear)
                {
                    distNear = pnt2.z;
                    nearIndex = i;
                }
				// Every hit collider that has a dfControl gets a left-click OnClick, whatever its
				// depth.
				GameObject obj = hit[i].collider.gameObject;
				dfControl dfCntrl = obj.GetComponent<dfControl>();
				if(dfCntrl != null)
				dfCntrl.OnClick(new dfMouseEventArgs(dfCntrl, dfMouseButtons.Left, 1, new Ray(), Vector2.zero, 0));
				
            }
        }		
	}
}
