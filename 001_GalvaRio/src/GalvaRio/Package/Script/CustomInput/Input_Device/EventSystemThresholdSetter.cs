/*
 * Converts a physical drag distance in inches into the sibling EventSystem's pixel drag threshold
 * on Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GalvaRio.CustomInput {
  [RequireComponent(typeof(EventSystem))]
  public class EventSystemThresholdSetter : MonoBehaviour {

    [SerializeField]
    private float thresholdInch = 0.06f;

    private void Awake() {
      if (thresholdInch < 0.01f) thresholdInch = 0.06f;
      // 0.06 in at 400 dpi gives 24 px; the cast truncates.
      GetComponent<EventSystem>().pixelDragThreshold = (int)(thresholdInch * Screen.dpi);
    }



  }
}
