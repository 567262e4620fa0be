// Stand-in for Unity's AudioSource: holds its settings and whether it plays; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, mute;
		public float volume = 1;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void PlayOneShot(AudioClip clip) => isPlaying = true;
		public void Stop() => isPlaying = false;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) { }
	}
}
