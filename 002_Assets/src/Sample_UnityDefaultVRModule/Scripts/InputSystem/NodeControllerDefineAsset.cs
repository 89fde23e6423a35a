/*
 * A ScriptableObject asset that maps an XR system type and a controller device type to a group of
 * controller prefabs, one per node. GetControllerPrefab picks the first group that matches both
 * types. That group returns the prefab paired with the requested XRNode, or its first prefab when
 * the node is not listed, or null when it holds no prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem
{
	/// <summary>
	/// 정의된 컨트롤러의 설명서.
	/// </summary>
    [CreateAssetMenu(fileName = "DefaultNodeControllerAsset", menuName = "Player360/NodeController")]
	public class NodeControllerDefineAsset : ScriptableObject
	{
		[SerializeField] private List<NodeControllerGroup> controllerGroupList;

        [Serializable]
        public class NodeControllerGroup
        {
			[SerializeField] public XRSystemType xrSystemType;
			[SerializeField] public XRControllerDeviceType controllerType;
			[SerializeField] public List<XRNode> nodeList;
			[SerializeField] public List<GameObject> nodeObjectList;

			public GameObject GetNodeObject(XRNode targetNode)
            {
                if(nodeList.Contains(targetNode))
                {
                    // nodeList and nodeObjectList are parallel by index. IndexOf takes the first
                    // match, so a node listed twice resolves to its first entry.
                    return nodeObjectList[nodeList.IndexOf(targetNode)];
                }
                else
                {
                    if(nodeObjectList.Count > 0)
                    {
                        return nodeObjectList[0];
                    }
                    return null;
                }
            }
        }

        public GameObject GetControllerPrefab(XRNode targetNode, XRControllerDeviceType controllerType, XRSystemType systemType)
        {
            if (!controllerGroupList.Any(x => x.controllerType == controllerType && x.xrSystemType == systemType))
            {
                return null;
            }
            // Find returns the first group matching both types, and the Any check above guarantees
            // that one exists here.
            return controllerGroupList.Find(x => x.controllerType == controllerType && x.xrSystemType == systemType).GetNodeObject(targetNode);
        }
    }
}
