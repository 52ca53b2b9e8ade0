// Stand-in for Unity's audio: AudioSource records what was asked (clip, volume, pitch, playing
// for the clip's length unless looping) and plays no sound; AudioMixerGroup is a named asset.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		[System.NonSerialized] bool playing;
		[System.NonSerialized] float playStartTime;
		float volumeValue = 1f;

		public AudioClip clip { get; set; }
		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public AudioClip lastOneShot { get; private set; }

		// Sound runs in real time at its pitch; a clip ends after its length unless it loops.
		public bool isPlaying {
			get {
				if (!playing || clip == null) return false;
				if (loop) return true;
				float speed = Mathf.Abs(pitch);
				return speed > 0f && (Time.unscaledTime - playStartTime) * speed < clip.length;
			}
		}
		public float time { get { return isPlaying ? (Time.unscaledTime - playStartTime) * Mathf.Abs(pitch) : 0f; } }

		internal override void OnObjectActivated() { if (playOnAwake && enabled && clip != null) Play(); }

		public void Play() { playing = true; playStartTime = Time.unscaledTime; }
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
		public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
