/*
 * Drives a shader _Progress value on several renderers from how far a list of entities has been
 * killed. Every checkInterval seconds the target becomes the progressStates entry paired with the
 * first living entity, or 1 when every entity is dead.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class EmissionPathController : MonoBehaviour
{
    public Entity[] entities;
    public float[] progressStates;
    public Renderer[] renderersToControll;
    public float progressUpdateSize = 0.1f;
    public float checkInterval = 3.0f;

    private float nextCheck = 0;
    private float progress = 0;
    private float expectedProgress = 0;

    private void Update()
    {
        if (Time.time > nextCheck)
        {
            nextCheck = Time.time + checkInterval;
            expectedProgress = 1;
            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i].State != EntityState.Dead)
                {
                    expectedProgress = progressStates[i];
                    break;
                }
            }
        }

        if (progress != expectedProgress)
        {
            progress += progressUpdateSize;
            // Overshoot snaps to the target, so 0 toward 0.25 by 0.1 goes 0.1, 0.2, 0.25; a lower
            // target is reached in one frame.
            if (progress > expectedProgress)
            {
                progress = expectedProgress;
            }

            for (int i = 0; i < renderersToControll.Length; i++)
                renderersToControll[i].material.SetFloat("_Progress", progress);
        }
    }
}
