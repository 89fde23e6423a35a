/*
 * Shows the app version from DataContainer's device info on each assigned text target, activating
 * that target's object first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.Imprint {
	public class VersionView : MonoBehaviour {

		[SerializeField] private TextMesh textMesh;
		[SerializeField] private Text textUI;

		private void Start() {
			if(textMesh != null) {
				textMesh.gameObject.SetActive(true);
				textMesh.text = DataContainer.instance.appDeviceInfo.appVersion;
			}
			if(textUI != null) {
				textUI.gameObject.SetActive(true);
				textUI.text = DataContainer.instance.appDeviceInfo.appVersion;
			}
		}
	}
}
