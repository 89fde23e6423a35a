using UnityEngine;
using GalvaRio;

/// <summary>
/// Sound effect manager.
/// Explosion and push sound.
/// </summary>
public class SoundEffectManager : MonoBehaviour {


	/// <summary>
	/// The SoundEffectManager instance.
	/// </summary>
	static SoundEffectManager instance;

	/// <summary>
	/// The audio source.
	/// </summary>
	AudioSource audioSource;

	// Use this for initialization
	void Awake () {

		// The first instance survives scene loads; any later copy destroys itself and returns
		// before taking an AudioSource, so only the kept instance holds one.
		if (instance == null)
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
		else if (instance != this)
		{
			Destroy (gameObject);
			return;
		}

		audioSource = GetComponent<AudioSource> ();
	}
	
	// Use this for initialization
	void Start () {
	
	}
    /// <summary>
    /// Plaies the clip at pos.
    /// </summary>
    /// <param name="clip">Clip.</param>
    /// <param name="worldPos">World position.</param>
	public static void PlayClipAtPos(AudioClip clip, Vector3 worldPos)
	{
		if (instance == null || instance.audioSource == null)
		{
			return ;
		}
		// Does nothing unless a kept instance with an AudioSource exists; the clip then plays on a
		// temporary source at worldPos, not on audioSource.
		AudioSource.PlayClipAtPoint (clip, worldPos);
	}
	/// <summary>
	/// Update is called every frame.
	/// </summary>
	void Update () {
	}


}
