/*
 * Holds inspector-set fields only: a render model GameObject, the XRNode it is tied to, a
 * KeyInputDevice, and a debug switch with a TextMesh.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem.SteamVRInput
{
    public class SteamVRControllerConnector : MonoBehaviour
    {
        [SerializeField] private GameObject renderModelGO;
        [SerializeField] private XRNode sourceNode;
        [SerializeField] private KeyInputDevice keyInputDevice;

        [Header("Debug")]
        [SerializeField] private bool debugController;
        [SerializeField] private TextMesh debugText;
    }
}
