// Stand-in for iTween, the tweening library, as src/MovePingPong.cs and
// src/_GUI/_Daikon/Item/EntityHUDItem.cs use it: MoveAdd really moves the object over game time.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
    }

    private Vector3 amount;
    private float time;
    private string onComplete;
    private float elapsed;
    private Vector3 moved;

    /// <summary>
    /// Moves the target by args["amount"] in its own space over args["time"] seconds of game time
    /// (1 when not given), then sends args["oncomplete"], if given, to it. The ease is linear, the
    /// only one the scripts ask for.
    /// </summary>
    public static void MoveAdd(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.amount = (Vector3)args["amount"];
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.onComplete = (string)args["oncomplete"];
    }

    /// <summary>
    /// Stops every tween on the target where it stands, with no completion message.
    /// </summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.enabled = false;
            Destroy(tween);
        }
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float percent = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Vector3 step = amount * percent - moved;
        moved += step;
        transform.Translate(step);
        if (percent >= 1f)
        {
            enabled = false;
            Destroy(this);
            if (onComplete != null)
            {
                SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
