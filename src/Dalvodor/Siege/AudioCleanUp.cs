using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace Dalvodor.Siege
{
	/// <summary>
	/// The audio sources of one object: the looping source a unit's visualizer plays on, whether
	/// its death sound must outlive the object, and a crossfade between two looping clips.
	/// </summary>
	public class AudioCleanUp : MonoBehaviour
	{
		public AudioSource activeSource;

		public AudioSource loopingSource;

		public bool shouldIgnoreDestruction;

		public float crossfadeDuration = 1f;

		public float crossfadeVolume = 1f;

		private AudioSource fadingSource;

		private Coroutine fade;

		/// <summary>
		/// Starts the clip on the idle source and fades it in while the playing one fades out;
		/// activeSource is the new one from this call on.
		/// </summary>
		public void Crossfade(AudioClip clip, AudioMixerGroup mixerGroup)
		{
			if (fadingSource == null)
			{
				fadingSource = gameObject.AddComponent<AudioSource>();
				fadingSource.playOnAwake = false;
			}
			AudioSource previous = activeSource;
			activeSource = fadingSource;
			fadingSource = previous;
			activeSource.clip = clip;
			activeSource.outputAudioMixerGroup = mixerGroup;
			activeSource.loop = true;
			activeSource.volume = 0f;
			activeSource.Play();
			if (fade != null)
			{
				StopCoroutine(fade);
			}
			fade = StartCoroutine(Fade(activeSource, fadingSource));
		}

		private IEnumerator Fade(AudioSource fadeIn, AudioSource fadeOut)
		{
			float startOut = fadeOut.volume;
			for (float t = 0f; t < crossfadeDuration; t += Time.deltaTime)
			{
				float progress = t / crossfadeDuration;
				fadeIn.volume = progress * crossfadeVolume;
				fadeOut.volume = (1f - progress) * startOut;
				yield return null;
			}
			fadeIn.volume = crossfadeVolume;
			fadeOut.volume = 0f;
			fadeOut.Stop();
			fade = null;
		}
	}
}
