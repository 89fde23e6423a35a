/*
 * Shows or hides a VR controller mesh by mapping the switch animation value onto its Standard
 * shader: alpha, or grey colour with alpha, plus the render mode.
 */
using GalvaRio.ExComponent;
using UnityEngine;
using static GalvaRio.ExComponent.StandardShaderEditingWrapper;

namespace GalvaRio.CustomInput {
  public class VRControllerOnOffAnim : SimpleSwitchAnimationBase {

    [SerializeField]
    private StandardShaderEditingWrapper meshShaderWrapper;
    [SerializeField]
    private bool useBlackColor;
    [SerializeField]
    private bool useDisableRender;

    protected override bool defaultStatus {
      get {
        return true;
      }
    }

    protected override void UpdateValue(float value) {
      if (!useBlackColor) {
        meshShaderWrapper.SetAlpha(value);
      } else {
        // All four channels take the value, e.g. 0.5 gives half-grey at half alpha.
        meshShaderWrapper.SetColor(new Color(value, value, value, value));
      }
      // Below 0.95 the mesh uses Fade, and with useDisableRender it also stops rendering below
      // 0.3. For example, 0.2 hides it and 0.97 is Opaque.
      if (value < 0.95f) {
        if (useDisableRender) {
          if (value < 0.3f) meshShaderWrapper.SetEnableRendering(false);
          else meshShaderWrapper.SetEnableRendering(true);
        }
        meshShaderWrapper.SetRenderMode(StandardShaderRenderMode.Fade);
      } else {
        if (useDisableRender) {
          meshShaderWrapper.SetEnableRendering(true);
        }
        meshShaderWrapper.SetRenderMode(StandardShaderRenderMode.Opaque);
      }
    }


  }
}
