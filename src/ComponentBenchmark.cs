/*
 * Measures how much frame time each top-level scene object costs by switching its behaviours off
 * and timing the frames. Awake removes the frame-rate cap and collects the candidate objects.
 * Start records a baseline frame time with everything running, then starts a chain: each
 * StartBench coroutine disables one object's enabled MonoBehaviours, samples frames, restores them
 * and calls NextBench for the next object. The last entry goes to FinalBench, which disables
 * nearly every behaviour in the scene at once. SaveBenches then builds a semicolon-separated
 * report, sends it and uploads it as a CSV file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComponentBenchmark : MonoBehaviour
{
    /// <summary>
    /// Upper bound on frames sampled per bench. Sampling also stops after 2 seconds, whichever
    /// limit comes first.
    /// </summary>
    const int probesCount = 100;
    List<ObjectBenchData> benches;
    float basicTime;
    int benchId;
    string lastBenchmarkData;

    void Awake()
    {
        // With no frame cap, no vSync and no screen sleep, frame time reflects real work rather
        // than a display limit.
        Application.targetFrameRate = 4000;
        QualitySettings.vSyncCount = 0;
        Screen.sleepTimeout = -1;

        InitBenches();
    }

    void Start()
    {
        // The baseline is the delta time of a single frame at Start, with every behaviour still
        // enabled. SaveBenches subtracts each bench's average from it.
        basicTime = Time.deltaTime;
        benchId = -1;
        NextBench();
    }

    void InitBenches()
    {
        benches = new List<ObjectBenchData>();

        // Candidates are active root objects that hold neither the DebugConsole nor this
        // benchmark, plus active objects whose direct parent's name contains Managers.
        Transform[] transforms = FindObjectsOfType<Transform>();

        foreach (Transform t in transforms)
        {
            if (!t.gameObject.activeInHierarchy)
                continue;

            if (t.parent == null)
            {
                if(t.gameObject.GetComponent<DebugConsole>() == null && t.gameObject.GetComponent<ComponentBenchmark>() == null)
                    benches.Add(new ObjectBenchData(t.gameObject));
            }
            else if (t.parent.name.Contains("Managers"))
            {
                benches.Add(new ObjectBenchData(t.gameObject));
            }
        }

        // The empty AllComponents object is added last as the entry that FinalBench fills. It is
        // created after the scan, so it never becomes a root bench itself.
        benches.Add(new ObjectBenchData(new GameObject("AllComponents")));

        Debug.Log("Benches count: " + benches.Count);
    }

    void NextBench()
    {
        benchId++;
        // Indices up to Count minus 2 get a per-object bench. With 5 entries, benchIds 0 to 3 run
        // StartBench and benchId 4, the AllComponents entry, runs FinalBench.
        if (benches.Count - 1 > benchId)
        {
            Debug.Log("Progress: " + (float)benchId / (float)benches.Count);
            StartCoroutine(StartBench(benches[benchId]));
        }
        else
        {
            StartCoroutine(FinalBench());
        }
    }

    System.Collections.IEnumerator StartBench(ObjectBenchData bench)
    {
        yield return new WaitForEndOfFrame();

        // Objects destroyed or deactivated since the scan are skipped, and their frame count stays
        // at 0.
        if (bench.go != null && bench.go.activeInHierarchy)
        {
            Debug.Log("Testing " + bench.go.name);

            MonoBehaviour[] components = bench.go.GetComponentsInChildren<MonoBehaviour>();
            List<MonoBehaviour> toEnable = new List<MonoBehaviour>();

            // Only behaviours that are enabled now are disabled and remembered. Restoring them
            // later brings back the earlier state and leaves already-disabled ones off.
            foreach (MonoBehaviour com in components)
            {
                if (com != null && com.enabled)
                {
                    toEnable.Add(com);
                    com.enabled = false;
                }
            }

            // One second of settling time after disabling, before any samples are counted.
            yield return new WaitForSeconds(1);
            float startTime = Time.time;

            // Each pass adds one frame's delta time. The loop ends after 100 frames or once 2
            // seconds have passed.
            for (int i = 0; i < probesCount && startTime + 2 > Time.time; ++i)
            {
                bench.frames++;
                bench.timeSum += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            foreach (MonoBehaviour com in toEnable)
            {
                // The null check covers behaviours that were destroyed while switched off.
                if (com != null)
                {
                    com.enabled = true;
                }
            }
        }

        yield return new WaitForEndOfFrame();

        NextBench();
    }

    System.Collections.IEnumerator FinalBench()
    {
        yield return new WaitForEndOfFrame();

        // benchId is the last index here, as set by NextBench.
        ObjectBenchData bench = benches[benchId];

        if (bench.go != null && bench.go.activeInHierarchy)
        {
            Debug.Log("Testing " + bench.go.name);

            MonoBehaviour[] components = FindObjectsOfType<MonoBehaviour>();
            List<MonoBehaviour> toEnable = new List<MonoBehaviour>();

            foreach (MonoBehaviour com in components)
            {
                // Every enabled behaviour in the scene is switched off except those on objects
                // holding the DebugConsole or a ComponentBenchmark, so this component's GUI and
                // reporting keep running.
                if (com != null && com.enabled && com.gameObject.GetComponent<DebugConsole>() == null && com.GetComponent<ComponentBenchmark>() == null)
                {
                    toEnable.Add(com);
                    com.enabled = false;
                }
            }

            yield return new WaitForSeconds(1);
            float startTime = Time.time;

            for (int i = 0; i < probesCount && startTime + 2 > Time.time; ++i)
            {
                bench.frames++;
                bench.timeSum += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            foreach (MonoBehaviour com in toEnable)
            {
                if (com != null)
                {
                    com.enabled = true;
                }
            }
        }

        yield return new WaitForEndOfFrame();

        SaveBenches();
        // The object is destroyed after 5 seconds, so the progress and send labels stay on screen
        // briefly.
        Destroy(gameObject, 5);
    }

    void SaveBenches()
    {
        Debug.Log("Saving benches...");
        string deviceInfo = SystemInfo.deviceModel + "_" + SystemInfo.deviceType;
        // The header lists device model and type, core count, memory, graphics device and shader
        // level, followed by scene and probe count.
        lastBenchmarkData = "ComponentBenchmark:\n" + deviceInfo + "\nCores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize +" MB\nGraphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel + "\n";
        lastBenchmarkData += "Scene: " + Application.loadedLevelName + " ProbesCount:" + probesCount + "\n\n";
        lastBenchmarkData += "GameObject name;SCostTime(ms);ECostTime(ms)";
        lastBenchmarkData += "\n";

        foreach (ObjectBenchData bench in benches)
        {
            lastBenchmarkData += (bench.go ? bench.go.name : "Unknown") + ";";
            // SCostTime is the Start baseline minus the bench's average frame time, in ms; a 20 ms
            // baseline and a 15 ms average give 5. A skipped bench has 0 frames, and 0 divided by
            // 0 gives NaN here.
            lastBenchmarkData += (basicTime * 1000 - bench.timeSum * 1000 / bench.frames) + ";";
            // ECostTime uses the delta time of the frame in which saving happens as the reference
            // instead.
            lastBenchmarkData += (Time.deltaTime * 1000 - bench.timeSum * 1000 / bench.frames) + ";";
            lastBenchmarkData += "\n";
        }

        ReportSender.SendReport("ComponentBenchamrk " + deviceInfo, deviceInfo, lastBenchmarkData);

        string fileName = deviceInfo + "_" + System.DateTime.Now.ToString("dd-MM-yyyy");
        // Slashes, backslashes, dots, tabs and newlines are removed from the device info and date,
        // so the result works as a single file name.
        fileName = "componentBench_" + fileName.Replace("/", string.Empty).Replace("\\", string.Empty).Replace(".", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty);

        Debug.Log("Uploading file benchmarks/" + fileName + ".csv");
        Singleton<FileUploader>.instance.UploadFileFromString(lastBenchmarkData, "benchmarks/", fileName + ".csv", null);

        Debug.Log("Benches saved...");
        // Shown by OnGUI once the send and upload calls have returned.
        benchSend = true;
    }

    public string LastBenchmarkData
    {
        get
        {
            return lastBenchmarkData;
        }
    }

    bool benchSend = false;

    void OnGUI()
    {
        GUI.Label(new Rect(0,0,100,50), "Progress: " + (float)benchId / (float)benches.Count);

        if (Singleton<DebugConsole>.instance != null)
        {
            GUI.Label(new Rect(0, 100, 100, 20), "FPS: " + Singleton<DebugConsole>.instance.Fps.current);
        }

        GUI.Label(new Rect(0,120,100,50), "Benchmark send: " + benchSend);
    }
}

/// <summary>
/// Per-object measurement: the object under test, the delta time summed over the sampled frames,
/// and the frame count used to average it.
/// </summary>
public class ObjectBenchData
{
    public GameObject go;
    public float timeSum = 0;
    public int frames = 0;

    public ObjectBenchData(GameObject go)
    {
        this.go = go;
    }
}
