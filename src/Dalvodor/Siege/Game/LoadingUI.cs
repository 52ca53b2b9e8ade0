using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The loading screen over a battle's start: it is up while its disabler (which blocks the
	/// menu's input) is active, then shows the kingdoms' load progress and the gates that close
	/// over it before the battle shows.
	/// </summary>
	public class LoadingUI : MonoBehaviour
	{
		public static LoadingUI instance;

		public Behaviour disablerObject;
		public GameObject loadingScreen;
		public Slider loadBar;
		public GameObject gates;
		public float gateClosingSeconds = 1f;
		/// <summary>
		/// Set once the gates have closed.
		/// </summary>
		public bool loadingDelayFinished;

		void Awake()
		{
			instance = this;
			loadingScreen.SetActive(false);
		}

		public void CloseUI()
		{
			disablerObject.gameObject.SetActive(false);
		}

		public void ShowLoadPercent(float percent)
		{
			loadingScreen.SetActive(true);
			loadBar.value = percent;
		}

		public void StartGateClosingAnimation()
		{
			loadingDelayFinished = false;
			StartCoroutine(CloseGates());
		}

		IEnumerator CloseGates()
		{
			gates.SetActive(true);
			yield return new WaitForSecondsRealtime(gateClosingSeconds);
			loadingDelayFinished = true;
		}

		/// <summary>
		/// The gates closed at once, without their animation.
		/// </summary>
		public void EndGameGatesClosing()
		{
			StopAllCoroutines();
			gates.SetActive(true);
			loadingDelayFinished = true;
		}

		/// <summary>
		/// Everything is loaded: the screen goes and the battle shows.
		/// </summary>
		public void DoneInitialLoad()
		{
			loadingScreen.SetActive(false);
			gates.SetActive(false);
		}
	}
}
