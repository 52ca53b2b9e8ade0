using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The banner that tells the player the server is not answering.
	/// </summary>
	public class NetworkIssueDisplay : MonoBehaviour
	{
		public static NetworkIssueDisplay instance;

		public GameObject issueDisplay;

		void Awake()
		{
			instance = this;
			issueDisplay.SetActive(false);
		}

		public void ShowIssueDisplay()
		{
			issueDisplay.SetActive(true);
		}

		public void HideIssueDisplay()
		{
			issueDisplay.SetActive(false);
		}
	}
}
