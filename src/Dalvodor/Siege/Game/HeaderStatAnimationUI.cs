using System.Collections;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Counts the header's gold or gem total up from the old total when a purchase lands, starting
	/// from the store item that was bought.
	/// </summary>
	public class HeaderStatAnimationUI : MonoBehaviour
	{
		public static HeaderStatAnimationUI instance;

		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemText;
		public float countSeconds = 1f;

		public int playerGoldAmount;
		public int playerOldGoldTotal;
		public int playerGemAmount;
		public int playerOldGemTotal;
		public Vector3 goldButtonOrigin;
		public Vector3 gemButtonOrigin;

		void Awake()
		{
			instance = this;
		}

		public void AnimateGoldAmount(int amount, int oldTotal, Vector3 origin)
		{
			goldButtonOrigin = origin;
			StartCoroutine(CountUp(goldText, oldTotal, () => GameMaster.instance.pmc.player.PlayerProgress.Gold));
		}

		public void AnimateGemAmount(int amount, int oldTotal, Vector3 origin)
		{
			gemButtonOrigin = origin;
			StartCoroutine(CountUp(gemText, oldTotal, () => GameMaster.instance.pmc.player.PlayerProgress.Gems));
		}

		/// <summary>
		/// Ends on the total the player holds once the reply's player is in, which is not the old
		/// total plus the award when the purchase also spent some.
		/// </summary>
		IEnumerator CountUp(TextMeshProUGUI text, int from, System.Func<int> to)
		{
			for (float t = 0f; t < countSeconds; t += Time.deltaTime)
			{
				text.text = Mathf.RoundToInt(Mathf.Lerp(from, to(), t / countSeconds)).ToString();
				yield return null;
			}
			text.text = to().ToString();
		}
	}
}
