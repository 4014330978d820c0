using System;
using Assets._Controllable.BasicEntity;
using QTree;
using UnityEngine;

/// <summary>
/// Steers a mover around the units standing in its way: the nearest avoidable unit ahead whose
/// body the straight move would touch turns the move sideways, to the side the unit is not on.
/// </summary>
public class lolAvoidance : MonoBehaviour
{
    /// <summary>
    /// How far ahead, beyond both radii, units are looked for.
    /// </summary>
    public float lookAhead = 1.5f;

    public event Action<IEntityControllable> onAvoid;

    private Mover mover;

    public lolAvoidance Initialize(Mover mover)
    {
        this.mover = mover;
        return this;
    }

    public Vector3 ApplyAvoidance(Vector3 velocity)
    {
        Vector3 flat = new Vector3(velocity.x, 0, velocity.z);
        if (mover == null || flat.sqrMagnitude < 0.0001f)
            return velocity;

        Vector3 forward = flat.normalized;
        Vector3 position = mover.Position;
        Entity blocker = null;
        float blockerAhead = float.MaxValue;
        float blockerSide = 0;
        foreach (Entity other in QuadTreeFinder.FindCircle(new Vector2(position.x, position.z), mover.Radius + lookAhead + 1f))
        {
            if (other == mover || !other.isAvoidable || !other.IsAlive)
                continue;

            Vector3 offset = other.Position - position;
            offset.y = 0;
            float ahead = Vector3.Dot(offset, forward);
            float side = forward.x * offset.z - forward.z * offset.x;
            float reach = mover.Radius + other.Radius;
            if (ahead <= 0 || ahead > reach + lookAhead || Mathf.Abs(side) >= reach || ahead >= blockerAhead)
                continue;

            blocker = other;
            blockerAhead = ahead;
            blockerSide = side;
        }

        if (blocker == null)
            return velocity;

        if (onAvoid != null)
            onAvoid(blocker);

        // Turn away from the side the blocker is on (side > 0 means it is on the left).
        Vector3 away = blockerSide > 0 ? new Vector3(forward.z, 0, -forward.x) : new Vector3(-forward.z, 0, forward.x);
        Vector3 steered = (forward + away).normalized * flat.magnitude;
        return new Vector3(steered.x, velocity.y, steered.z);
    }
}
