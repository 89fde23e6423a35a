using System;
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.UI {
	// Dropdown that tells when its list is shown (true) or hidden (false).
	public class ModifiedDropdownUI : Dropdown {
		public event Action<bool> OnDropdownShowEvent;

		protected override GameObject CreateDropdownList (GameObject template) {
			// true is raised before the list is built.
			if (OnDropdownShowEvent != null) OnDropdownShowEvent(true);
			return base.CreateDropdownList(template);
		}

		protected override void DestroyDropdownList (GameObject dropdownList) {
			base.DestroyDropdownList(dropdownList);
			// false is raised only after the list is destroyed.
			if (OnDropdownShowEvent != null) OnDropdownShowEvent(false);
		}
	}
}
