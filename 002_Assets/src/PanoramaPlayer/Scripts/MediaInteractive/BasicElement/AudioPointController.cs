/*
 * Loads a spot's audio from a URL found through the scene data, plays it when asked and, while
 * checking is on, measures its loudness. LoadAudio starts an asynchronous cache fetch: on mobile
 * an AudioClip arrives directly, elsewhere raw bytes are turned into a clip, and both routes end
 * in SetAudioClip. SwitchPlayAudio records the wish to play, so a clip that arrives later still
 * starts. Update refreshes strength, which GetAudioStrength returns.
 */
using GalvaRio.Network;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement {
	[RequireComponent(typeof(AudioSource))]
    public class AudioPointController : MonoBehaviour {

		/// <summary>
		/// Frames skipped between spectrum samples: with 5, strength is recalculated on every sixth
		/// frame that reaches UpdateAudioEffect.
		/// </summary>
		private const int VALUE_UPDATE_INTERVAL = 5;

		[SerializeField] private AudioSource spotAudioSource;

		private bool shouldAudioPlay;
		private bool enableCheckStrength;
		private int framesSinceStrengthCalc;
		private float strength;

		private void Awake() {
			strength = 0;
			framesSinceStrengthCalc = 0;
		}

		private void Start() {
		}

		public void ResetValue() {
			if(spotAudioSource != null) {
				spotAudioSource.clip = null;
			}
			framesSinceStrengthCalc = 0;
			SetCheckStrength(false);
		}

		public void LoadAudio(AudioContentModel audioContent) {
			bool continueLoading = false;
			if(spotAudioSource!= null) {
				if(audioContent!= null) {
					string audioUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(audioContent.audioSourceId);
					if(GalvaRio.GalvaRioUtility.IsUrlValid(audioUrl)) {
						spotAudioSource.clip = null;
						if(!spotAudioSource.enabled) {
							spotAudioSource.enabled = true;
						}
						if(GalvaRio.PlatformSpec.IsMobilePlatform()) {
							CacheManager.RetrieveUnityObjAsync<AudioClip>(
								audioUrl, MIManager.instance,
								SetAudioClip
							);
						} else {
							CacheManager.RetrieveUnityObjAsync<byte[]>(
								audioUrl, MIManager.instance,
								SetAudioClip_NAudio
							);
						}
						spotAudioSource.loop = audioContent.audioLoop;
						// Percent becomes the 0 to 1 volume range; for example, 75 gives 0.75.
						spotAudioSource.volume = (1f * audioContent.audioVolumePercent / 100f);
						spotAudioSource.spatialize = audioContent.audioSpatialize;
						continueLoading = true;
					}
				}
				// Missing content or an invalid URL leaves the source clipless and disabled, so
				// IsAudioLoaded returns false.
				if(!continueLoading) {
					spotAudioSource.clip = null;
					spotAudioSource.enabled = false;
				}
			}
		}

		public bool IsAudioLoaded() {
			return spotAudioSource.clip != null;
		}

		public bool IsAudioPlaying() {
			return IsAudioLoaded() && spotAudioSource.isPlaying;
		}

		public void SetCheckStrength(bool enableStrength) {
			enableCheckStrength = enableStrength;
			//force reset
			strength = 0;
		}

		public void SwitchPlayAudio(bool shouldPlay) {
			shouldAudioPlay = shouldPlay;
			// A clip still loading is not played here; SetAudioClip starts it on arrival because
			// shouldAudioPlay is already true.
			if(shouldPlay && spotAudioSource.clip != null) {
				spotAudioSource.PlayDelayed(0.2f);
			}else {
				spotAudioSource.Stop();
				strength = 0;
			}
		}

		public float GetAudioStrength() {
			return strength;
		}

		private void Update() {
			if(IsAudioPlaying() && enableCheckStrength) {
				UpdateAudioEffect();
			}
		}

		private void SetAudioClip_NAudio(byte[] audioData) {
			if(audioData == null) {
				Debug.LogError("AudioPointController.SetAudioClip_NAudio(byte[]): byte array is null, NAudio not available?!");
				return;
			}
			// The fetched bytes are passed to FromMp3Data and the resulting clip takes the same
			// path as the mobile route.
			SetAudioClip(PlatformExtra.WindowsUtility.NAudioPlayer.FromMp3Data(audioData));
		}

		private void SetAudioClip(AudioClip clip) {
			spotAudioSource.clip = clip;
			if(clip == null) {
				return;
			}
			if(shouldAudioPlay) {
				spotAudioSource.PlayDelayed(0.2f);
			}
		}

		private void UpdateAudioEffect() {
			if(framesSinceStrengthCalc < VALUE_UPDATE_INTERVAL) {
				++framesSinceStrengthCalc;
				return;
			}
			if(spotAudioSource.isPlaying) {
				//get data
				float[] spectrum = new float[64];
				// Strength is the sum of the 64 bins of channel 0, taken with a rectangular
				// window.
				spotAudioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);

				float total = 0f;
				for(int i = 0; i < spectrum.Length; i++) {
					total += spectrum[i];
				}
				strength = total;
			} else {
				strength = 0;
			}
			framesSinceStrengthCalc = 0;
		}
	}
}
