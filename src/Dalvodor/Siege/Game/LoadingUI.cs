using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The loading screen shown while a battle is being joined. It is up while its disabler
	/// (which blocks the menu's input) is active.
	/// </summary>
	public class LoadingUI : MonoBehaviour
	{
		public static LoadingUI instance;

		public Behaviour disablerObject;

		void Awake()
		{
			instance = this;
		}

		public void CloseUI()
		{
			disablerObject.gameObject.SetActive(false);
		}
	}
}
