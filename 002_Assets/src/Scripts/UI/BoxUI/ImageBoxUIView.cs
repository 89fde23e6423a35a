/*
 * Box panel that shows an image streamed from a URL into a RawImage, wrapping the streamer's
 * callbacks so that null callbacks are skipped. ResetValue clears the texture and makes the image
 * transparent. SetBoxSize keeps the loaded texture's aspect ratio.
 */
using GalvaRio.Network;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement {
    public class ImageBoxUIView : BaseBoxUIView {

		[Header("ImageBoxUIView")]
		[SerializeField] private RawImage image;
		[SerializeField] private StreamerUIRawImage imageStreamer;

		public override void ResetValue() {
			base.ResetValue();
			image.texture = null;
			image.color = AppConstant.COLOR_TRANSPARENT;
		}

		public void StreamImageFromUrl(string url, System.Action successCallback, System.Action<string> failCallback, MonoBehaviour context) {
			// With a null context, SetContext is not called.
			if(context != null) {
				imageStreamer.SetContext(context);
			}
			imageStreamer.StartRetrieveImage(url, ()=> {
				if(successCallback!=null)
					successCallback();
			}, (errorStr)=> {
				if(failCallback != null)
					failCallback(errorStr);
			});
		}

		public override void SetBoxSize(int sizeX) {
			if(image.texture != null) {
				// The height follows the texture's aspect ratio: a 400x300 texture at width 200
				// gives 200 * 300 / 400 = 150.
				SetBoxSize(sizeX, sizeX * image.texture.height / image.texture.width);
			} else {
				// With no texture yet, sizing falls back to the base 16:9 height.
				base.SetBoxSize(sizeX);
			}
		}
	}
}
