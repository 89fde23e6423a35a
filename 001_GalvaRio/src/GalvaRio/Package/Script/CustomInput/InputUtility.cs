using GalvaRio.ExComponent;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalvaRio.CustomInput {
  public static class InputUtility {

    public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, bool debugRay = false) {
      RayInputReaction unused_firstGir = null;
      Vector3 unused_intersection = Vector3.zero;
      GetRaycastResult(ray, rayLength, includedLayers, ref result, out unused_firstGir, out unused_intersection, debugRay);
    }

    /// <summary>
    /// 获得射线检测结果
    /// </summary>
    /// <param name="ray"></param>
    /// <param name="rayLength"></param>
    /// <param name="includedLayers"></param>
    /// <param name="result"></param>
    /// <param name="firstGIR">第一个透明的甚至High Priority的Reaction</param>
    /// <param name="debugRay"></param>
    public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, out RayInputReaction firstGIR, out Vector3 firstGIRPoint, bool debugRay = false) {
      if (debugRay) Debug.DrawRay(ray.origin, ray.direction * 5f, Color.blue, 1f);

      result.Clear();
      RaycastHit[] rhs = Physics.RaycastAll(ray, rayLength, includedLayers);
      //Check first high priority
      firstGIR = null;
      firstGIRPoint = Vector3.zero;
      if (rhs != null && rhs.Length > 0) {
        //Order by distance
        if (rhs.Length > 1) {
          rhs = rhs.OrderBy(h => { return h.distance; }).ToArray();
        }
        //Priority
        bool selectUnblocked = false;
        foreach (RaycastHit rh in rhs) {
          RayInputReaction gir = rh.collider.GetComponent<RayInputReaction>();
          if (gir != null) {
            if (firstGIR == null || (gir.highPriority && !firstGIR.highPriority)) {
              if (!gir.lowPriority) {
                firstGIR = gir;
                firstGIRPoint = rh.point;
              }
            }
            if (!selectUnblocked || gir.highPriority) result.Add(gir);
            if (gir.blockRay) selectUnblocked = true;
          }
        }
      }
    }


    public static List<InputManagerAxesItem> GetAllInputAxesItems() {
      List<InputManagerAxesItem> inputs = new List<InputManagerAxesItem>();
      for (int i = 1; i <= 28; i++) {
        inputs.Add(new InputManagerAxesItem(InputConstant.Axis_Name_ID(i), i));
      }
      return inputs;
    }

  }
}
