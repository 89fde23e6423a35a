/*
 * A persistent singleton that assembles the player rig at startup. It replaces a placeholder
 * camera with the camera container prefab chosen for the current head device, spawns an event
 * system, and instantiates left and right controller prefabs looked up in
 * NodeControllerDefineAsset. It then selects one active input node (right hand, left hand or head
 * gaze) and re-evaluates that choice whenever VRSystemService reports a node change or the user
 * settings change. Static accessors expose the active camera, its behaviour, the rig position and
 * the head rotation, falling back to null, zero or identity when no instance exists.
 */
using UnityEngine;
using PanoramaVideoDemo.VRCamera;
using GalvaRio.ExComponent;
using UnityEngine.EventSystems;
using PanoramaVideoDemo.Service;
using UnityEngine.XR;
using PanoramaVideoDemo.InputSystem;
using GalvaRio.CustomInput;

namespace PanoramaVideoDemo
{
    public class UserRigManager : MonoBehaviour
    {
        public const string MAIN_CAMERA_TAG = "MainCamera";
        public const string NO_TAG = "Untagged";
        public static UserRigManager instance { get; private set; }
        [SerializeField] private CameraDefineAsset cameraDefine;
        [SerializeField] private GameObject stubCamera;
        [SerializeField] private GameObject cameraAttachmentPrefab;
        [Space(10)]
        [SerializeField] private NodeControllerDefineAsset controllerDefine;
        [Space(10)]
        [SerializeField] private GameObject defaultEventSystemPrefab;

        [Header("Status")]
        [SerializeField] private XRNode showUsedControllerNode;

        // Camera
        private CameraContainer activeCameraInstance;
        // Controllers
        private VRControllerInputCombinerBase rightHandControllerInstance;
        private VRControllerInputCombinerBase leftHandControllerInstance;
        // Status
        private XRNode usedControllerNode;

        #region Awake
        private void Awake()
        {
            // A second manager destroys its own GameObject and returns before any initialization
            // or event subscription.
            if (instance != null && instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            else
            {
                DontDestroyOnLoad(this.gameObject);
                instance = this;
            }

            // This is the starting value for the change check in
            // VRSystemService_OnVRNodeChangedEvent. If the first evaluation also yields RightHand,
            // that method returns before touching controller or gaze state.
            usedControllerNode = XRNode.RightHand;

            // The camera must exist before Awake_InitController, because that method's first node
            // evaluation may switch gaze on the camera behaviour.
            Awake_InitCamera();
            Awake_InitEventSystem();
            Awake_InitController();

            // Send Modify Event
            DataContainer.instance.OnSettingChangedEvent += OnSettingChanged;
        }

        private void OnSettingChanged()
        {
            // A settings change reuses the node evaluator, because
            // userSettingData.enableController decides whether hand controllers are considered at
            // all.
            VRSystemService_OnVRNodeChangedEvent();
        }

        /// <summary>
        /// 카메라를 초기화한다.
        /// </summary>
        private void Awake_InitCamera()
        {
            Debug.Log($"UserRigManager.Awake_InitCamera(): Start Init Camera, {VRSystemService.xrHeadDevice}");
            // Destroy takes effect at the end of the frame. Nulling the field below keeps a later
            // run from destroying it again.
            if (stubCamera != null)
            {
                Destroy(stubCamera);
            }
            if (activeCameraInstance != null)
            {
                Destroy(activeCameraInstance.gameObject); // 초기화 할 때, 디바이스 변경시 이전 디바이스 제거
            }
            stubCamera = null;
            // Parenting under this rig keeps the camera alive across scene loads through
            // DontDestroyOnLoad. The prefab is picked from VRSystemService.xrHeadDevice.
            activeCameraInstance = Instantiate(cameraDefine.GetCameraContainerPrefab(VRSystemService.xrHeadDevice), this.transform);
            Camera usedCamera = activeCameraInstance.GetCamera();
            // With the MainCamera tag, Unity's Camera.main resolves to this camera.
            usedCamera.gameObject.tag = MAIN_CAMERA_TAG;
            // Apply transform
            usedCamera.transform.localScale = Vector3.one;
            usedCamera.transform.localPosition = Vector3.zero;
            activeCameraInstance.transform.localPosition = Vector3.zero;

            if (cameraAttachmentPrefab != null)
            {
                // Parenting under the head tracker transform makes the attachment follow head
                // movement.
                var cameraAttachmentInstance = Instantiate(cameraAttachmentPrefab, activeCameraInstance.GetHeadTrackerTransform());
                cameraAttachmentInstance.transform.localScale = Vector3.one;
                cameraAttachmentInstance.transform.localPosition = Vector3.zero;
            }
        }

        private void Awake_InitEventSystem()
        {
            Instantiate(defaultEventSystemPrefab, this.transform);
        }

        /// <summary>
        /// 컨트롤러를 초기화한다.
        /// </summary>
        private void Awake_InitController()
        {
            // Create object
            rightHandControllerInstance = Awake_InitController_Hand(XRNode.RightHand);
            leftHandControllerInstance = Awake_InitController_Hand(XRNode.LeftHand);

            // Listen for change
            VRSystemService_OnVRNodeChangedEvent();
            // The node is evaluated once right above, then again on every later change that
            // VRSystemService reports.
            VRSystemService.onNodeChangedEvent += VRSystemService_OnVRNodeChangedEvent;
        }

        /// <summary>
        /// 핸드 컨트롤러를 초기화한다.
        /// </summary>
        private VRControllerInputCombinerBase Awake_InitController_Hand(XRNode targetNode)
        {
            // This returns null when the asset has no group for the current device and system, and
            // the hand field then stays null. Later uses null-check both hand fields.
            var controllerPrefab = controllerDefine.GetControllerPrefab(targetNode, VRSystemService.xrControllerDevice, VRSystemService.xrSystem);
            GameObject controllerInstance = null;
            VRControllerInputCombinerBase resultController = null;

            if (controllerPrefab != null)
            {
                Debug.Log($"UserRigManager.Awake_InitController_Hand(): Start Init Controller, {VRSystemService.xrControllerDevice}");
                controllerInstance = Instantiate(controllerPrefab, this.transform);
                // Each controller prefab needs a VRControllerInputCombinerBase on its root,
                // otherwise the SetControllerNode call below dereferences null.
                resultController = controllerInstance.GetComponent<VRControllerInputCombinerBase>();

                resultController.SetControllerNode(targetNode);
            }
            return resultController;
        }

        /// <summary>
        /// XRNode 변경에 대한 이벤트
        /// </summary>
        private void VRSystemService_OnVRNodeChangedEvent()
        {
            // Priority is right hand, then left hand, then CenterEye gaze. For example, with
            // controllers enabled and only the left hand available, the result is LeftHand. With
            // controllers disabled in settings, the result is always CenterEye.
            XRNode resultNode = XRNode.CenterEye;
            if (DataContainer.instance.userSettingData.enableController)
            {
                if (VRSystemService.IsControllerAvailable(XRNode.RightHand))
                {
                    resultNode = XRNode.RightHand;
                }
                else if (VRSystemService.IsControllerAvailable(XRNode.LeftHand))
                {
                    resultNode = XRNode.LeftHand;
                }
                else
                {
                    resultNode = XRNode.CenterEye;
                }
            }
            else
            {
                resultNode = XRNode.CenterEye;
            }

            // An unchanged node applies nothing, so repeated events are cheap.
            if (usedControllerNode == resultNode)
            {
                return;
            }
            else
            {
                usedControllerNode = resultNode;
                Debug.Log($"UserRigManager.VRSystemService_onVRNodeChangedEvent() controller node changed, node={usedControllerNode}");

                // Enable / Disable controller by param.
                if (leftHandControllerInstance != null)
                {
                    // At most one hand controller is active at a time, and both are inactive when
                    // gaze (CenterEye) is selected.
                    leftHandControllerInstance.gameObject.SetActive(usedControllerNode == XRNode.LeftHand);
                }
                if (rightHandControllerInstance != null)
                {
                    rightHandControllerInstance.gameObject.SetActive(usedControllerNode == XRNode.RightHand);
                }

                // Gaze is toggled only when the camera behaviour is a UnityCameraBehaviour. It is
                // on only in the CenterEye state.
                if (activeCameraInstance != null && activeCameraInstance.GetCustomBehaviour() is UnityCameraBehaviour)
                {
                    ((UnityCameraBehaviour)activeCameraInstance.GetCustomBehaviour()).SetGazeActive(usedControllerNode == XRNode.CenterEye);
                }
            }
        }

        private void Start()
        {

        }
        #endregion

        #region API
        /// <summary>
        /// 다른 씬 전환시에도 유지되는 컨트롤러 표시 유무를 설정한다.
        /// </summary>
        /// <param name="shouldShow"></param>
        public void ShowVisualObjects(bool shouldShow)
        {
            // Only the currently used hand changes visibility, so the inactive hand keeps whatever
            // it was last set to. In CenterEye only the camera's visual elements change.
            if (usedControllerNode == XRNode.LeftHand)
            {
                if (leftHandControllerInstance != null)
                {
                    leftHandControllerInstance.SetShowController(shouldShow);
                }
            }
            else if (usedControllerNode == XRNode.RightHand)
            {
                if (rightHandControllerInstance != null)
                {
                    rightHandControllerInstance.SetShowController(shouldShow);
                }
            }

            // This assumes activeCameraInstance is set, which Awake_InitCamera does.
            activeCameraInstance.GetCustomBehaviour().SetVisualElementVisible(shouldShow);
        }

        /// <summary>
        /// 카메라 Behaviour의 Stereo 모드 변경
        /// </summary>
        /// <param name="isStereo"></param>
        public void SetEnableStereoCamera(bool isStereo)
        {
            activeCameraInstance.GetCustomBehaviour().SwitchStereoContentMode(isStereo);
        }

        /// <summary>
        /// 현재 사용중인 카메라 인스턴스 반환
        /// </summary>
        /// <returns></returns>
        public static Camera GetActiveCamera()
        {
            if (instance == null)
            {
                return null;
            }
            else
            {
                // The instance null check does not cover activeCameraInstance, which is set during
                // Awake.
                return instance.activeCameraInstance.GetCamera();
            }
        }

        public static CustomMainCameraBehaviour GetActiveCameraBehaviour()
        {
            if (instance == null)
            {
                return null;
            }
            else
            {
                return instance.activeCameraInstance.GetCustomBehaviour();
            }
        }

        public static Vector3 GetUserCenterPosition()
        {
            if (instance == null)
            {
                return Vector3.zero;
            }
            else
            {
                // This is the rig root's world position, not the tracked head position.
                return instance.transform.position;
            }
        }

        /// <summary>
        /// 현재 사용중인 카메라의 회전값 반환
        /// </summary>
        /// <returns></returns>
        public static Quaternion GetActiveCameraQuaternion()
        {
            // With XR enabled, this reads the tracked CenterEye rotation from InputTracking, which
            // is local to the tracking space. Otherwise it uses the head tracker's world rotation.
            if (XRSettings.enabled)
            {
                return InputTracking.GetLocalRotation(XRNode.CenterEye);
            }
            else
            {
                if (instance == null)
                {
                    return Quaternion.identity;
                }
                else
                {
                    return instance.activeCameraInstance.GetHeadTrackerTransform().rotation;
                }
            }
        }

        /// <summary>
        /// 현재 사용중인 카메라의 회전값 반환, (X,Y,Z)형태로 각도값만을 반환함.
        /// </summary>
        /// <returns></returns>
        public static Vector3 GetActiveCameraRotation()
        {
            if (XRSettings.enabled)
            {
                return InputTracking.GetLocalRotation(XRNode.CenterEye).eulerAngles;
            }
            else
            {
                if (instance == null)
                {
                    return Vector3.zero;
                }
                else
                {
                    return instance.activeCameraInstance.GetHeadTrackerTransform().eulerAngles;
                }
            }
        }
        #endregion

        #region Debug
        private void Update()
        {
            // This mirrors the private node into a serialized field so it can be watched in the
            // inspector.
            if (showUsedControllerNode != usedControllerNode)
            {
                showUsedControllerNode = usedControllerNode;
            }
        }
        #endregion
    }
}
