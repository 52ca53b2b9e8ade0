using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The paged home menu: the header with the player's gold and gems, floating toasts, and the
	/// sub-screens the server replies open.
	/// </summary>
	public class MainMenuUI : MonoBehaviour
	{
		public ChestPopupUI chestPopupUI;
		public CardInfoPanelUI infoPanel;
		public UnlockChestPopupUI unlockChestPopup;
		public PlayerProfileUI playerProfileUI;
		public ClanScreenUI clanScreen;
		public ChallengesUI challengeUI;
		public RuneSelectionUI runeSelectionUI;
		public BattleScreenUI battleScreen;
		public VictoryRewardUI victoryRewardUI;

		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemText;
		public TextMeshProUGUI floatingText;
		public float floatingTextSeconds = 2f;

		public bool cardLevelUpPending;
		public bool levelUpPending;
		public int prevXP;

		/// <summary>The menu's pages, left to right in this order, in one horizontal scroll.</summary>
		public enum MainMenuTiers
		{
			SHOP,
			HOME
		}

		public ShopUI Shop;
		public SpecialOfferCarouselUI launchCarousel;
		public HeaderStatAnimationUI headerStatAnimation;
		public ScrollRect pageScroll;
		public float pageChangeSeconds = 0.3f;
		/// <summary>Marks the shop tab while a special offer asks for it (PromoMode.Tab).</summary>
		public GameObject shopTabOfferBadge;

		public MainMenuTiers currentTierPage = MainMenuTiers.HOME;
		public bool changingPages;
		/// <summary>Set while a drag on a vertical list must not turn the pages.</summary>
		public bool mainMenuHorizontalLocked;
		/// <summary>A GoStore offer's jump to the shop, waiting for the launch offer to close.</summary>
		public bool shopScrollPending;
		/// <summary>The shop scrolls down to its deals once it is the page shown.</summary>
		public bool scrollToDeals;

		Coroutine floatingTextRoutine;
		Tweener pageTween;
		readonly HashSet<int> scrollLocks = new HashSet<int>();
		readonly HashSet<string> specialOfferTracks = new HashSet<string>();

		void Start()
		{
			// The rune screens start closed; a menu button or a clan feed's rune row opens them.
			runeSelectionUI.Hide();
		}

		void Update()
		{
			pageScroll.horizontal = scrollLocks.Count == 0 && !mainMenuHorizontalLocked;
			if (scrollToDeals && currentTierPage == MainMenuTiers.SHOP && !changingPages)
			{
				scrollToDeals = false;
				Shop.shopScroll.verticalNormalizedPosition = Shop.dealsScrollPosition;
			}
		}

		/// <summary>
		/// Locks the page scroll while any holder (told apart by lockId) keeps its lock.
		/// </summary>
		public void SetScrollLock(bool locked, int lockId)
		{
			if (locked)
			{
				scrollLocks.Add(lockId);
			}
			else
			{
				scrollLocks.Remove(lockId);
			}
		}

		public void ScrollToShopPage(bool animate = true)
		{
			currentTierPage = MainMenuTiers.SHOP;
			if (pageTween != null)
			{
				pageTween.Kill();
				pageTween = null;
			}
			float target = (float)currentTierPage / (Enum.GetValues(typeof(MainMenuTiers)).Length - 1);
			if (!animate)
			{
				pageScroll.horizontalNormalizedPosition = target;
				changingPages = false;
				return;
			}
			changingPages = true;
			pageTween = DOTween.To(() => pageScroll.horizontalNormalizedPosition, x => pageScroll.horizontalNormalizedPosition = x, target, pageChangeSeconds).OnComplete(delegate
			{
				changingPages = false;
			});
		}

		public void SetHasSpecialOffer(bool hasOffer, string trackId)
		{
			if (hasOffer)
			{
				specialOfferTracks.Add(trackId);
			}
			else
			{
				specialOfferTracks.Remove(trackId);
			}
			shopTabOfferBadge.SetActive(specialOfferTracks.Count > 0);
		}

		/// <summary>
		/// Counts awarded gold and gems into the header from where they came from (world positions)
		/// and toasts experience and dust, then calls onDone. Reads the player's totals before the
		/// reply's player replaces them, so the count starts from the old totals.
		/// </summary>
		public void AddHeaderStats(int gold, int gems, int experience, int dust, Vector3 goldOrigin, Vector3 gemOrigin, Vector3 experienceOrigin, Vector3 dustOrigin, Action onDone)
		{
			Dalvodor.Siege.SharedDataDefinitions.PlayerProgress progress = GameMaster.instance.pmc.player.PlayerProgress;
			bool counting = gold > 0 || gems > 0;
			if (gold > 0)
			{
				headerStatAnimation.AnimateGoldAmount(gold, progress.Gold, goldOrigin);
			}
			if (gems > 0)
			{
				headerStatAnimation.AnimateGemAmount(gems, progress.Gems, gemOrigin);
			}
			List<string> toasts = new List<string>();
			if (experience > 0)
			{
				toasts.Add(string.Format(ScriptLocalization.Get("ExperienceAwarded"), experience));
			}
			if (dust > 0)
			{
				toasts.Add(string.Format(ScriptLocalization.Get("DustAwarded"), dust));
			}
			if (toasts.Count > 0)
			{
				ShowFloatingText(string.Join("  ", toasts));
			}
			StartCoroutine(AfterHeaderStats(counting ? headerStatAnimation.countSeconds : 0f, onDone));
		}

		IEnumerator AfterHeaderStats(float seconds, Action onDone)
		{
			yield return new WaitForSeconds(seconds);
			if (onDone != null)
			{
				onDone();
			}
		}

		public void RefreshGold()
		{
			goldText.text = GameMaster.instance.pmc.player.PlayerProgress.Gold.ToString();
		}

		public void RefreshGems()
		{
			gemText.text = GameMaster.instance.pmc.player.PlayerProgress.Gems.ToString();
		}

		public void ShowFloatingText(string text)
		{
			ShowFloatingText(text, Color.white);
		}

		/// <summary>
		/// A toast over the menu that hides itself after a while.
		/// </summary>
		public void ShowFloatingText(string text, Color color)
		{
			floatingText.text = text;
			floatingText.color = color;
			floatingText.gameObject.SetActive(true);
			if (floatingTextRoutine != null)
			{
				StopCoroutine(floatingTextRoutine);
			}
			floatingTextRoutine = StartCoroutine(HideFloatingText());
		}

		IEnumerator HideFloatingText()
		{
			yield return new WaitForSeconds(floatingTextSeconds);
			floatingText.gameObject.SetActive(false);
		}
	}
}
