/*
 * Holds inspector-set fields only: the KeyInputDevice, the XRNode it is tied to, and a debug
 * switch with a TextMesh.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem.OculusVRInput
{
    public class OculusTouchConnector : MonoBehaviour
    {
        [SerializeField] private KeyInputDevice inputDevice;
        [SerializeField] private XRNode sourceNode;
        [Header("Debug")]
        [SerializeField] private bool debugController;
        [SerializeField] private TextMesh debugText;
    }
}
