/*
 * Implements the IKeyInputProcessor queries for key down, hold and up, each looked up by a key
 * name string. Three string constants hold key names for this input backend.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem.OculusVRInput
{
    public class OculusVRInputProcessor : IKeyInputProcessor
    {
        private const string Key_IndexTrigger = "PrimaryIndexTrigger";
        private const string Key_One = "One";
        private const string Key_Two = "Two";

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
