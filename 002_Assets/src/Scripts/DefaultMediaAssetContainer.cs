/*
 * Holds the default button sprites and click sound as a ScriptableObject and serves them through
 * static lookups once Load has stored a loaded copy in the shared instance field. Until instance
 * is set, GetSprite and GetSoundEffect return null, so callers must handle a missing asset.
 */
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PanoramaVideoDemo {
	[CreateAssetMenu(fileName = "DefaultMediaAsset", menuName = "Player360/DefaultMediaAsset")]
	public class DefaultMediaAssetContainer : ScriptableObject {

		private const string RESOURCE_SUB_PATH = "DefaultMediaAsset";

		/// <summary>
		/// Shared by every static lookup and set only by the Load callback.
		/// </summary>
		public static DefaultMediaAssetContainer instance;

		[Header("Sprites")]
		[SerializeField] private Sprite defaultBackSprite = null;
		[SerializeField] private Sprite defaultPreviousSprite = null;
		[SerializeField] private Sprite defaultNextSprite = null;
		[SerializeField] private Sprite defaultHomeSprite = null;
		[SerializeField] private Sprite defaultPlaySprite = null;
		[SerializeField] private Sprite defaultPauseSprite = null;
		[SerializeField] private Sprite backToHubSelectorSprite = null;
		[SerializeField] private Sprite debugRefreshSprite = null;

		[Header("AudioClips")]
		[SerializeField] private AudioClip defaultSound = null;

		//static for incase no DefaultMediaAsset app
		public static void Load() {
			// Skips the load when instance is already set, so repeated calls do not create another
			// loader.
			if(instance == null) {
				new GalvaRio.IO.ResourceLoader<DefaultMediaAssetContainer>(RESOURCE_SUB_PATH, (result) => {
					instance = result;
				});
			}
		}

		public static Sprite GetSprite(CommandType cType) {
			if(instance == null) {
				return null;
			}
			switch(cType) {
				case CommandType.back:
					return instance.defaultBackSprite;
				case CommandType.previous:
					return instance.defaultPreviousSprite;
				case CommandType.forward:
					return instance.defaultNextSprite;
				case CommandType.home:
					return instance.defaultHomeSprite;
				case CommandType.backToHubSelector:
					return instance.backToHubSelectorSprite;
				case CommandType.debugRefresh:
					return instance.debugRefreshSprite;
				// playPause and play share the play sprite; only pause has its own sprite.
				case CommandType.playPause:
				case CommandType.play:
					return instance.defaultPlaySprite;
				case CommandType.pause:
					return instance.defaultPauseSprite;
				// Any other command type gets no sprite.
				default:
					return null;
			}
		}

		public static AudioClip GetSoundEffect(string key) {
			if(instance == null) {
				return null;
			}
			// The key is not used, so every key yields the same default clip.
			return instance.defaultSound;
		}
	}
}
