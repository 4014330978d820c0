/*
 * Measures rendering cost at eight progressively smaller screen resolutions and DPI values, then
 * reports the results. Awake disables input, entity and path controllers and builds the bench
 * list. Start chains the benches through NextBench: each StartBench coroutine switches resolution,
 * waits, samples frame times and calls NextBench again. After the last bench, SaveBenches builds a
 * semicolon-separated table, sends it as a report and uploads it through FileUploader, and the
 * GameObject destroys itself five seconds later.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Assets._Controller;

/// <summary>
/// One resolution step: the target DPI and size, plus the frame count, summed frame time and FPS
/// sampled while it ran.
/// </summary>
public class DpiBenchData {
	public int sWidth;
	public int sHeight;
	public float dpi;
	public float timeSum = 0;
	public int frames = 0;
	public float framerate;

	public DpiBenchData(float dpi, int sWidth, int sHeight) {
		this.dpi = dpi;
		this.sWidth = sWidth;
		this.sHeight = sHeight;
	}
}

public class DpiBenchmark : MonoBehaviour {
	const int probesCount = 100;

	List<DpiBenchData> benches;
	/// <summary>
	/// Time.deltaTime read in Start; SaveBenches subtracts each bench's mean frame time from it.
	/// </summary>
	float basicTime;
	/// <summary>
	/// Starts at -1 so the first NextBench call moves it to 0.
	/// </summary>
	int benchId;
	string lastBenchmarkData = null;
	public string LastBenchmarkData { get { return lastBenchmarkData; } }

	bool benchSend;

	int startScreenWidth;
	int startScreenHeight;
	float startDpi;

	#region Preparing
	void Awake() {
		// An uncapped frame rate with vSync off lets frame time follow rendering cost rather than
		// the display refresh.
		Application.targetFrameRate = 4000;
		QualitySettings.vSyncCount = 0;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		InitBenches();
	}

	void Start() {
		basicTime = Time.deltaTime;
		benchId = -1;
		NextBench();
	}

	/// <summary>
	/// Copied each frame so the sampling coroutine reads the latest delta.
	/// </summary>
	float deltaTime;
	void Update() {
		deltaTime = Time.deltaTime;
	}

	void InitBenches() {
		// Tune up benchmark
		var inputControllers = FindObjectsOfType<InputController>();
		foreach (var entityController in inputControllers) {
			if (entityController != null) {
				entityController.enabled = false;
			}
		}
		var entityControllers = FindObjectsOfType<IEntityController>();
		foreach (var entityController in entityControllers) {
			if (entityController != null) {
				entityController.enabled = false;
			}
		}
		var entityPaths = FindObjectsOfType<EntityPath>();
		foreach (var entityPath in entityPaths) {
			if (entityPath != null) {
				entityPath.enabled = false;
			}
		}
		CameraController.instance.LookAtPoint(Assets.maps.MapManager.instance.currentMapMiddle3D);

		// DPI Benchmark
		startScreenWidth = Screen.width;
		startScreenHeight = Screen.height;
		startDpi = Screen.dpi;

		benches = new List<DpiBenchData>();

		// Scales from 100% down to 30% in 10% steps: i = 0 gives 1.0 and i = 7 gives 0.3, so a
		// 1920x1080 start ends at 576x324, with DPI floored.
		for (int i = 0; i < 8; i++) {
			float percent = (10 - i) / 10.0f;

			benches.Add(new DpiBenchData(Mathf.Floor(startDpi * percent), (int)(startScreenWidth * percent), (int)(startScreenHeight * percent)));
		}
		Debug.Log("Benches count: " + benches.Count);
	}
	#endregion

	#region Do_Benchmark
	void NextBench() {
		benchId++;
		if (benches.Count > benchId) {
			Debug.Log("Progress: " + (float)benchId / (float)benches.Count);
			StartCoroutine(StartBench(benches[benchId]));
		} else {
			SaveBenches();
			Destroy(gameObject, 5); // Remove benchmark controller
		}
	}

	IEnumerator StartBench(DpiBenchData bench) {
		yield return new WaitForEndOfFrame();
		Debug.Log("Testing dpi " + bench.dpi + " & Resolution " + bench.sWidth + "x" + bench.sHeight);
		// Requests fullscreen. The following 10 second wait lets the new resolution settle before
		// sampling.
		Screen.SetResolution(bench.sWidth, bench.sHeight, true);

		// Warming up
		yield return new WaitForSeconds(10);
		yield return new WaitForEndOfFrame();

		var startTime = Time.time;
		int i = 0;
		// Stops after probesCount (100) frames or two seconds of game time, whichever comes first.
		while ((i < probesCount) && (startTime + 2 > Time.time)) {
			bench.frames++;
			bench.timeSum += deltaTime;

			yield return new WaitForEndOfFrame();
			i++;
		}
		// FPS comes from DebugConsole's counter at the end of sampling, not from timeSum.
		bench.framerate = DebugConsole.instance.Fps.current;

		yield return new WaitForEndOfFrame();
		NextBench();
	}

	void SaveBenches() {
		Debug.Log("Saving benches...");
		var deviceInfo = SystemInfo.deviceModel + "_" + SystemInfo.deviceType;
		// Saving all results to CSV
		lastBenchmarkData = string.Empty;
		try {
			lastBenchmarkData = "DPIBenchmark:\n" + deviceInfo + "\nCores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize + " MB\n" +
					"Graphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel + "\n";
			lastBenchmarkData += "Scene: " + Application.loadedLevelName + " ProbesCount:" + probesCount + "\n\n";
			lastBenchmarkData += "DPI;SWidth;SHeight;SCostTime(ms);ECostTime(ms);FPS";
			lastBenchmarkData += "\n";
			if (benches == null) {
				lastBenchmarkData += "NULL BENCHES\n";
			} else {
				foreach (DpiBenchData bench in benches) {
					if (bench == null) {
						lastBenchmarkData += "NULL Bench\n";
						continue;
					}
					lastBenchmarkData += bench.dpi + ";" + bench.sWidth + ";" + bench.sHeight + ";";
					// Both cost columns subtract the bench's mean frame time in ms from a
					// reference: the Start delta here, the current delta in the next column.
					// Example: 1.0 s over 60 frames is a 16.67 ms mean, and with basicTime 0.02
					// this reads 20 - 16.67 = 3.33.
					lastBenchmarkData += (basicTime * 1000 - (bench.timeSum * 1000) / bench.frames) + ";";
					lastBenchmarkData += (Time.deltaTime * 1000 - (bench.timeSum * 1000) / bench.frames) + ";";
					lastBenchmarkData += bench.framerate + ";";
				lastBenchmarkData += "\n";
				}
			}
		} catch (Exception ex) {
			// A formatting failure appends the exception text to the partial table.
			lastBenchmarkData += ex;
		}

		try {
			ReportSender.SendReport("DPIBenchamrk " + deviceInfo, deviceInfo, lastBenchmarkData);

			// Uploading file to data center
			var timeStampText = deviceInfo + "_" + System.DateTime.Now.ToString("dd-MM-yyyy");
			// Removes slashes, dots, tabs and newlines from the device name and date so the text
			// can be used as a file name.
			timeStampText = "dpiBench_" + timeStampText.Replace("/", "").Replace(@"\", "").Replace(".", "").Replace("\t", "").Replace("\n", "");

			Debug.Log("Uploading file benchmarks/" + timeStampText + ".csv");
			Singleton<FileUploader>.instance.UploadFileFromString(lastBenchmarkData, "benchmarks/", timeStampText + ".csv");
			Debug.Log("Benches saved...");

			// Set only if the report and upload calls return without throwing. OnGUI displays it.
			benchSend = true;
		} catch (Exception ex) {
			Debug.LogError(ex);
			ReportSender.SendReport("DPIBenchamrkError ", ex.ToString(), string.Empty);
		}
	}

	void OnGUI () {
		GUI.Label(new Rect(0, 0, 100, 50), "Progress: " + (float)benchId / (float)benches.Count);
		if (DebugConsole.instance != null)
			GUI.Label(new Rect(0, 100, 100, 20), "FPS: " + DebugConsole.instance.Fps.current);
		GUI.Label(new Rect(0, 120, 100, 50), "Benchmark send: " + benchSend);
	}
	#endregion
}
