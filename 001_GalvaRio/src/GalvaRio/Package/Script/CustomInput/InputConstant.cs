namespace GalvaRio.CustomInput {
  public static class InputConstant {
    // InputManager axis name of joystick axis axisIndex (1..28).
    public static string Axis_Name_ID(int axisIndex) {
      // Example: 9 gives "Axis_ID_9". The name must match an InputManager axis entry.
      return "Axis_ID_" + axisIndex;
    }
  }

  // Joystick axis ids of common inputs (Unity XR input mapping).
  public static class CommonInputID {
    /// <summary>
    /// Used as the axis index passed to Axis_Name_ID.
    /// </summary>
    public const int p0_fire1 = 9; // primary index trigger
  }

  // One InputManager joystick axis.
  public class InputManagerAxesItem {
    public string axisName { get; private set; }
    public int axisId { get; private set; }

    public InputManagerAxesItem(string axisName, int axisId) {
      this.axisName = axisName;
      this.axisId = axisId;
    }
  }
}
