/*
 * A single sound-effect player that persists across scenes; the first instance survives and later
 * copies destroy themselves. Each named Play method stores its clip in currentSound and calls the
 * private Play, which reloads the saved volume and plays on the one AudioSource. A new effect
 * therefore cuts off the previous one. Only the silver reward sound uses PlayOneShot, which can
 * overlap, and it can repeat until StopSilverSound.
 */
using UnityEngine;

public class GameSound : MonoBehaviour {

	public AudioClip buttonSoundClip;
	public AudioClip cardDetailClip;
	public AudioClip tabSoundClip;
	public AudioClip silverRewardClip;
	public AudioClip revealCardClip;
	public AudioClip placeCardClip;
	public AudioClip burningClip;
	public AudioClip newQuestClip;
	public AudioClip match3AttackClip;
	public AudioClip match3FinalAttackClip;

	private AudioSource audioSource;
	AudioClip currentSound;

	private static GameSound instance = null;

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
		DontDestroyOnLoad(gameObject);
	}

	void OnLevelWasLoaded(int level) {
		// Looping is cleared on every scene load so a looped effect does not carry into the next
		// scene.
		audio.loop = false;
		GetSavedVolume();
	}

	private void GetSavedVolume(){
		if(PlayerPrefs.HasKey("soundSaved")){
			audio.volume = PlayerPrefs.GetFloat("soundSaved");
		} else {
			audio.volume = 1.0f;
		}
	}

	public void Loop(bool yes){
		audioSource.loop = yes;
	}

	public void Stop(){
		// Also clears looping so a later Play does not repeat.
		Loop(false);
		audioSource.Stop();
	}

	void Play(){
		GetSavedVolume();
		audioSource.clip = currentSound;
		audioSource.Play();
	}

	public void Play(string fileName){
		GetSavedVolume();
		// fileName is a Resources path, loaded again on every call.
		currentSound = Resources.Load<AudioClip>(fileName);
		audioSource.clip = currentSound;
		audioSource.Play();
	}

	public void PlayTabSound(){
		currentSound = tabSoundClip;
		Play();
	}

	public void PlayButtonSound(){
		currentSound = buttonSoundClip;
		Play();
	}

	public void PlayCardDetailSound(){
		currentSound = cardDetailClip;
		Play();
	}

	public void PlayBurningSound(){
		currentSound = burningClip;
		Play();
	}

	public void PlaySilverRewardSound(bool repeatable){
		if(repeatable){
			// Repeats every 0.1 seconds until StopSilverSound is called.
			InvokeRepeating("PlaySilverSound", 0.1f, 0.1f);
		} else {
			PlaySilverSound();
		}
	}

	public void PlaySilverSound(){
		audioSource.PlayOneShot(silverRewardClip);
	}

	public void StopSilverSound(){
		// With no arguments this cancels every pending Invoke on this component, not only the
		// silver repeat.
		CancelInvoke();
	}

	public void PlayCardRewardSound(){
		currentSound = revealCardClip;
		Play();
	}

	public void PlayPlaceCardSound(){
		currentSound = placeCardClip;
		Play();
	}

	public void PlaySoundOnPress(AudioClip _sound){
		currentSound = _sound;
		Play();
	}

	public void PlaySound(AudioClip _sound){
		currentSound = _sound;
		Play();
	}

	public void PlayNewQuestSound(){
		currentSound = newQuestClip;
		Play();
	}

	public void PlayMatch3Attack(){
		currentSound = match3AttackClip;
		Play();
	}
	public void PlayMatch3FinalAttack(){
		currentSound = match3FinalAttackClip;
		Play();
	}

}
