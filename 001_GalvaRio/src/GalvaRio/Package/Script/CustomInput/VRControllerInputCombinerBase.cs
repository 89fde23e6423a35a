/*
 * Drives a tracked XR controller object. Start feeds a JSON key-to-action map from a TextAsset
 * into the key input device, makes the key reaction the gaze device's confirm button and spawns
 * the cursor. Update copies the XR node's local pose onto this transform every frame.
 * SetShowController toggles the on/off animation and the cursor together.
 */
using GalvaRio.ExComponent;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace GalvaRio.CustomInput {
  public class VRControllerInputCombinerBase : MonoBehaviour {

    /// <summary>
    /// Read every frame, so SetControllerNode switches the tracked node at runtime.
    /// </summary>
    [SerializeField]
    protected XRNode controllerNode = XRNode.RightHand;

    [SerializeField]
    private KeyInputDevice controllerKeyInput;
    [SerializeField]
    private KeyInputReaction controllerKeyReaction;
    [SerializeField]
    private RayInputDevice controllerGazeInput;

    [SerializeField]
    private TextAsset buttonActionLayoutText;
    [SerializeField]
    protected SimpleSwitchAnimationBase onOffAnim;

    [Header("Cursor")]
    [SerializeField]
    private RayCursorBase cursorPrefab;
    [SerializeField]
    private Transform cursorRelativeHolder;

    [Header("Debug")]
    [SerializeField]
    private bool debugController;
    [SerializeField]
    private TextMesh debugText;
    private RayCursorBase cursorInstance;

    protected virtual void Awake() {
      if (debugController) {
        debugText.gameObject.SetActive(true);
        debugText.text = "Controller awake called";
      }
    }

    public void SetControllerNode(XRNode newNode) {
      controllerNode = newNode;
    }

    protected virtual void Start() {
      // The text must be a JSON object mapping strings to strings, and the serialized references
      // must be assigned before Start.
      controllerKeyInput.AddKeyActionDict(JsonConvert.DeserializeObject<Dictionary<string, string>>(buttonActionLayoutText.text));
      controllerGazeInput.SetConfirmButtonClick(controllerKeyReaction);
      if (cursorPrefab != null) {
        // Spawned under this transform with worldPositionStays false; if a holder is given, it
        // takes the cursor at zero local offset and rotation.
        cursorInstance = Instantiate(cursorPrefab, transform,false);
        controllerGazeInput.SetNewCursor(cursorInstance);
        if (cursorRelativeHolder != null) {
          cursorInstance.transform.SetParent(cursorRelativeHolder, false);
          cursorInstance.transform.localPosition = Vector3.zero;
          cursorInstance.transform.localRotation = Quaternion.identity;
        }
      }
    }


    private void Update() {
      Update_ControllerTransform();
      Update_Debug();
    }

    private void Update_ControllerTransform() {
      // The tracking-space pose is written as local values, so the parent stands in for the
      // tracking origin.
      transform.localPosition = InputTracking.GetLocalPosition(controllerNode);
      transform.localRotation = InputTracking.GetLocalRotation(controllerNode);
    }

    private void Update_Debug() {
      if (!debugController) return;
    }

    public void SetShowController(bool show) {
      if (onOffAnim != null) {
        onOffAnim.Switch(show, false);
      }
      if (cursorInstance != null) {
        if (show) cursorInstance.EnableCursor();
        else cursorInstance.DisableCursor();
      }
    }

    [ContextMenu("TestButtonLayout")]
    private void LogKeyDefination() {
      // Parses the same layout with KeyCode keys, so it only succeeds when every key is a KeyCode
      // name.
      Dictionary<KeyCode, string> act = JsonConvert.DeserializeObject<Dictionary<KeyCode, string>>(buttonActionLayoutText.text);
      act.PrintEnumerable();
    }

  }
}
