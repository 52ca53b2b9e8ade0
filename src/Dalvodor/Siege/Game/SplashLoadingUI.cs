using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The loading screen shown while the game starts and logs in.
	/// </summary>
	public class SplashLoadingUI : MonoBehaviour
	{
		public static SplashLoadingUI instance;

		public Slider progressBar;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// The note only goes to the log; the player sees the bar.
		/// </summary>
		public void ShowInitialLoad(float progress, string note)
		{
			gameObject.SetActive(progress < 1f);
			progressBar.value = progress;
			Debug.Log("Loading " + (int)(progress * 100) + "%: " + note);
		}
	}
}
