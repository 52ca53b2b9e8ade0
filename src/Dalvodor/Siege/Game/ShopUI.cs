using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The store page of the main menu: the gold and gem packages and the colours its prices use.
	/// </summary>
	public class ShopUI : MonoBehaviour
	{
		public static ShopUI instance;

		/// <summary>
		/// The last offer whose GoStore promotion jumped to the shop, so each offer does it once.
		/// </summary>
		public static string GoStoreLastOffer;

		public Color canAffordColor = Color.white;
		public Color cantAffordColor = Color.red;
		public Color normalDealColor = Color.white;
		public Color freeDealColor = Color.green;

		/// <summary>The shop page's vertical scroll, and where in it the daily deals sit.</summary>
		public ScrollRect shopScroll;
		public float dealsScrollPosition = 1f;

		/// <summary>
		/// One entry per gold package, in GoldStoreItemId order starting at the first package.
		/// </summary>
		public ShopGoldItemUI[] goldUIItems = new ShopGoldItemUI[0];
		/// <summary>
		/// One entry per gem package, indexed by GemId.
		/// </summary>
		public ShopGemItemUI[] gemUIItems = new ShopGemItemUI[0];

		void Awake()
		{
			instance = this;
		}
	}

	public class ShopGoldItemUI : MonoBehaviour
	{
		public Image goldImage;
	}

	public class ShopGemItemUI : MonoBehaviour
	{
		public Image gemImage;
	}
}
