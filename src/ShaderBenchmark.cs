/*
 * Measures average frame time per shader on the running device and reports it. Awake builds one
 * material per non-null shader and wraps each in a ShaderBenchData holding six test cases. Start
 * then walks them through NextBench, which launches the StartBench coroutine for the current bench
 * and calls SaveBenches once benchId passes the end. Each StartBench run times its cases and calls
 * NextBench again, so benches run one after another with benchId as the shared cursor. SaveBenches
 * turns the collected timings into a semicolon-separated table, sends it as a report and uploads
 * it as a CSV file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ShaderBenchmark : MonoBehaviour
{
    /// <summary>
    /// Frame cap per test case; the loop in StartBench also stops after one second of Time.time.
    /// </summary>
    const int probesCount = 50;
    /// <summary>
    /// Every material slot on the quad gets the same material, so the mesh is drawn this many times
    /// per frame.
    /// </summary>
    const int matCount = 3;

    public Renderer fullScreenQuad;
    public Camera renderTextureCamera;
    public Texture2D _MainTex;
    public Texture2D _BumpMap;
    public Texture2D _Mask;
    public Texture2D _SpecularMap;
    public Texture2D _DissolveTex;
    public List<Shader> shadersToTest;

    private List<ShaderBenchData> benches;
    private int benchId = 0;

    private string lastBenchmarkData;

    private bool benchSend = false;

	void Awake()
    {
        // Uncapped frame rate and no vsync keep deltaTime tied to rendering cost; -1 stops the
        // screen sleeping mid-run.
        Application.targetFrameRate = 4000;
        QualitySettings.vSyncCount = 0;
        Screen.sleepTimeout = -1;
        InitBenches();
    }

    void Start()
    {
        // NextBench increments first, so -1 makes the first bench index 0.
        benchId = -1;
        NextBench();
    }

    void Update()
    {
        if (Input.touchCount > 2)
            DebugConsole.IsOpen = true;
    }

    private void InitBenches()
    {
        benches = new List<ShaderBenchData>();
        foreach (Shader shader in shadersToTest)
        {
            if (shader == null)
                continue;
            Material mat = new Material(shader);
            mat.name = "Material " + shader.name;
            SetMatTexture(mat, "_MainTex", _MainTex);
            SetMatTexture(mat, "_BumpMap", _BumpMap);
            SetMatTexture(mat, "_Mask", _Mask);
            SetMatTexture(mat, "_SpecularMap", _SpecularMap);
            SetMatTexture(mat, "_DissolveTex", _DissolveTex);
            benches.Add(new ShaderBenchData(mat));
        }
    }

    private void SetMatTexture(Material mat, string property, Texture2D tex)
    {
        if (mat.HasProperty(property))
        {
            mat.SetTexture(property, tex);
        }
    }

    private void NextBench()
    {
        benchId++;
        // With 3 benches, benchId 0, 1 and 2 start coroutines and 3 goes to SaveBenches; progress
        // logs 0, 0.33 and 0.67.
        if (benches.Count > benchId)
        {
            Debug.Log("Progress: " + ((float)benchId / benches.Count));
            StartCoroutine(StartBench(benches[benchId]));
        }
        else
        {
            SaveBenches();
        }
    }

    IEnumerator StartBench(ShaderBenchData bench)
    {
        Material[] mats  = new Material[matCount];
        for (int i = 0; i < matCount; i++)
        {
            mats[i] = bench.material;
        }
        fullScreenQuad.materials = mats;
        yield return new WaitForEndOfFrame();
        foreach (var test in bench.tests)
        {
            Debug.Log("Testting " + bench.material.shader.name + " " + test.lod + " " + test.isRenderTextureOn);
            renderTextureCamera.gameObject.SetActive(test.isRenderTextureOn);
            Shader.globalMaximumLOD = test.lod;
            // Lets the LOD and camera change take effect before frames are counted.
            yield return new WaitForSeconds(0.01f);
            yield return new WaitForEndOfFrame();
            float startTime = Time.time;
            // Stops at 50 frames or one second, whichever comes first.
            for (int i = 0; i < probesCount && startTime + 1 > Time.time; i++)
            {
                test.frames++;
                test.timeSum += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }
        NextBench();
    }

    private void SaveBenches()
    {
        fullScreenQuad.material = null;
        renderTextureCamera.gameObject.SetActive(false);
        Debug.Log("Saving benches...");
        string devicename = SystemInfo.deviceModel + "_" + SystemInfo.deviceType;
        lastBenchmarkData = devicename + "\nCores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize +
            " MB\nGraphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel +
            "\n";
        lastBenchmarkData += "MatCount: " + matCount + " ProbesCount:" + probesCount + "\n\n";
        lastBenchmarkData += "Shader name;";
        // Header columns come from the first bench; every bench holds the same six cases in the
        // same order, so the columns match each row, and at least one bench must exist.
        foreach (var data in this.benches[0].tests)
        {
            lastBenchmarkData += "LOD" + data.lod + ( ( data.isRenderTextureOn ) ? "(RT);" : ";");
        }
        lastBenchmarkData += "\n";
        foreach (var bench in this.benches)
        {
            lastBenchmarkData += bench.material.shader.name + ";";
            foreach (var test in bench.tests)
            {
                // Mean milliseconds per frame, e.g. timeSum 0.5 over 50 frames gives 500 / 50 =
                // 10.
                lastBenchmarkData += (test.timeSum * 1000 / test.frames)+ ";";
            }
            lastBenchmarkData += "\n";
        }
        ReportSender.SendReport("ShaderBenchamrk " + devicename, devicename, lastBenchmarkData, null, null, false);

        string filename = devicename + "_" + DateTime.Now.ToString("dd-MM-yyyy");
        // Removes slashes, dots, tabs and newlines so the device name and date form one file name;
        // the date's dashes remain.
        filename = filename.Replace("/", string.Empty).Replace("\\", string.Empty).Replace(".", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty);
        Debug.Log("Uploading file benchmarks/" + filename + ".csv");
        Singleton<FileUploader>.instance.UploadFileFromString(lastBenchmarkData, "benchmarks/", filename + ".csv", null);

        Debug.Log("Benches saved...");
        benchSend = true;
    }

    public string LastBenchmarkData
    {
        get
        {
            return lastBenchmarkData;
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(0, 0, 100, 50), "Progress: " + ((float)benchId / benches.Count));
        if (Singleton<DebugConsole>.instance != null)
            GUI.Label(new Rect(0, 100, 100, 20), "FPS: " + Singleton<DebugConsole>.instance.Fps.current);
        GUI.Label(new Rect(0, 120, 100, 50), "Benchmark send: " + benchSend);
    }
}

public class ShaderBenchData
{
    public ShaderBenchData(Material mat)
    {
        material = mat;
        tests = new List<TestData>();
        // Cases are LOD 100, 400 and 500, each with the render-texture camera off then on; this
        // order sets the CSV column order.
        tests.Add(new TestData(100, false));
        tests.Add(new TestData(100, true));

        tests.Add(new TestData(400, false));
        tests.Add(new TestData(400, true));

        tests.Add(new TestData(500, false));
        tests.Add(new TestData(500, true));
    }

    public class TestData
    {
        public TestData(int lod, bool isRTOn)
        { 
            this.lod = lod;
            isRenderTextureOn = isRTOn;
        }

        public int lod;
        public float timeSum;
        public int frames;
        public bool isRenderTextureOn;
    }

    public Material material;
    public List<TestData> tests;
}
