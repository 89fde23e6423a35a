/*
 * Raycasts a ray against the given layers and sorts the hits nearest first. It collects every
 * RayInputReaction on the hit colliders into a caller-owned set and picks one primary reaction
 * with its hit point. A blocking reaction cuts off later, lower-priority hits.
 * GetAllInputAxesItems separately builds the axis list for ids 1 through 28.
 */
using GalvaRio.ExComponent;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalvaRio.CustomInput {
  public static class InputUtility {

    /// <summary>
    /// Convenience overload for callers that only need the reaction set; the primary reaction and
    /// its point are discarded.
    /// </summary>
    public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, bool debugRay = false) {
      RayInputReaction unused_firstReaction = null;
      Vector3 unused_intersection = Vector3.zero;
      GetRaycastResult(ray, rayLength, includedLayers, ref result, out unused_firstReaction, out unused_intersection, debugRay);
    }

    /// <summary>
    /// 获得射线检测结果
    /// </summary>
    /// <param name="ray"></param>
    /// <param name="rayLength"></param>
    /// <param name="includedLayers"></param>
    /// <param name="result"></param>
    /// <param name="firstReaction">第一个透明的甚至High Priority的Reaction</param>
    /// <param name="debugRay"></param>
    public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, out RayInputReaction firstReaction, out Vector3 firstReactionPoint, bool debugRay = false) {
      if (debugRay) Debug.DrawRay(ray.origin, ray.direction * 5f, Color.blue, 1f);

      // Callers reuse the set, so it is emptied here; hits without a RayInputReaction are skipped
      // and never block.
      result.Clear();
      RaycastHit[] rhs = Physics.RaycastAll(ray, rayLength, includedLayers);
      //Check first high priority
      firstReaction = null;
      firstReactionPoint = Vector3.zero;
      if (rhs != null && rhs.Length > 0) {
        //Order by distance
        if (rhs.Length > 1) {
          rhs = rhs.OrderBy(h => { return h.distance; }).ToArray();
        }
        //Priority
        bool selectUnblocked = false;
        foreach (RaycastHit rh in rhs) {
          RayInputReaction reaction = rh.collider.GetComponent<RayInputReaction>();
          if (reaction != null) {
            // The primary is the nearest reaction that is not lowPriority, unless a later
            // highPriority one appears while the current choice is not high; e.g. normal A then
            // high B gives B.
            if (firstReaction == null || (reaction.highPriority && !firstReaction.highPriority)) {
              if (!reaction.lowPriority) {
                firstReaction = reaction;
                firstReactionPoint = rh.point;
              }
            }
            // The blocking reaction itself is kept; after it only highPriority ones pass, e.g.
            // block A, normal B, high C gives {A, C}.
            if (!selectUnblocked || reaction.highPriority) result.Add(reaction);
            if (reaction.blockRay) selectUnblocked = true;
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
