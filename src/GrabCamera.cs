/*
 * Each frame places this camera with the main camera's rotation, on the main camera's forward
 * axis, behind the target by the target's depth along that axis. The same depth sets the near clip
 * plane and the field of view, the latter scaled by fowScalePerDistance.
 */
using UnityEngine;

public class GrabCamera : MonoBehaviour {
    public Transform target;
    public Camera cam;

    private Transform trans;

    [SerializeField]
    private float afterMoveLen;
    public float fowScalePerDistance = 1f;


    void Awake() {
        trans = transform;
    }

    void Update() {
        var targetDirection = target.position - CameraController.instance.trans.position;
        var curLen = targetDirection.magnitude;
        // Depth along the view axis is the distance times the absolute cosine of the off-axis
        // angle; a target 10 units away at 60° gives 10 × 0.5 = 5.
        afterMoveLen = curLen*Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(CameraController.instance.trans.forward, targetDirection.normalized)));
        cam.nearClipPlane = afterMoveLen;
        cam.fieldOfView = fowScalePerDistance * afterMoveLen;
        
        trans.rotation = CameraController.instance.trans.rotation;
        trans.position = target.position - CameraController.instance.trans.forward * afterMoveLen;

    }
}
