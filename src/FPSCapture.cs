/*
 * Measures frames per second in a coroutine and averages it over named capture windows. Each frame
 * adds timeScale divided by deltaTime to a running sum; every updateInterval seconds that sum over
 * the frame count becomes current and is added to every active capture slot. StartCapture opens a
 * slot indexed by the enum value, and EndCapture returns the mean of the interval averages it
 * collected and frees the slot. Loading a level drops all slots.
 */
using System.Collections;
using UnityEngine;

public enum FPSCaptureType
{
    TestResult,
    Connected
}

public class FPSCapture : PersistentSingleton<FPSCapture>
{
    public float updateInterval = 0.5F;
    public float current;
    float accum; // FPS accumulated over the interval
    float timeleft; // Left time for current interval
    float delta;
    FPSCaptureData[] captures;

    public class FPSCaptureData
    {
        public int counter;
        public float summary;
    }

    int frames = 1;
    public void OnEnable()
    {
        timeleft = updateInterval;
        captures = new FPSCaptureData[3];
        StartCoroutine(UpdateFPS());
    }

    public IEnumerator UpdateFPS()
    {
        yield return null;
        while (true)
        {
            delta = Time.deltaTime;
            timeleft -= delta;
            // Scaling by timeScale makes the figure track game time, so a paused game counts as
            // zero FPS.
            accum += Time.timeScale / delta;
            ++frames;

            // Interval ended - store the average and start new interval
            if (timeleft <= 0.0)
            {
                current = accum / frames;

                for (int i = 0; i < captures.Length; i++)
                {
                    var capData = captures[i];
                    if (capData == null)
                        continue;
                    capData.counter++;
                    capData.summary += current;
                }

                timeleft = updateInterval;
                accum = 0.0F;
                frames = 0;
            }
            yield return null;
        }
    }

    private void OnLevelWasLoaded(int id)
    {
        captures = new FPSCaptureData[3];
    }

    public void StartCapture(FPSCaptureType capType)
    {
        if (captures[(int)capType] != null)
        {
            Debug.LogError("Duplicated capturing for type " + capType);
        }
        // A duplicate start is logged, but the slot is still replaced, discarding earlier samples.
        captures[(int)capType] = new FPSCaptureData();
    }

    public float EndCapture(FPSCaptureType capType)
    {
        var data = captures[ (int)capType ];
        if (data == null)
            return 0;
        if (data.counter == 0)
            return 0;
        // Two intervals at 58 and 62 give (58 + 62) / 2 = 60; a slot that saw no completed
        // interval returns 0 and stays open.
        float result = data.summary / data.counter;
        captures[(int)capType] = null;
        return result;
    }

    public bool IsCapturing(FPSCaptureType capType)
    {
        if (captures == null)
            return false;
        return captures[(int)capType] != null;
    }
}
