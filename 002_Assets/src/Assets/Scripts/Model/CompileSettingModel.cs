/*
 * Holds per-platform build identity settings as plain string properties: an app name, a company, a
 * package identifier for each of four targets, and two store app ids.
 */
using System;
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    [Serializable]
    public class CompileSettingModel
    {
        public CompileSettingModel() { }

        public string appName { get; set; }
        public string company { get; set; }
        public string packageIdentifier_GearVR { get; set; }
        public string packageIdentifier_Android { get; set; }
        public string packageIdentifier_IOS { get; set; }
        public string packageIdentifier_Daydream { get; set; }
        public string oculusRiftAppId { get; set; }
        public string gearVRAppId { get; set; }
    }
}
