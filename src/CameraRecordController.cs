/*
 * Drives the scene camera by hand from the keyboard for recording, and captures screenshots. Start
 * opens up the shared CameraController's distance range, sets its zoom progress to 0, turns off
 * its limits and collects the heroes and the "CameraContainer" transform. After that, Update reads
 * held or pressed keys every frame. Some keys change the controller's wanted values and others
 * rotate or move the container directly. Space starts MoveToWaypoints, which moves the container
 * along the waypoints one step per frame, and Enter stops it.
 */
using UnityEngine;
using System.Collections;

public class CameraRecordController : MonoBehaviour {
	public Transform[] waypoints;
	public bool teleportToFirstWaypoint;
	
	Hero[] heroes;
	Transform camContainer;
	public float zoomSpeed = 0.01f, heightSpeedChange = 0.1f, rotationSpeed = 1, moveSpeed = 0.35f;
	/// <summary>
	/// Kept in [0,1]. It starts at 1 while Start sets the controller's progress to 0, so the first
	/// keypad-plus press sends 1 and the first minus press sends 0.99.
	/// </summary>
	float zoom = 1;
	public int screenCaptureScale = 1;

	// Use this for initialization
	void Start () {
		Debug.Log("Info:\nNUM'+/-' ZOOM\nNUM'*//' Heigh\nNUM4-6,2-8 rotate\nF1-F9 justLookAtHero\nArrows to move\n<enter> to reset\n<space> to trigger follow way\n<Home> to captureScreen\n1-9 to force follow hero");
		Singleton<CameraController>.instance.minDistance = -3;
		Singleton<CameraController>.instance.maxDistance = 8;
		Singleton<CameraController>.instance.SetZoomProgress(0);
		Singleton<CameraController>.instance.LimitCamera = false;
		// Heroes are gathered only here, so heroes created after Start cannot be selected by the
		// number or F keys.
		heroes = Object.FindObjectsOfType<Hero>();
		// An object named "CameraContainer" must exist. If Find returns null, reading .transform
		// throws.
		camContainer = GameObject.Find("CameraContainer").transform;
	}

	// Update is called once per frame
	void Update () {
		// With zoomSpeed 0.01, holding the key takes 100 frames to go from 0 to 1.
		if (Input.GetKey(KeyCode.KeypadPlus)) {
			zoom += zoomSpeed;
			if (zoom > 1)
				zoom = 1;
			Singleton<CameraController>.instance.SetZoomProgress (zoom);
		}
		if (Input.GetKey(KeyCode.KeypadMinus)) {
			zoom -= zoomSpeed;
			if (zoom < 0)
				zoom = 0;
			Singleton<CameraController>.instance.SetZoomProgress (zoom);
		}
		if (Input.GetKey(KeyCode.KeypadMultiply)) {
			Singleton<CameraController>.instance.WantedContainerPosY -= heightSpeedChange;
		}
		if (Input.GetKey(KeyCode.KeypadDivide)) {
			Singleton<CameraController>.instance.WantedContainerPosY += heightSpeedChange;
		}
		// These rotate the container itself, unlike J/L/I/K, which change the controller's wanted
		// rotation values.
		if (Input.GetKey(KeyCode.Keypad4)) {
			camContainer.Rotate(new Vector3(0, -rotationSpeed, 0));
		}
		if (Input.GetKey(KeyCode.Keypad6)) {
			camContainer.Rotate(new Vector3(0, rotationSpeed, 0));
		}
		if (Input.GetKey(KeyCode.Keypad8)) {
			camContainer.Rotate(new Vector3(-rotationSpeed, 0, 0));
		}
		if (Input.GetKey(KeyCode.Keypad2)) {
			camContainer.Rotate(new Vector3(rotationSpeed, 0, 0));
		}
		
		if (Input.GetKey(KeyCode.J)) {
			Singleton<CameraController>.instance.WantedRotY -= rotationSpeed;
		}
		if (Input.GetKey(KeyCode.L)) {
			Singleton<CameraController>.instance.WantedRotY += rotationSpeed;
		}
		if (Input.GetKey(KeyCode.I)) {
			Singleton<CameraController>.instance.WantedRotXOffset -= rotationSpeed;
		}
		if (Input.GetKey(KeyCode.K)) {
			Singleton<CameraController>.instance.WantedRotXOffset += rotationSpeed;
		}

		if (Input.GetKey(KeyCode.UpArrow)) {
			Singleton<CameraController>.instance.WantedPosZOffset += moveSpeed;
		}
		if (Input.GetKey(KeyCode.DownArrow)) {
			Singleton<CameraController>.instance.WantedPosZOffset -= moveSpeed;
		}
		if (Input.GetKey(KeyCode.RightArrow)) {
			Singleton<CameraController>.instance.WantedPosX += moveSpeed;
		}
		if (Input.GetKey(KeyCode.LeftArrow)) {
			Singleton<CameraController>.instance.WantedPosX -= moveSpeed;
		}
		
		// Keys Alpha0–Alpha9 and F1–F9 are parsed by name on each pass.
		for (int i=0; i<10; i++) {
			if (Input.GetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), "Alpha"+i))) {
				// With 3 heroes, key 2 follows heroes[1]. Keys 0 and 4 both cancel, because 3 <=
				// 3.
				if (i == 0 || heroes.Length <= i-1) { // cancel
					// Before the target is cleared, the camera is told to look at where it was, so
					// the view stays pointed at that spot.
					if (Singleton<CameraController>.instance.forceLookAtTrans != null)
						Singleton<CameraController>.instance.LookAtPoint(Singleton<CameraController>.instance.forceLookAtTrans.position);
					Singleton<CameraController>.instance.forceLookAtTrans = null;
				} else {
					Singleton<CameraController>.instance.forceLookAtTrans = heroes[i-1].Trans;
				}
			}
			// Only the F keys up to the hero count are checked, so heroes[i-1] stays in range.
			if (i > 0 && i <= heroes.Length) {
				if (Input.GetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), "F" + i))) {
					camContainer.LookAt(heroes[i-1].Position, Vector3.up);
				}
			}
		}
		
		if (Input.GetKeyDown(KeyCode.Return)) {
			camContainer.rotation = Quaternion.identity;
			Singleton<CameraController>.instance.SetZoomProgress (0);
			if (Singleton<CameraController>.instance.forceLookAtTrans != null)
				Singleton<CameraController>.instance.LookAtPoint(Singleton<CameraController>.instance.forceLookAtTrans.position);
			Singleton<CameraController>.instance.forceLookAtTrans = null;
			// This ends any waypoint movement. Each step runs as its own coroutine, so this stops
			// whichever step is current.
			StopAllCoroutines();
		}
		
		if (Input.GetKeyDown(KeyCode.Space)) {
			// Starting from -1 makes waypoint 0 the first target.
			StartCoroutine(MoveToWaypoints(-1));
		}
		
		if (Input.GetKeyDown(KeyCode.Home)) {
			string filename = Application.dataPath + "/../Screenshot" + System.DateTime.Now.ToString("dd-MM_hh-mm-ss") + ".png";
			Debug.Log("Save screenshot to " + filename);
			Application.CaptureScreenshot(filename, screenCaptureScale);
		}
	}
	
	/// <summary>
	/// Each call moves toward waypoint currWaypointId+1 and then starts a new coroutine for the
	/// next frame. The run ends once the index passes the last waypoint.
	/// </summary>
	IEnumerator MoveToWaypoints(int currWaypointId) {
		int nextWaypointId = currWaypointId + 1;
		if (nextWaypointId >= waypoints.Length) {
			yield break;
		}
		
		Vector3 moveV = waypoints[nextWaypointId].position - camContainer.position;
		float distanceToNextWaypoint = moveV.magnitude;
		if (currWaypointId == -1 && teleportToFirstWaypoint) {
			camContainer.position = waypoints[nextWaypointId].position;
			yield return new WaitForEndOfFrame(); // wait for end of frame to let the camera look at new position
			StartCoroutine(MoveToWaypoints(nextWaypointId));
		} else if (distanceToNextWaypoint < moveSpeed) {
			StartCoroutine(MoveToWaypoints(nextWaypointId));
		} else {
			moveV.Normalize();
			// Example: with moveSpeed 0.35 and a target 1 unit away, it takes three steps and then
			// the remaining 0.05 counts as arrived.
			camContainer.position += moveV * moveSpeed;
			yield return new WaitForEndOfFrame();
			StartCoroutine(MoveToWaypoints(currWaypointId));
		}
	}
}
