using System.Collections.Generic;
using GalvaRio.CustomInput;
using UnityEngine;
using Xunit;

namespace Player360Tests.Library
{
    public class KeyInputTests
    {
        // J17: a mapped key, pressed and released, reaches the reaction that bound itself to the device (as a controller prefab wires it).
        [Fact]
        public void MappedKeyReachesBoundReaction()
        {
            TestEngine.Start();
            GameObject controller = new GameObject("Controller");
            KeyInputDevice device = controller.AddComponent<KeyInputDevice>();
            KeyInputReaction reaction = controller.AddComponent<KeyInputReaction>();
            TestEngine.Set(reaction, "autoBindInputSource", controller);
            device.AddKeyActionDict(new Dictionary<string, string> { { "JoystickButton14", "Confirm" } });
            List<string> seen = new List<string>();
            reaction.AddKeyDownUpEvent("Confirm", down => seen.Add(down ? "down" : "up"));
            reaction.AddKeyHoldEvent("Confirm", () => seen.Add("hold"));
            reaction.AddClickEvent("Confirm", () => seen.Add("click"));
            Host.Frame(1f / 30f);

            Host.SetKey(KeyCode.JoystickButton14, true);
            Host.SetKey(KeyCode.Return, true);
            Host.Frame(1f / 30f);
            Host.SetKey(KeyCode.JoystickButton14, false);
            Host.Frame(1f / 30f);

            Assert.Equal(new[] { "down", "hold", "up", "click" }, seen);
        }
    }
}
