// Stand-in for Unity's AudioSource: holds its settings and whether it plays (until its clip's length has passed, unless it loops); no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, mute;
		public float volume = 1;
		bool playing;
		double end;
		public bool isPlaying => playing && (loop || Time.now < end);

		public void Play() => PlayOneShot(clip);
		public void PlayOneShot(AudioClip clip)
		{
			playing = true;
			end = Time.now + (clip ? clip.length : 0);
		}
		public void Stop() => playing = false;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) { }
	}
}
