/*
 * Turns mouse or first-finger touch input into world-space ray events and raw screen clicks and
 * drags. Each frame Update runs one ray path, mouse before touch. That path casts through
 * InputUtility.GetRaycastResult and diffs the hit set against the previous one to send RayIn,
 * RayOut, RayDown and RayUp, plus Confirm when the press travelled less than pixelDragThreshold.
 * The same frame's press state then drives the raw path, which forwards RawClick and RawDrag to
 * bound RawScreenInputReaction objects only for presses that did not start over UI or a ray
 * reaction. Bound sets reach the InputDevice base through GetBindedReactionSet.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using GalvaRio.ExComponent;
using System.Collections.Generic;

namespace GalvaRio.CustomInput {

  /// <summary>
  /// 触屏设备的输入设备
  /// </summary>
  public class ScreenInputDevice : InputDevice, IInputSource<RayInputReaction>, IInputSource<RawScreenInputReaction> {

    /// <summary>
    /// Assigned in Awake; a second instance logs an error but still replaces the first.
    /// </summary>
    public static ScreenInputDevice instance { get; private set; }

    private const float CLICK_TIME = 0.3f;
    [Space(10)]
    [SerializeField]
    [Range(0.06f, 0.3f)]
    private float thresholdInch = 0.15f;
    /// <summary>
    /// Fallback in pixels, used when Screen.dpi is not positive; otherwise Awake sets thresholdInch
    /// times dpi, e.g. 0.15 × 320 = 48 px.
    /// </summary>
    private float pixelDragThreshold = 15f;
    [Space(10)]
    [SerializeField]
    private Camera attachedCamera;
    [SerializeField]
    private bool enableTouch;
    [SerializeField]
    private bool enableMouse;
    [SerializeField]
    private LayerMask includedLayers;
    [SerializeField]
    private float rayLength = 100;

    [Header("Debug")]
    [SerializeField]
    private bool showDebugRay;
    protected HashSet<RayInputReaction> bindedRayReaction;
    protected HashSet<RawScreenInputReaction> bindedRawScreenInputReaction;
    //-- Ray Input
    private HashSet<RayInputReaction> activeReaction, rawInputReactionTest, pointerCurrentReaction;
    /// <summary>
    /// Mouse travel in pixels since the button went down, summed frame by frame and compared with
    /// pixelDragThreshold on release.
    /// </summary>
    private float pointerDownDistance;
    private Vector2 lastPointerPosition;
    /// <summary>
    /// Reactions currently under each finger, keyed by fingerId; an entry is created on Began and
    /// removed on release.
    /// </summary>
    private Dictionary<int, HashSet<RayInputReaction>> touchDict;
    /// <summary>
    /// Travel per finger, including the penalty added when the hit set changes mid-touch.
    /// </summary>
    private Dictionary<int, float> touchDistanceDict;
    //-- Raw Screen Input
    private bool screenEdgeChanged;
    private Vector2 minCenterAreaPoint, maxCenterAreaPoint;
    private float rawInputMovedDistance, rawInputDownTime;
    private Vector2 rawInputLastPosition;
    /// <summary>
    /// Captured at press: true when the press began over a UI raycast hit or a ray reaction, which
    /// suppresses RawClick on release.
    /// </summary>
    private bool rawInputOnUISelectable;

    protected override void Awake() {
      base.Awake();
      if (instance != null) Debug.LogError("ScreenInputDevice.Awake(): More than one ScreenInputDevice is initiated!");
      instance = this;

      bindedRayReaction = new HashSet<RayInputReaction>();
      bindedRawScreenInputReaction = new HashSet<RawScreenInputReaction>();
      activeReaction = new HashSet<RayInputReaction>();
      rawInputReactionTest = new HashSet<RayInputReaction>();
      pointerCurrentReaction = new HashSet<RayInputReaction>();
      touchDict = new Dictionary<int, HashSet<RayInputReaction>>();
      touchDistanceDict = new Dictionary<int, float>();

      if (!screenEdgeChanged) SetScreenEdge(0, 0);
      // Unity reports 0 when the dpi is unknown, so the fallback is kept in that case.
      if (Screen.dpi > 0f) pixelDragThreshold = thresholdInch * Screen.dpi;
    }

    /// <summary>
    /// 切换使用的摄像机
    /// </summary>
    /// <param name="newCam"></param>
    public void SwitchEventCamera(Camera newCam) {
      attachedCamera = newCam;
    }

    /// <summary>
    /// Sends RayOut to every hovered or touched reaction before dropping the bookkeeping, so none
    /// is left in a hovered state.
    /// </summary>
    protected override void ClearAllReaction() {
      ReleaseAllRayInputReaction(pointerCurrentReaction);
      pointerCurrentReaction.Clear();
      foreach (HashSet<RayInputReaction> hs in touchDict.Values) {
        ReleaseAllRayInputReaction(hs);
      }
      ClearBindedReaction<RayInputReaction>();

      pointerDownDistance = 0f;
      touchDict.Clear();
      touchDistanceDict.Clear();
    }

    private void ReleaseAllRayInputReaction(IEnumerable<RayInputReaction> reactions) {
      foreach (RayInputReaction reaction in reactions) {
        reaction.RayOut();
      }
    }


    /// <summary>
    /// Maps the type argument to its bound set; any other type gets null.
    /// </summary>
    protected override HashSet<T> GetBindedReactionSet<T>() {
      if (typeof(T) == typeof(RayInputReaction)) {
        return bindedRayReaction as HashSet<T>;
      } else if (typeof(T) == typeof(RawScreenInputReaction)) {
        return bindedRawScreenInputReaction as HashSet<T>;
      }
      return null;
    }

    /// <summary>
    /// 绑定RayInputReaction
    /// </summary>
    public void BindReaction(RayInputReaction reaction) {
      BindReactionBase(reaction);
    }
    /// <summary>
    /// 解绑RayInputReaction
    /// </summary>
    public void UnbindReaction(RayInputReaction reaction) {
      UnbindReactionBase(reaction);
    }

    /// <summary>
    /// 绑定RawScreenInputReaction
    /// </summary>
    public void BindReaction(RawScreenInputReaction reaction) {
      BindReactionBase(reaction);
    }
    /// <summary>
    /// 解绑RawScreenInputReaction
    /// </summary>
    public void UnbindReaction(RawScreenInputReaction reaction) {
      UnbindReactionBase(reaction);
    }

    protected override void RefreshAllReaction() {
      RefreshBindedReaction<RayInputReaction>();
      RefreshBindedReaction<RawScreenInputReaction>();
    }

    /// <summary>
    /// Padding is a fraction of screen size on each side, truncated to whole pixels. For example,
    /// 0.1 and 0.05 on 1920×1080 give the center area (192,54)–(1728,1026). The screen size is read
    /// at call time.
    /// </summary>
    public void SetScreenEdge(float widthPaddingPercent, float heightPaddingPercent) {
      int paddingMinX = (int)(Screen.width * widthPaddingPercent), paddingMinY = (int)(Screen.height * heightPaddingPercent);
      minCenterAreaPoint = new Vector2(paddingMinX, paddingMinY);
      maxCenterAreaPoint = new Vector2(Screen.width - paddingMinX, Screen.height - paddingMinY);
      screenEdgeChanged = true;
    }

    /// <summary>
    /// Only one ray path runs per frame. The raw path runs every frame, with its status chosen in
    /// the order down, up, hold.
    /// </summary>
    private void Update() {
      if (enableMouse && Input.mousePresent) {
        Update_PointerRay();
      } else if (enableTouch && Input.touchSupported && Input.touchCount > 0) {
        Update_TouchRay();
      }

      InputStatus inputStatus = InputStatus.empty;
      if (IsInputDown()) {
        inputStatus = InputStatus.down;
      } else if (IsInputUp()) {
        inputStatus = InputStatus.up;
      } else if (IsInputHold()) {
        inputStatus = InputStatus.hold;
      }
      Update_RawScreenEvent(inputStatus, GetInputPosition());
    }

    private void Update_PointerRay() {
      activeReaction.Clear();
      // The set is cleared first, so a pointer over any UI hit casts no ray and every hovered
      // reaction receives RayOut below.
      if (!IsPointOverInteractableUI(Input.mousePosition)) {
        Ray ray = attachedCamera.ScreenPointToRay(Input.mousePosition);
        InputUtility.GetRaycastResult(ray, rayLength, includedLayers, ref activeReaction, showDebugRay);
      }
      //Reaction In
      HashSet<RayInputReaction> tempCompare = new HashSet<RayInputReaction>(activeReaction);
      // Entered reactions: hit now but not last frame.
      tempCompare.ExceptWith(pointerCurrentReaction);
      foreach (RayInputReaction reaction in tempCompare) {
        reaction.RayIn();
      }
      //Reaction  Out
      HashSet<RayInputReaction> tempExcept = new HashSet<RayInputReaction>(pointerCurrentReaction);
      // Left reactions: hit last frame but not now.
      tempExcept.ExceptWith(activeReaction);
      foreach (RayInputReaction reaction in tempExcept) {
        reaction.RayOut();
      }
      pointerCurrentReaction.Clear();
      // Contents are copied instead of sharing the reference, because activeReaction is a buffer
      // that is cleared on the next frame.
      pointerCurrentReaction.UnionWith(activeReaction);

      //Input Down
      if (Input.GetMouseButtonDown(0)) {
        pointerDownDistance = 0f;
        foreach (RayInputReaction reaction in pointerCurrentReaction) {
          reaction.RayDown();
        }
      } else if (Input.GetMouseButton(0)) {
        // Summing per-frame distances counts back-and-forth movement too, since
        // lastPointerPosition is updated on every frame.
        pointerDownDistance += Vector2.Distance(Input.mousePosition, lastPointerPosition);
      } else if (Input.GetMouseButtonUp(0)) {
        // E.g. with threshold 48, travel 30 confirms and travel 60 only sends RayUp. Confirm
        // reaches the reactions under the pointer at release, which may differ from those pressed.
        bool isClick = pointerDownDistance < pixelDragThreshold;
        foreach (RayInputReaction reaction in pointerCurrentReaction) {
          reaction.RayUp();
          if (isClick) reaction.Confirm();
        }
        pointerDownDistance = 0f;
      }
      lastPointerPosition = Input.mousePosition;
    }

    private void Update_TouchRay() {
      // Only the first touch is handled; touchDict and touchDistanceDict are still keyed by its
      // fingerId.
      Touch t = Input.GetTouch(0);
      int touchId = t.fingerId;
      if (!IsPointOverInteractableUI(t.position)) {
        Ray ray = attachedCamera.ScreenPointToRay(t.position.ToVector3(0f));
        InputUtility.GetRaycastResult(ray, rayLength, includedLayers, ref activeReaction, showDebugRay);
      } else {
        activeReaction.Clear();
      }

      // Touch has no hover, so a new press sends RayIn and RayDown together.
      if (t.phase == TouchPhase.Began) {
        if (!touchDict.ContainsKey(touchId)) touchDict[touchId] = new HashSet<RayInputReaction>();
        else touchDict[touchId].Clear();
        touchDict[touchId].UnionWith(activeReaction);
        touchDistanceDict[touchId] = 0f;
        foreach (RayInputReaction reaction in touchDict[touchId]) {
          reaction.RayIn();
          reaction.RayDown();
        }
      } else if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary) {
        // Moved or Stationary without a recorded Began for this finger logs and skips the frame
        // instead of reading a missing key.
        if (!touchDict.ContainsKey(touchId)) {
          Debug.LogError("Feature Test Current Touch not contained! Moved or Stationary");
          return;
        }
        touchDistanceDict[touchId] += t.deltaPosition.magnitude;
        // A changed hit set adds twice the threshold, so the release can no longer count as a
        // click; with threshold 48 it adds 96.
        if (!touchDict[touchId].SetEquals(activeReaction)) touchDistanceDict[touchId] += pixelDragThreshold * 2f;
        //Reaction In
        HashSet<RayInputReaction> tempCompare = new HashSet<RayInputReaction>(activeReaction);
        // Reactions the finger slides onto get RayIn and RayDown; those it leaves get RayUp and
        // RayOut, so the calls stay paired.
        tempCompare.ExceptWith(touchDict[touchId]);
        foreach (RayInputReaction reaction in tempCompare) {
          reaction.RayIn();
          reaction.RayDown();
        }
        //Reaction  Out
        HashSet<RayInputReaction> tempExcept = new HashSet<RayInputReaction>(touchDict[touchId]);
        tempExcept.ExceptWith(activeReaction);
        foreach (RayInputReaction reaction in tempExcept) {
          reaction.RayUp();
          reaction.RayOut();
        }
        if (!touchDict.ContainsKey(touchId)) touchDict[touchId] = new HashSet<RayInputReaction>();
        else touchDict[touchId].Clear();
        touchDict[touchId].UnionWith(activeReaction);
      } else {
        // Ended and Canceled are both handled as a release, so a short canceled touch can still
        // confirm.
        if (!touchDict.ContainsKey(touchId)) {
          Debug.LogError("Feature Test Current Touch not contained! Ended");
          return;
        }
        bool isClick = touchDistanceDict[touchId] < pixelDragThreshold;
        foreach (RayInputReaction reaction in touchDict[touchId]) {
          reaction.RayUp();
          if (isClick) reaction.Confirm();
          reaction.RayOut();
        }
        // Both entries are removed so the next Began for this finger starts from an empty state.
        touchDict.Remove(touchId);
        touchDistanceDict.Remove(touchId);
      }
    }

    /// <summary>
    /// A separate raycast is made only at press time, and its result only feeds the
    /// rawInputOnUISelectable check.
    /// </summary>
    private void Update_RawScreenEvent(InputStatus status, Vector2 inputPosition) {
      if (status == InputStatus.down) {
        rawInputReactionTest.Clear();
        InputUtility.GetRaycastResult(attachedCamera.ScreenPointToRay(inputPosition), rayLength, includedLayers, ref rawInputReactionTest);
        //-- Moved Calc
        rawInputMovedDistance = 0f;
        rawInputDownTime = 0f;
        rawInputLastPosition = inputPosition;
        //--Interactable Check
        rawInputOnUISelectable = IsPointOverInteractableUI(inputPosition) || rawInputReactionTest.Count > 0;
      } else if (status == InputStatus.up) {
        // A click needs a bound reaction and travel within the EventSystem's own drag threshold
        // rather than pixelDragThreshold. The release must also be inside the center area, and the
        // press must have started off UI and off ray reactions.
        if (bindedRawScreenInputReaction.Count > 0 && rawInputMovedDistance <= EventSystem.current.pixelDragThreshold && IsPointAtScreenArea(inputPosition) && !rawInputOnUISelectable) {
          foreach (RawScreenInputReaction reaction in bindedRawScreenInputReaction) {
            reaction.RawClick(inputPosition);
          }
        }
        rawInputMovedDistance = 0f;
        rawInputDownTime = 0f;
      } else if (status == InputStatus.hold) {
        Vector2 inputDelta = inputPosition - rawInputLastPosition;
        rawInputMovedDistance += inputDelta.magnitude;
        rawInputDownTime += Time.deltaTime;
        // Drags start only after total travel passes the threshold, and each call sends only that
        // frame's delta. With threshold 10 and moves of 4, 4, 4, one RawDrag of 4 is sent on the
        // third frame.
        if (bindedRawScreenInputReaction.Count > 0 && rawInputMovedDistance > EventSystem.current.pixelDragThreshold) {
          foreach (RawScreenInputReaction reaction in bindedRawScreenInputReaction) {
            reaction.RawDrag(inputDelta);
          }
        }
        rawInputLastPosition = inputPosition;
      }
    }



    /// <summary>
    /// Raycasts all EventSystem raycasters at the point, and any hit counts, interactable or not.
    /// EventSystem.current must exist.
    /// </summary>
    private bool IsPointOverInteractableUI(Vector2 inputPosition) {
      PointerEventData eventData = new PointerEventData(EventSystem.current);
      eventData.position = inputPosition;
      eventData.delta = Vector2.zero;
      eventData.pointerId = 0;
      List<RaycastResult> result = new List<RaycastResult>();
      EventSystem.current.RaycastAll(eventData, result);
      if (result.Count > 0) return true;
      return false;
    }

    /// <summary>
    /// Comparisons with the center bounds are strict, so with zero padding a point exactly on a
    /// screen edge returns false.
    /// </summary>
    public bool IsPointAtScreenArea(Vector2 p) {
      if (p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height) return false;
      bool isInCenterArea = false;
      if (p.x > minCenterAreaPoint.x && p.x < maxCenterAreaPoint.x && p.y > minCenterAreaPoint.y && p.y < maxCenterAreaPoint.y) {
        isInCenterArea = true;
      }
      return isInCenterArea;
    }

    private bool IsInputDown() {
      if (enableMouse && Input.GetMouseButtonDown(0)) return true;
      if (enableTouch && Input.touchCount > 0) {
        if (Input.GetTouch(0).phase == TouchPhase.Began) return true;
        return false;
      }
      return false;
    }

    /// <summary>
    /// Mouse checks come first; for touch only the first touch is read, and Canceled counts as up.
    /// </summary>
    private bool IsInputUp() {
      if (enableMouse && Input.GetMouseButtonUp(0)) return true;
      if (enableTouch && Input.touchCount > 0) {
        Touch t = Input.GetTouch(0);
        if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) return true;
        return false;
      }
      return false;
    }

    private bool IsInputHold() {
      if (enableMouse && Input.GetMouseButton(0)) return true;
      if (enableTouch && Input.touchCount > 0) {
        if (Input.GetTouch(0).phase == TouchPhase.Stationary || Input.GetTouch(0).phase == TouchPhase.Moved) return true;
      }
      return false;
    }

    /// <summary>
    /// The mouse position is used whenever a mouse is present, even with no button down.
    /// </summary>
    private Vector2 GetInputPosition() {
      if (enableMouse && Input.mousePresent) return Input.mousePosition;
      if (enableTouch && Input.touchCount > 0) return Input.GetTouch(0).position;
      return Vector2.zero;
    }



  }
}
