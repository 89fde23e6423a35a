/*
 * Tracks whether a Dropdown's list is open and lets a confirm toggle it. Picking a value closes
 * the list. A ModifiedDropdownUI also reports show changes, so the flag follows lists opened or
 * closed by other means.
 */
using GalvaRio.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper {
  [RequireComponent(typeof(Dropdown))]
  public class DropdownWrapper : SelectableWrapper {

    public bool dropdownShowing { get; private set; }
    private Dropdown dropdown { get { return selectable as Dropdown; } }

    protected override void Awake() {
      base.Awake();
      dropdown.onValueChanged.AddListener(DropdownValueChanged);
      dropdownShowing = false;
      // Only ModifiedDropdownUI raises the show event; OnDestroy removes both handlers.
      if (dropdown is ModifiedDropdownUI) {
        (dropdown as ModifiedDropdownUI).OnDropdownShowEvent += DropdownShowChanged;
      }
    }

    private void OnDestroy() {
      if (dropdown != null) dropdown.onValueChanged.RemoveListener(DropdownValueChanged);
      if (dropdown is ModifiedDropdownUI) {
        (dropdown as ModifiedDropdownUI).OnDropdownShowEvent -= DropdownShowChanged;
      }
    }

    protected override void PerformConfirm() {
      base.PerformConfirm();
      // The toggle reads the tracked flag, so it matches the real list only while the flag is kept
      // in sync.
      SetShowDropdownList(!dropdownShowing);
    }

    protected void DropdownValueChanged(int newValue) {
      dropdown.Hide();
      dropdownShowing = false;
    }

    public void SetShowDropdownList(bool show) {
      if (!show) {
        dropdown.Hide();
        dropdownShowing = false;
      } else {
        dropdown.Show();
        dropdownShowing = true;
      }
    }

    private void DropdownShowChanged(bool show) {
      dropdownShowing = show;
    }

  }
}
