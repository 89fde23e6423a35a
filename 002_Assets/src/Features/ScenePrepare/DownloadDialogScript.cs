/*
 * Shows a dialog asking whether to download a file or, when streaming is allowed, stream it, and
 * reports the choice through a callback. CreateDialog builds the instance through the base class
 * and fills in its text; Awake wires both buttons to OnAnswerClicked, which passes true for
 * download or false for stream and then closes the dialog. A size that converts to zero or less
 * starts an animated calculating text, which a later SetFileSize call with a positive size stops.
 */
using System;
using System.Collections;
using GalvaRio;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.ScenePrepare
{
	public class DownloadDialogScript : DialogBase
	{
		[Header(nameof(DownloadDialogScript))]
		[SerializeField]
		Text mainQuestionText;
		[SerializeField]
		Text fileSizeShowText;
		[SerializeField]
		Button buttonDownload;
		[SerializeField]
		Button buttonStream;
		[SerializeField]
		Text buttonDownloadText;
		[SerializeField]
		Text buttonStreamText;

		bool enableStream;

		Action<bool> onClickAction;

		WaitForSeconds calculatingIndicator_WFS;

		Coroutine calculatingCoroutine;

		public DownloadDialogScript CreateDialog(bool _enableStream, float downloadFileSize, Action<bool> clickAction, Transform parent)
		{
			// All settings go to the returned dialog, not to this instance; the explicit cast
			// throws if the base returns another type.
			var dialog = (DownloadDialogScript) base.CreateDialog(parent);
			dialog.enableStream = _enableStream;
			dialog.onClickAction = clickAction;

			dialog.SetQuestionText();
			dialog.SetFileSize(downloadFileSize);

			if (!_enableStream)
			{
				dialog.buttonStream.gameObject.SetActive(false);
			}

			// Without streaming, the download button reads OK and is the only choice.
			dialog.buttonDownloadText.text = _enableStream ? LocalizeReader.GetString("Menu_Download") : LocalizeReader.GetString("OK");
			dialog.buttonStreamText.text = _enableStream ? LocalizeReader.GetString("Menu_Streaming") : null;

			return dialog;
		}

		protected override void Awake()
		{
			base.Awake();

			buttonDownload.onClick.AddListener(()=> { this.OnAnswerClicked(true);});
			buttonStream.onClick.AddListener(()=>{ this.OnAnswerClicked(false);});

			// Cached once and reused on every indicator step.
			calculatingIndicator_WFS = new WaitForSeconds(0.5f);
		}

		protected override void Start()
		{
			base.Start();
			UnityEngine.Debug.Log("DownloadDialogScript created, text=" + mainQuestionText.text);
		}


		private void SetQuestionText()
		{
			mainQuestionText.text = enableStream ? LocalizeReader.GetString("PrepareScene_DownloadFile_Notify_WithStreaming") : LocalizeReader.GetString("PrepareScene_DownloadFile_Notify");
		}

		public void SetFileSize(float downloadFileSize)
		{
			int outputSize = AppUtility.GetMBIntFromFloat(downloadFileSize);

			string sizeStr = string.Empty;
			if (outputSize > 0)
			{
				// Stopped first, or the indicator would overwrite the size text every half second.
				if (calculatingCoroutine != null)
				{
					StopCoroutine(calculatingCoroutine);
					calculatingCoroutine = null;
				}

				sizeStr = LocalizeReader.GetString("PrepareScene_DownloadFile_Size", new string[] {outputSize.ToString()});

				fileSizeShowText.text = sizeStr;
	    }
	    else
	    {
				calculatingCoroutine =StartCoroutine(CalculatingIndicator_Coroutine());
			}
        }

		private IEnumerator CalculatingIndicator_Coroutine()
		{
			string downloadFileSizeStr = LocalizeReader.GetString("PrepareScene_DownloadFile_Size_Calculating");

			int count = 1;

			while (true)
			{
				fileSizeShowText.text = downloadFileSizeStr + new string('.', count);
				yield return calculatingIndicator_WFS;

				// Dots cycle 1, 2, 3, 1, changing every half second.
				if (count >= 3)
		  {
					count = 1;
        }
        else
        {
					count++;
				}
			}
		}

		private void OnAnswerClicked(bool agree)
		{
			UnityEngine.Debug.Log("DownloadDialogScript answer clicked, agree=" + agree);

			if (onClickAction != null)
			{
				onClickAction.Invoke(agree);
			}

			// The dialog closes even when no callback was given.
			CloseDialog();
		}
	}
}
