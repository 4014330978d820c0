/*
 * Measures how much each scene object costs per frame by disabling objects one at a time and
 * averaging frame time while each is off. Awake uncaps the frame rate and collects candidates:
 * active root objects without a DebugConsole or this benchmark, plus active children of parents
 * whose names contain "Managers" or "Batched". It also disables every Reactor and EntityPath.
 * Start records a baseline frame time and begins a chain in which each StartBench coroutine calls
 * NextBench when done. After the last object, SaveBenches builds a semicolon-separated report,
 * sends it, uploads it as a CSV, and schedules this object's destruction after 5 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class ObjectBenchmark : MonoBehaviour {

    /// <summary>
    /// Upper limit of frames sampled per object; StartBench also stops after 2 seconds.
    /// </summary>
    const int probesCount = 100;
    private List<ObjectBenchData> benches;
    /// <summary>
    /// deltaTime of the Start frame, used as the baseline for the SCostTime column.
    /// </summary>
    private float basicTime;
    /// <summary>
    /// Index of the object being measured; -1 until the first NextBench.
    /// </summary>
    private int benchId;

    private string lastBenchmarkData;

    private bool benchSend = false;
    private void Awake() {
        // Vsync off and a very high target rate, so frame times show real cost instead of the
        // display cap.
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

    void InitBenches() {
        benches = new List<ObjectBenchData>();
        Transform[] gos = Object.FindObjectsOfType<Transform>();
        foreach (Transform t in gos) {
            if (!t.gameObject.activeInHierarchy)
                continue;

            if (t.parent == null) {
                if (t.gameObject.GetComponent<DebugConsole>() == null &&
                    t.gameObject.GetComponent<ObjectBenchmark>() == null) {
                    benches.Add(new ObjectBenchData(t.gameObject));
                }
                continue;
            }
            if (t.parent.name.Contains("Managers") ||
                 t.parent.name.Contains("Batched")) {

                benches.Add(new ObjectBenchData(t.gameObject));
				continue;
            }
        }
        // These stay disabled for the whole run and are not restored here.
        Reactor[] reactors = Object.FindObjectsOfType<Reactor>();
        foreach (Reactor r in reactors) {
            r.enabled = false;
		}
		EntityPath[] paths = Object.FindObjectsOfType<EntityPath>();
		foreach (EntityPath p in paths) {
			p.enabled = false;
		}
		Debug.Log("Benches count: " + benches.Count);
    }

    void NextBench() {
        benchId++;
        // Each finished bench calls back here, so objects are measured strictly one after another.
        if (benches.Count > benchId) {
            StartCoroutine(StartBench(benches[benchId]));
        }
        else {
            SaveBenches();
			Object.Destroy(this.gameObject, 5f);
        }
    }

    /// <summary>
    /// Waits for the end of the frame, disables the object, waits 1 s to settle, samples frames,
    /// then re-enables it. Objects that are already gone or inactive are skipped with zero frames.
    /// </summary>
    System.Collections.IEnumerator StartBench(ObjectBenchData bench) {
        //wait for other objects (before)
        yield return new WaitForEndOfFrame();

        if (bench.go != null &&
            bench.go.activeInHierarchy) {
            bench.go.SetActive(false);

            yield return new WaitForSeconds(1);

            float startTime = Time.time;
            // At 100 fps, 100 frames end at about 1 s; at 30 fps the 2 s limit ends it at about 60
            // frames.
            for (int i = 0; i < probesCount && startTime + 2 > Time.time; i++) {
                bench.frames++;
                bench.timeSum += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
			
            bench.go.SetActive(true);
        }

        //wait for other objects (after)
        yield return new WaitForEndOfFrame();
        NextBench();
	}

    void SaveBenches() {
        Debug.Log("Saving benches...");

        string bDeviceName = SystemInfo.deviceModel + "_" + SystemInfo.deviceType;
        lastBenchmarkData = "";
        try {
        lastBenchmarkData = "ObjectBenchmark:\n" +
            bDeviceName + "\n" +
            "Cores: " + System.Environment.ProcessorCount +
               " Memory: " + SystemInfo.systemMemorySize +
               " MB\nGraphic: " + SystemInfo.graphicsDeviceName +
               " " + SystemInfo.graphicsMemorySize + "MB " +
               "SM:" + SystemInfo.graphicsShaderLevel + "\n" +
            "Scene: " + Application.loadedLevelName + " ProbesCount:" + probesCount + "\n\n";


        // S columns subtract the average off-frame time from the Start baseline, and E columns
        // subtract it from the deltaTime at save time. With a 20 ms baseline and an 18 ms average,
        // the cost is 2 ms. A skipped object has 0 frames, so 0/0 yields NaN.
        lastBenchmarkData += "GameObject name;SCostTime(ms);ECostTime(ms)";
        lastBenchmarkData += "\n";

        if (benches == null) {
            lastBenchmarkData += "NULL BENCHES\n";
        }
        else {
            foreach (ObjectBenchData bench in benches) {
                if (bench == null) {
                    lastBenchmarkData += "NULL Bench\n";
                }
                else {
                    lastBenchmarkData += (bench.go?bench.go.name:"Unknown") + ";" +
                    (basicTime * 1000f - bench.timeSum * 1000f / (float)bench.frames) + ";" +
                    (Time.deltaTime * 1000f - bench.timeSum * 1000f / (float)bench.frames) + ";" +
                    "\n";
                }
            }
        }

        }catch(System.Exception e) {
            // Any failure while building the text is appended to the report instead of stopping
            // the save.
            lastBenchmarkData += e;
        }
        try {
            ReportSender.SendReport("ObjBenchamrk " + bDeviceName, bDeviceName, lastBenchmarkData);
            // The file name is device plus date with separators and dots removed, so it cannot
            // form extra path segments.
            string fileName = bDeviceName + "_" + System.DateTime.Now.ToString("dd-MM-yyyy");
            fileName = "objBench_" + fileName.Replace("/", string.Empty).Replace("\\", string.Empty).Replace(".", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty);

            Debug.Log("Uploading file " + "benchmarks/"+fileName + ".csv");
            FileUploader.instance.UploadFileFromString(lastBenchmarkData, "benchmarks/", fileName + ".csv");
            Debug.Log("Benches saved...");
            benchSend = true;
        }
        catch (System.Exception e) {
            Debug.LogError(e);
            // If sending or uploading fails, a separate error report is sent with the exception
            // text.
            ReportSender.SendReport("ObjBenchamrkError ", e.ToString(), string.Empty);
        }

    }

    public string LastBenchmarkData {
        get { return lastBenchmarkData; }
    }

    private void OnGUI() {
         // Progress is the index of the current object over the total number of candidates.
         GUI.Label(new Rect(0, 0, 100, 50), "Progress: " + ((float)benchId/(float)benches.Count));

        if(DebugConsole.instance != null)
            GUI.Label(new Rect(0, 100, 100, 20), "FPS: " + DebugConsole.instance.Fps.current);

        GUI.Label(new Rect(0, 120, 100, 50), "Benchmark send: " + benchSend);
    }

}
