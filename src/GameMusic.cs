/*
 * Keeps one music player alive across scenes: the first instance survives, and later copies
 * destroy themselves. It starts on the main title clip. Once that stops, and no clip change
 * happened in the last five seconds, Update switches to the looping newMusic clip. StartMusic
 * swaps clips by enum, indexing audioClips with the enum's integer value. It starts playback half
 * a second later through PlayMusic, which also republishes the source as Values.music.
 */
using UnityEngine;

public class GameMusic : MonoBehaviour {

	public AudioClip[] audioClips;
	public static Values.musicNames currentClip;
	private AudioSource audioSource;
	private float autoPlaywaitTimer = 0.0f;

	private static GameMusic instance = null;

	void Awake(){
		if (instance != null && instance != this)
		{
            Destroy(gameObject);
			return;
		} else {
			instance = this;
		}
		audioSource = GetComponent<AudioSource>();
		GetSavedVolume();
		currentClip = Values.musicNames.mainTitle;
		audioSource.clip = audioClips[(int)currentClip];
		
		Values.music = audio;
		Values.music.Play();
		DontDestroyOnLoad(gameObject);
	}

	void Update(){
		if(currentClip == Values.musicNames.mainTitle){
			// The five seconds set by StartMusic cover the 0.5 second delayed start, when
			// isPlaying is still false and the clip would otherwise be replaced at once.
			if(autoPlaywaitTimer > 0.0f){
				autoPlaywaitTimer -= Time.deltaTime;
			}
			if(!audioSource.isPlaying && autoPlaywaitTimer <= 0.0f){
				currentClip = Values.musicNames.newMusic;
				audioSource.loop = true;
				audioSource.clip = audioClips[(int)currentClip];
				Invoke("PlayMusic", 0.5f);
			}
		}
	}

	void OnLevelWasLoaded(int level) {
		GetSavedVolume();
	}

	private void GetSavedVolume(){
		if(PlayerPrefs.HasKey("musicSaved")){
			audio.volume = PlayerPrefs.GetFloat("musicSaved");
		} else {
			audio.volume = 1.0f;
		}
	}

	public void StartMusic(Values.musicNames _musicName){
		if(audioSource == null){
			audioSource = audio;
		}
		GetSavedVolume();

		// Asking for the clip that is already current does nothing, so it is not restarted.
		if(_musicName != currentClip){
			autoPlaywaitTimer = 5.0f;
			if(_musicName == Values.musicNames.newMusic){
				audioSource.loop = true;
			} else {
				audioSource.loop = false;
			}
			audioSource.clip = audioClips[(int)_musicName];
			Invoke("PlayMusic", 0.5f);
			currentClip = _musicName;
		}
	}

	public void PlayMusic(){
		audioSource.mute = false;
		Values.music = audio;
		Values.music.Play();
	}
}
