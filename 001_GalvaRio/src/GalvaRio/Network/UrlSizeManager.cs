/*
 * Tracks the download size, in megabytes, of each URL in one static dictionary. Sizes come either
 * preloaded from a local table or from HTTP HEAD requests that read the Content-Length header.
 * RequestUrlSizeCoroutine starts requests only for URLs with no finished successful result, then
 * yields frame by frame until every queried entry is done. After that, GetSize sums the cached
 * values. Pending or failed entries hold 0, so calling GetSize before the coroutine ends gives a
 * low total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network {
	public static class UrlSizeManager {

		/// <summary>
		/// Keyed by URL. CreateSizeWebRequest replaces an entry only after it has finished and
		/// failed, and LoadLocalUrlSize overwrites entries outright.
		/// </summary>
		private static Dictionary<string, UrlSizeRequestStatus> urlSizeRequestDict = new Dictionary<string, UrlSizeRequestStatus>();

		/// <summary>
		/// The first constructor starts its request at once; the second records an already known
		/// size as a finished success.
		/// </summary>
		public class UrlSizeRequestStatus {
			private string url;

			private UnityWebRequest request;
			private UnityWebRequestAsyncOperation requestOperation;

			/// <summary>
			/// Each event fires at most once and is then set to null, so its handlers are not kept
			/// afterwards.
			/// </summary>
			private event Action successEvent;
			private event Action<string> failEvent;

			public float contentSizeResultMB { get; private set; }
			public bool isDone { get; private set; }
			public bool isSuccess { get; private set; }

			public UrlSizeRequestStatus (string newUrl, Action successCallback, Action<string> failCallback) {
				this.url = newUrl;
				this.successEvent += successCallback;
				this.failEvent += failCallback;

				// A HEAD request returns headers without the body, so the size is known without
				// downloading the file.
				this.request = UnityWebRequest.Head(this.url);
				this.requestOperation = this.request.SendWebRequest();
				this.requestOperation.completed += RequestOperation_Completed;
				Debug.Log("UrlSizeManager.UrlSizeRequestStatus.UrlSizeRequestStatus(): Ctor, url=" + this.url);
			}

			public UrlSizeRequestStatus (string newUrl, float urlSize) {
				this.url = newUrl;
				this.contentSizeResultMB = urlSize;
				// Marking it done and successful stops CreateSizeWebRequest from querying this URL
				// again.
				this.isDone = this.isSuccess = true;
			}

			void RequestOperation_Completed (AsyncOperation obj) {
				Dictionary<string, string> responseHeaderDict = this.request.GetResponseHeaders();

				// Success needs the header to be present and neither a network error nor an HTTP
				// error.
				if (responseHeaderDict != null &&
					responseHeaderDict.ContainsKey("Content-Length") &&
					!this.request.isNetworkError &&
					!this.request.isHttpError) {
					// For example, "5242880" bytes becomes 5.0 MB.
					long contentSizeBytesLong = Int64.Parse(responseHeaderDict["Content-Length"]);
					this.contentSizeResultMB = FileSizeLongToFloatMB(contentSizeBytesLong);
					this.isSuccess = true;
					Debug.Log("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() url size retrieve success. size mb=" + contentSizeResultMB);

					if (this.successEvent != null) {
						this.successEvent();
					}
					this.successEvent = null;
				}
				else {
					if (responseHeaderDict == null) {
						responseHeaderDict = new Dictionary<string, string>();
					}
					Debug.LogError("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() error, \r\nheader=" + responseHeaderDict.EnumerableToString(false));
					this.isSuccess = false;

					if (this.failEvent != null) {
						this.failEvent("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() error");
					}
					this.failEvent = null;
				}

				// isDone is set last, so a waiting coroutine only resumes once the result and
				// callbacks are complete.
				if (this.request != null) {
					this.request.Dispose();
				}
				this.request = null;
				this.isDone = true;
			}
		}

		public static void LoadLocalUrlSize (Dictionary<string, float> urlSizeLocalDict) {
			urlSizeLocalDict.ToList().ForEach(x => {
				// This also replaces any request still in flight for the same URL.
				UrlSizeManager.urlSizeRequestDict[x.Key] = new UrlSizeRequestStatus(x.Key, x.Value);
			});
			Debug.Log("UrlSizeManager LoadLocalUrlSize, size from local url dictionary loaded. size are: \r\n" + urlSizeLocalDict.EnumerableToString(true));
		}

		/// <summary>
		/// URLs not in the dictionary add nothing, and a duplicate URL is counted once for each
		/// time it appears.
		/// </summary>
		public static float GetSize (params string[] urls) {
			float totalSize = 0;
			foreach (string url in urls) {
				if (urlSizeRequestDict.ContainsKey(url)) {
					totalSize += urlSizeRequestDict[url].contentSizeResultMB;
				}
			}
			return totalSize;
		}

		public static IEnumerator RequestUrlSizeCoroutine (params string[] urls) {
			var tryUrls = new List<string>(urls);
			// 无需查询，直接跳过
			if (tryUrls.Count <= 0) {
				yield break;
			}

			string[] urlsInThisRound = tryUrls.ToArray();
			tryUrls.Clear();

			foreach (string url in urlsInThisRound) {
				// Invalid URLs get no request and, unless already cached, are not waited on below.
				if (url.IsUrlValid() == false) {
					continue;
				}
				CreateSizeWebRequest(url);
			}

			// 添加等待，确保查询全部完成
			foreach (string url in urlsInThisRound) {
				if (urlSizeRequestDict.ContainsKey(url) == false) {
					continue;
				}
				UrlSizeRequestStatus requestStatus = urlSizeRequestDict[url];
				// Checks once per frame. Entries that are already done pass without a wait.
				while (requestStatus.isDone == false) {
					yield return null;
				}
			}

			yield return null;
		}

		
		/// <summary>
		/// if result exist, use exist, else create request
		/// </summary>
		private static void CreateSizeWebRequest (string url) {
			// create new only when request not exist or previous result failed
			if (urlSizeRequestDict.ContainsKey(url)) {
				var requestStatus = urlSizeRequestDict[url];
				if (requestStatus.isDone == false) {
					return;
				}
				if (requestStatus.isSuccess == true) {
					return;
				}
			}

			// No callbacks are passed, because the coroutine polls isDone instead.
			urlSizeRequestDict[url] = new UrlSizeRequestStatus(url, null, null);
		}

		public static float FileSizeLongToFloatMB (long sizeLong) {
			// For example, 1048576 bytes becomes 1.0. Only an exact 0-byte size is raised to
			// 0.001, so a resolved size never adds zero.
			float sizeMB = 1f * sizeLong / 1024 / 1024;
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (sizeMB == 0) {
				sizeMB = 0.001f;
			}
			return sizeMB;
		}
	}
}
