/*
 * Decides the highest video quality the device can play and stores it in the shared user settings.
 * On Start, a non-zero stored maxVideoType ends the check at once; otherwise PreDecideCap picks a
 * quality from flags and platform, and only a zero result starts VideoTestIEnum, which plays the
 * test clips one by one. The player's error and frame-drop events raise a shared error mark that
 * the test loop reads and clears between clips. The first clip that plays cleanly goes through
 * VideoTestSuccess, which applies PostDecideCap and SetMaxVideoType; videoTestFinished turns true
 * when either path is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace PanoramaVideoDemo.ScenePrepare
{
	/// <summary>
	/// 檢查視頻格式是否支援
	/// 並且設置 DataContainer.instance.userSettingData.maxVideoType
	/// </summary>
	public class CheckVideoCompatScript : MonoBehaviour
	{
		[SerializeField]
		VideoPlayer player;

		[SerializeField]
		VideoClip[] testClips;

		[Header("Debug")][SerializeField]
		bool forceTestCompat = false;

		[SerializeField]
		bool forceTestFail = false;

	    public bool videoTestFinished { get; private set; }

		/// <summary>
		/// Static, so it outlives this object: reset to 0 in Awake, 403 on a player error, 402 on a
		/// frame drop or slow playback, 401 when no clip passes and no other code was set, and 0
		/// again on success.
		/// </summary>
		public static int errorCode { get; private set; } = 0;
	    public static string errorMsg { get; private set; } = null;

		/// <summary>
		/// The test loop walks this map, so clips are tried in its enumeration order.
		/// </summary>
		Dictionary<MediaSourceQualityType, VideoClip> testVideoFileDict;
		bool videoPlayErrorMark;

		/// <summary>
		/// Debug override checked first by PreDecideCap.
		/// </summary>
		bool debugForceQuality = false; MediaSourceQualityType forceQualityType = MediaSourceQualityType.type_fullHD;

		/// <summary>
		/// On by default, so in the editor PreDecideCap returns type_fullHD without running the
		/// clip test.
		/// </summary>
		bool forceEditorQuality = true; MediaSourceQualityType forceEditorQualityType = MediaSourceQualityType.type_fullHD;

		void Awake()
		{
			errorCode = 0;
	        videoTestFinished = false;

			testVideoFileDict = new Dictionary<MediaSourceQualityType, VideoClip>();
			// testClips needs at least four entries; fewer throws in Awake.
			testVideoFileDict.Add(MediaSourceQualityType.type_4K,  testClips[0]);
			testVideoFileDict.Add(MediaSourceQualityType.type_3k,  testClips[1]);
			testVideoFileDict.Add(MediaSourceQualityType.type_fullHD,   testClips[2]);
			testVideoFileDict.Add(MediaSourceQualityType.type_HD,   testClips[3]);

			videoPlayErrorMark = false;

			player.errorReceived += Player_ErrorReceived;
			// Handler does nothing; reaching the loop point does not end a test.
			player.loopPointReached += (nothing)=>
				{
	                return;
				};
			player.frameDropped += Player_FrameDropped;
		}



		// Use this for initialization
		void Start()
		{
			if (forceTestCompat)
            {
				SetMaxVideoType(MediaSourceQualityType.type_raw);
			}

			MediaSourceQualityType currentType = DataContainer.instance.userSettingData.maxVideoType;
            // Zero means no quality has been decided yet.
            if ((int)currentType == 0)
			{
				 Debug.Log("UserSettingData.data.maxVideoType is not set. Try to decide media source type.");

                // With forceTestCompat, PreDecideCap is skipped and the zero result always sends
                // control to the clip test.
                MediaSourceQualityType result = forceTestCompat ? 0 : this.PreDecideCap();
                if ((int) result == 0)
                {
                    StartCoroutine(VideoTestIEnum());
                }
                else
                {
                    SetMaxVideoType(result);
                    videoTestFinished = true;
                }
            }
			else
			{
				videoTestFinished = true;
			}

		}

        /// <summary>
        /// Checks in order: debug override, editor override, high-quality VR gives type_4K, and
        /// every other case gives type_raw.
        /// </summary>
        private MediaSourceQualityType PreDecideCap()
        {
            if (debugForceQuality)
            {
                return forceQualityType;
            }

            if(PlatformSpec.IsEditor() && forceEditorQuality)
                return forceEditorQualityType;

            if (VRSystemService.isHighQuality)
                return MediaSourceQualityType.type_4K;

            if(PlatformSpec.IsMobilePlatform())
                return MediaSourceQualityType.type_raw;

            return MediaSourceQualityType.type_raw;
        }

        private MediaSourceQualityType PostDecideCap(MediaSourceQualityType decideResult)
        {
            // Both screen sides must be under 1300 px: a 1280x720 mobile screen qualifies, a
            // 1080x1920 portrait one does not.
            if (PlatformSpec.IsMobilePlatform()
                && Screen.width < 1300 && Screen.height < 1300)
            {
                if (decideResult < MediaSourceQualityType.type_fullHD)
                {
                    Debug.LogFormat("CheckVideoCompatScript.PostDecideCap() Screen Resolution is around 720p, max video cap will set to 1080p.");
                    return MediaSourceQualityType.type_fullHD;
                }
                else
                    return decideResult;
            }
            else
                return decideResult;
        }

        private void SetMaxVideoType(MediaSourceQualityType sourceType)
        {
            DataContainer.instance.userSettingData.maxVideoType = sourceType;
            // streamingQuality is raised to at least maxVideoType by enum comparison, never
            // lowered.
            if (DataContainer.instance.userSettingData.streamingQuality < DataContainer.instance.userSettingData.maxVideoType)
            {
                DataContainer.instance.userSettingData.streamingQuality = DataContainer.instance.userSettingData.maxVideoType;
            }
        }

		private void Player_ErrorReceived(VideoPlayer vp, string msg)
		{
			errorCode = 403;
			// This mark is what the test loop polls to fail the current clip.
			videoPlayErrorMark = true;
			Debug.LogError("CheckVideoCompatScript test error received, \r\nerror: "  + msg);
	        errorMsg = msg;
		}

		private void Player_FrameDropped(VideoPlayer vp)
		{
			errorCode = 402;
			videoPlayErrorMark = true;
			Debug.LogError("CheckVideoCompatScript test Frame Dropped");
		}

		/// <summary>
		/// 播放測試視頻來試試，是否會報錯或 Frame Dropped.
		/// 結果沒錯的話，程式碼會設定 DataContainer.instance.userSettingData.maxVideoType.
		/// </summary>
		IEnumerator VideoTestIEnum()
		{
			// Keeps the device awake for the test; the release at the end must use the same name.
			AppManager.SetPreventSleep(true, nameof(CheckVideoCompatScript));

			yield return new WaitForSeconds(.5f);
			Debug.Log("CheckVideoCompatScript Test video compability starts! time=" + DateTime.Now.ToString("HH.mm.ss.fff"));
			foreach (var kvp in testVideoFileDict)
			{
				Debug.LogFormat("CheckVideoCompatScript Check {0} compatibility, time={1}", kvp.Key, DateTime.Now.ToString("HH.mm.ss.fff"));


				// A clip is skipped when the memory cap compares greater than its quality key.
				if (this.GetMaxAvailableQuality() > kvp.Key)
                {
                    Debug.LogError("CheckVideoCompatScript video max GetMaxAvailableQuality doesn't meet. Continue to next.");
                    continue;
                }
				player.source = VideoSource.VideoClip;
				if(kvp.Value==null)
				{
					Debug.LogError("CheckVideoCompatScript video clip is null!!!!!");
				}
                yield return new WaitForSeconds(0.1f);

                Debug.Log("CheckVideoCompatScript Set Clip null");
				// The clip is cleared and reassigned with short pauses so the player loads it
				// afresh.
				player.clip=null;
				yield return new WaitForSeconds(0.1f);
                Debug.Log("CheckVideoCompatScript Set Clip");
                player.clip = kvp.Value;
                yield return null;
                yield return new WaitForSeconds(0.5f);


                bool finished=false, stopped = false;


				Debug.Log("CheckVideoCompatScript ready to prepare");
				player.Prepare();
		        // Also stops on the error mark, so a clip that fails to prepare cannot stall the
		        // loop.
		        while (!player.isPrepared&&!videoPlayErrorMark)
					yield return null;

				yield return null;
				Debug.Log("CheckVideoCompatScript ready to play");
				player.Play();
				yield return null;

				int lastFrame = 0;

				if (videoPlayErrorMark)
				{
					finished = true;
				}

				while (!finished)
				{
					// Each loop pass must advance 0 to 7 frames; with lastFrame 100, a frame of
					// 109 gives 9 and is flagged as 402.
					if (player.frame - lastFrame >= 0 && player.frame - lastFrame < 8)
					{
						// OK
					}
					else
					{
						Debug.LogError("CheckVideoCompatScript test Performance issue detected.");
						errorCode = 402;
						videoPlayErrorMark = true;
					}

					if (stopped)
						finished = true;
	                // Ending takes one extra pass: with frameCount 300 and frame 293, 7 remain,
	                // stopped is set, and the next pass finishes.
	                if ((long)player.frameCount - player.frame < 8)
						stopped = true;

					lastFrame=(int)player.frame;

					if (videoPlayErrorMark)
					{
						finished = true;
					}

					// forceTestFail fails each clip, so the loop ends in the HD fallback.
					if (forceTestFail)
						videoPlayErrorMark = true;

					yield return null;
				}
				yield return null;

				if (videoPlayErrorMark)
				{
					// Cleared so the next clip starts without the previous failure.
					videoPlayErrorMark = false;
                    yield return null;
					player.Stop();
					yield return null;
                    yield return null;
					continue;
				}
				else
				{
					// This quality is playable!!!
					errorCode = 0;

					VideoTestSuccess(kvp.Key);
					break;
				}
			}


			MediaSourceQualityType currentType = DataContainer.instance.userSettingData.maxVideoType;

			// Still zero means nothing stored a quality during the loop, so HD is used.
			if ((int)currentType == 0)
			{
			    if (errorCode == 0)
			    {
			        errorCode = 401;
			    }
				// 已經沒得選了。 錯誤！無法判別格式
				Debug.LogError("CheckVideoCompatScript check video format error! can't decide which format is this. Will be using HD version.");
				VideoTestSuccess(MediaSourceQualityType.type_HD);
			}

			videoTestFinished = true;

			AppManager.SetPreventSleep(false, nameof(CheckVideoCompatScript));
		}

		private void VideoTestSuccess(MediaSourceQualityType result)
		{
			Debug.LogFormat("CheckVideoCompatScript.VideoTestSuccess() {0} compatibility test success, time={1}", result, DateTime.Now.ToString("HH.mm.ss.fff"));

            result = PostDecideCap(result);

            Debug.LogFormat("CheckVideoCompatScript.VideoTestSuccess() Final Result: {0}, will use this.", result);

			if (!forceTestCompat)
				SetMaxVideoType(result);

			// The player is emptied and disabled once a result is chosen, so it is not used after
			// the test.
			player.clip = null;

			player.gameObject.SetActive(false);
		}

		/// <summary>
		/// To avoid the OOM problem, 
		///  check mobile'system memory size
		///  then decide which media quality can play.
		/// </summary>
		/// <returns>MediaSourceQualityType</returns>
		private MediaSourceQualityType GetMaxAvailableQuality()
		{
			// Only Android is capped: systemMemorySize is in MB, so 1024 gives type_3k and 2048
			// gives type_raw.
			if (Application.platform == RuntimePlatform.Android)
			{
				if (SystemInfo.systemMemorySize <= 600)   // <600MB => only MediaSourceQualityType.type_fullHD
					return MediaSourceQualityType.type_fullHD;
                else if (SystemInfo.systemMemorySize <= 1200)  // <1.2GB => only MediaSourceQualityType.type_3k
					return MediaSourceQualityType.type_3k;
                else
					return MediaSourceQualityType.type_raw;
			}
			else
                return MediaSourceQualityType.type_raw;
		}
	}
}
