/*
 * Holds a simple keyboard-driven character mover and a small holder pairing a component with
 * reflected method info.
 */
using UnityEngine;

public class SimplePlayerControl : MonoBehaviour
{
    CharacterController controller;
    public float moveSpeed = 0.1f;
    public float turnSpeed = 45;

    void Start()
    {
        controller = GetComponent<CharacterController>();
    }

    void Update()
    {
        // The turn is not scaled by frame time, so full horizontal input turns turnSpeed degrees
        // (45) every frame. SimpleMove takes a speed per second and applies gravity.
        transform.Rotate(0, Input.GetAxis("Horizontal") * turnSpeed, 0);
        Vector3 forward = transform.forward;

        float curSpeed = moveSpeed * Input.GetAxis("Vertical");
        controller.SimpleMove(forward * curSpeed);
    }
}

public class ComponentMethod
{
    public Component component;
    public System.Reflection.MethodInfo methodInfo;
}
