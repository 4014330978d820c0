/*
 * Drives a free-flying camera from gamepad input. Awake adds mover components and builds three
 * input chains on this object. Each chain ends in a smoother that pulls from a scaler, then a dead
 * zone for the sticks, then a raw pad source. Update copies the inspector tuning into the chains
 * each frame, then feeds the left stick to panning, the right stick to yaw and pitch, and the
 * triggers to vertical movement. Start hands the existing camera to this object.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    public class CameraFreeFlyController : MonoBehaviour
    {
        /// <summary>
        /// Movers that apply each frame's processed input to this object's transform.
        /// </summary>
        private Panner panner;
        private Rotator rotator;
        private Elevator elevator;

        /// <summary>
        /// Heads of the input chains; only these are read in Update, and each read pulls through
        /// the whole chain.
        /// </summary>
        private InputXY inputPan;
        private InputXY inputRot;
        private InputFloat inputElevate;

        #region input vars
        private InputFloatSmoothy elevateSmoother;
        private InputFloatScale elevateScaler;
        private InputAxis triggers;

        private InputXYSmoothy rotSmoother;
        private InputXYScale rotScaler;
        private InputXYDeadZone rotDeadZone;
        private InputAnalogRight rightAnalog;

        private InputXYSmoothy panSmoother;
        private InputXYScale panScaler;
        private InputXYDeadZone panDeadZone;

        private InputAnalogLeft leftAnalog;
        #endregion
        #region parameters
        /// <summary>
        /// Inspector values that UpdateParams copies into the chain links every frame, so they can
        /// be tuned while playing.
        /// </summary>
        [Header("Left analog")]
        [Range(0, 0.5f)]
        public float leftDeadZone = 0.1f;
        [Range(0, 2)]
        public float leftAmplify = 0.5f;
        [Range(1, 15)]
        public float leftSmooth = 3;

        [Header("Right analog")]
        [Range(0, 0.5f)]
        public float rightDeadZone = 0.15f;
        [Range(0, 5)]
        public float rightAmplify = 3;
        [Range(1, 15)]
        public float rightSmooth = 5;

        [Header("Triggers")]
        [Range(0, 0.5f)]
        public float trigAmplify = 0.1f;
        [Range(1, 15)]
        public float trigSmooth = 5;

        #endregion

        // Use this for initialization
        void Awake()
        {
            // The chains must exist before Update runs, because UpdateParams writes into the link
            // fields that the Build methods assign.
            panner = AddComponent<RawPanner>();
            rotator = AddComponent<RawRotator>();
            elevator = AddComponent<RawElevator>();
            inputPan = BuildPannerInput();
            inputRot = BuildRotatorInput();
            inputElevate = BuildElevatorInput();
        }

        protected virtual void Start()
        {
            // The singleton is configured first. Then a CameraController found in the scene is
            // disabled so it stops moving the camera itself. Its transform is parented here with
            // an identity local transform, so the camera follows this object's pan, rotation and
            // elevation.
            Singleton<CameraController>.instance.minDistance = -3;
            Singleton<CameraController>.instance.maxDistance = 8;
            Singleton<CameraController>.instance.SetZoomProgress(0);
            Singleton<CameraController>.instance.LimitCamera = false;
            var camController = FindObjectOfType<CameraController>();
            camController.enabled = false;
            camController.transform.parent = transform;
            camController.transform.localPosition = Vector3.zero;
            camController.transform.localScale = Vector3.one;
            camController.transform.localRotation = Quaternion.identity;
        }
        
        // Update is called once per frame
        void Update()
        {
            UpdateParams();
            panner.PanLocalXZ(inputPan.GetXY());
            // Yaw and pitch read X and Y separately, so each goes through the per-axis dead zone
            // and its own smoothing state; pan uses the radial dead zone on the full vector.
            rotator.RotateLocalXZ(inputRot.GetX());
            rotator.RotateLocalYZ(inputRot.GetY());
            // Values are applied per frame without scaling by time, so movement speed depends on
            // frame rate.
            elevator.Elevate(inputElevate.GetAxisValue());
        }

        private void UpdateParams()
        {
            // left
            panScaler.scale = leftAmplify;
            panDeadZone.deadZone = leftDeadZone;
            panSmoother.lerpValue = leftSmooth;
            // right
            rotScaler.scale = rightAmplify;
            rotDeadZone.deadZone = rightDeadZone;
            rotSmoother.lerpValue = rightSmooth;
            // elevate
            elevateScaler.scale = trigAmplify;
            elevateSmoother.lerpValue = trigSmooth;
        }

        #region input building
        /// <summary>
        /// The chain is smoother ← scale ← triggers, so scaling happens before smoothing. Each
        /// SetSource returns its source, which lets the next call bind the next link; the last
        /// return is unused.
        /// </summary>
        private InputFloat BuildElevatorInput()
        {
            elevateSmoother = AddComponent<InputFloatSmoothy>();
            elevateScaler = AddComponent<InputFloatScale>();
            triggers = AddComponent<InputAxis>();
            elevateSmoother.SetSource(elevateScaler)
                .SetSource(triggers);
            return elevateSmoother;
        }

        private InputXY BuildRotatorInput()
        {
            rotSmoother = AddComponent<InputXYSmoothy>();
            rotScaler = AddComponent<InputXYScale>();
            rotDeadZone = AddComponent<InputXYDeadZone>();
            rightAnalog = AddComponent<InputAnalogRight>();
            // Reads go analog, then dead zone on raw stick values, then scale, then smoothing.
            // With the right dead zone at 0.15, a deflection of 0.1 gives 0, while 0.5 becomes 1.5
            // before smoothing.
            rotSmoother.SetSource(rotScaler)
                .SetSource(rotDeadZone)
                .SetSource(rightAnalog);
            return rotSmoother;
        }

        private InputXY BuildPannerInput()
        {
            panSmoother = AddComponent<InputXYSmoothy>();
            panScaler = AddComponent<InputXYScale>();
            panDeadZone = AddComponent<InputXYDeadZone>();
            leftAnalog = AddComponent<InputAnalogLeft>();
            // bind chain
            panSmoother.SetSource(panScaler)
                        .SetSource(panDeadZone)
                        .SetSource(leftAnalog);
            return panSmoother;
        }

        /// <summary>
        /// Wraps gameObject.AddComponent so every part lives on this GameObject.
        /// </summary>
        private T AddComponent<T>() where T : MonoBehaviour
        {
            return gameObject.AddComponent<T>() as T;
        }
        #endregion
    }
}
