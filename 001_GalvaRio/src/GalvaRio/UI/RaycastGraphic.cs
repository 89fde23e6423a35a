using UnityEngine.UI;

namespace GalvaRio.UI {
	public class RaycastGraphic : Graphic {

		/// <summary>
		/// These empty overrides skip rebuild requests, because the graphic only needs its rect for
		/// raycast hits.
		/// </summary>
		public override void SetMaterialDirty () { }

		public override void SetVerticesDirty () { }

		/// <summary>
		/// Probably not necessary since the graphic is never rendered, but does not hurt.
		/// </summary>
		protected override void OnPopulateMesh (VertexHelper vh) {
			vh.Clear();
		}
	}
}
