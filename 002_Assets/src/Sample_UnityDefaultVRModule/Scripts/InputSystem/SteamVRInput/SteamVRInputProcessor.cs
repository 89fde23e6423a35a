/*
 * Implements the IKeyInputProcessor queries for key down, hold and up, each looked up by a key
 * name string. Three string constants hold key names for this input backend.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem.SteamVRInput
{
    public class SteamVRInputProcessor : IKeyInputProcessor
    {
        private const string Key_InteractUI = "InteractUI";
        private const string Key_Teleport = "Teleport";
        private const string Key_GrabGrip = "GrabGrip";

        public bool GetKeyDown(string keyName)
        {
            return false;
        }

        public bool GetKeyHold(string keyName)
        {
            return false;
        }

        public bool GetKeyUp(string keyName)
        {
            return false;
        }
    }
}
