/*
 * Scrolls a ScrollRect at a set speed. While enabled, a coroutine sends a scroll event with the
 * current speed on each fixed-update step, and the public methods only change that speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper {
  [RequireComponent(typeof(ScrollRect))]
  public class ScrollRectWrapper : MonoBehaviour {

    protected ScrollRect m_ScrollRect;
    protected ScrollRect scrollRect {
      get {
        // Looked up on first access and cached.
        if (m_ScrollRect == null) m_ScrollRect = GetComponent<ScrollRect>();
        return m_ScrollRect;
      }
    }

    [SerializeField]
    private Vector2 defaultSpeed = new Vector2(1, 1);
    private Coroutine scrollCoroutine;
    private Vector2 speed;
    private WaitForFixedUpdate fixedUpdate;

    private void Start() {
      fixedUpdate = new WaitForFixedUpdate();
    }

    private void OnEnable() {
      // One coroutine runs per enable and is stopped on disable; speed is kept, so scrolling
      // resumes at the same speed when re-enabled.
      scrollCoroutine = StartCoroutine(SpeedScroll_Keep());
    }

    private void OnDisable() {
      StopCoroutine(scrollCoroutine);
    }
    
    public void AutoScrollUp() {
      SpeedScroll(new Vector2(0, defaultSpeed.y));
    }

    public void AutoScrollDown() {
      SpeedScroll(new Vector2(0, -defaultSpeed.y));
    }

    public void Drag() {
      
    }

    public void SpeedScroll(Vector2 newSpeed) {
      speed = newSpeed;
    }

    public void StopScroll() {
      speed = Vector2.zero;
      // Also stops any inertia the ScrollRect still has.
      scrollRect.StopMovement();
    }

    private IEnumerator SpeedScroll_Keep() {
      while (true) {
        PointerEventData ped = new PointerEventData(EventSystem.current) {
          scrollDelta = speed
        };
        scrollRect.OnScroll(ped);
        yield return fixedUpdate;
      }
    }

  }
}
