/*
 * appCanStart is true only when UserRigManager returns a camera that is active and enabled.
 */
using UnityEngine;

namespace PanoramaVideoDemo.SceneSplash
{
    public class AppStartTest : MonoBehaviour
    {
        // the user rig's camera is up
        public bool appCanStart
        {
            get
            {
                Camera activeCamera = UserRigManager.GetActiveCamera();
                return activeCamera != null && activeCamera.isActiveAndEnabled;
            }
        }
    }
}
