using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Pulses its object's scale to draw the eye (e.g. an award ready to collect) until Reset.
	/// </summary>
	public class UIScaler : MonoBehaviour
	{
		public float pulseScale = 1.1f;
		public float pulseSeconds = 1f;

		bool playing;
		float startTime;

		public void Play()
		{
			if (!playing)
			{
				playing = true;
				startTime = Time.unscaledTime;
			}
		}

		public void Reset()
		{
			playing = false;
			transform.localScale = Vector3.one;
		}

		void Update()
		{
			if (playing)
			{
				float phase = (Time.unscaledTime - startTime) / pulseSeconds * 2f * Mathf.PI;
				transform.localScale = Vector3.one * Mathf.Lerp(1f, pulseScale, 0.5f - 0.5f * Mathf.Cos(phase));
			}
		}
	}
}
