using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege
{
	/// <summary>
	/// Plays the interface and card sounds at the player's effects volume. Named sounds come from
	/// the clips that AddClipsToAudioManager components hand in.
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		public static AudioManager instance;

		public AudioSource uiSource;

		public float sfxVolume = 1f;

		private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

		private void Awake()
		{
			instance = this;
		}

		public void AddClipsToDictionary(AudioIndex[] newClips)
		{
			foreach (AudioIndex audioIndex in newClips)
			{
				clips[audioIndex.name] = audioIndex.clip;
			}
		}

		public void PlayUISound(AudioClip clip, float volume = 1f)
		{
			if (clip != null)
			{
				uiSource.PlayOneShot(clip, volume * sfxVolume);
			}
		}

		public void PlayUISound(string clipName, float volume = 1f)
		{
			PlayUISound(FindClip(clipName), volume);
		}

		/// <summary>
		/// With interrupt the sound replaces the one playing on the interface source instead of
		/// layering over it, so fast repeats (a counting total) do not pile up.
		/// </summary>
		public void PlayUISound(string clipName, bool interrupt)
		{
			AudioClip clip = FindClip(clipName);
			if (!interrupt || clip == null)
			{
				PlayUISound(clip);
				return;
			}
			uiSource.Stop();
			uiSource.clip = clip;
			uiSource.volume = sfxVolume;
			uiSource.Play();
		}

		public void Play3DAudio(AudioSource source, AudioClip clip)
		{
			if (clip != null)
			{
				source.PlayOneShot(clip, sfxVolume);
			}
		}

		public void PlayCardAudio(AudioClip clip)
		{
			PlayUISound(clip);
		}

		public void PlayCardAudio(string clipName)
		{
			PlayUISound(clipName);
		}

		private AudioClip FindClip(string clipName)
		{
			AudioClip clip;
			if (string.IsNullOrEmpty(clipName) || !clips.TryGetValue(clipName, out clip))
			{
				Debug.LogWarning("AudioManager: no clip named " + clipName);
				return null;
			}
			return clip;
		}
	}

	/// <summary>A named clip, as listed in the inspector of AddClipsToAudioManager.</summary>
	[Serializable]
	public class AudioIndex
	{
		public string name;

		public AudioClip clip;
	}
}
