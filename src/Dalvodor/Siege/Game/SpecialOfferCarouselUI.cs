using System.Collections;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A strip of special offers (one SpecialOfferUI per offer track) that slides in and out as a
	/// whole. It keeps its offers in step with the player: a new player from the server rebuilds
	/// them once no purchase or reward animation holds them, and every frame runs their timers.
	/// </summary>
	public class SpecialOfferCarouselUI : MonoBehaviour
	{
		public GameObject specialOfferContainer;
		public HorizontalLayoutGroup soContainerLayout;
		public CanvasGroup containerCanvas;
		public RectTransform scrollContent;
		public SpecialOfferUI[] specialOffers;
		public float animationSeconds = 0.3f;

		public bool specialOfferUpdatePending;
		public bool specialOfferHiding;
		public bool specialOfferPurchasePending;
		public bool specialOfferRewardAnimating;
		public bool specialOfferAnimating;
		public bool specialOfferShowing;
		public bool showSpecialOfferPending;
		public bool shownOnce;

		private Player seenPlayer;

		private Tweener fade;

		private void Update()
		{
			GameMaster gm = GameMaster.instance;
			if (gm == null || gm.pmc == null || gm.pmc.player == null || gm.pmc.mainMenu == null)
			{
				return;
			}
			if (gm.pmc.player != seenPlayer && !specialOfferPurchasePending && !specialOfferRewardAnimating)
			{
				seenPlayer = gm.pmc.player;
				foreach (SpecialOfferUI offer in specialOffers)
				{
					offer.UpdateSpecialOffer();
				}
			}
			// The deferred rebuild is the whole strip's: each offer gets it, not only the first to
			// look, and it stays pending while any offer still has to wait.
			bool updatePending = specialOfferUpdatePending, stillPending = false;
			foreach (SpecialOfferUI offer in specialOffers)
			{
				specialOfferUpdatePending = updatePending;
				offer.UIUpdate();
				stillPending |= specialOfferUpdatePending;
			}
			specialOfferUpdatePending = stillPending;
			MainMenuUI mainMenu = gm.pmc.mainMenu;
			// A show that had to wait runs once the menu rests on the home page.
			if (showSpecialOfferPending && mainMenu.currentTierPage == MainMenuUI.MainMenuTiers.HOME && !mainMenu.changingPages
				&& !specialOfferHiding && !specialOfferAnimating && !specialOfferShowing)
			{
				ShowSpecialOffer();
			}
		}

		public void ShowSpecialOffer()
		{
			showSpecialOfferPending = false;
			shownOnce = true;
			specialOfferHiding = false;
			specialOfferAnimating = true;
			specialOfferContainer.SetActive(true);
			UpdateScrollSize();
			Fade(1f, delegate
			{
				specialOfferAnimating = false;
				specialOfferShowing = true;
			});
		}

		/// <summary>
		/// Slides the strip out. Closing the launch offer lets a GoStore offer's waiting jump to
		/// the shop go ahead.
		/// </summary>
		public void DisableSpecialOffer()
		{
			showSpecialOfferPending = false;
			specialOfferAnimating = false;
			specialOfferHiding = true;
			Fade(0f, delegate
			{
				specialOfferContainer.SetActive(false);
				specialOfferHiding = false;
				specialOfferShowing = false;
			});
			MainMenuUI mainMenu = GameMaster.instance.pmc.mainMenu;
			if (this == mainMenu.launchCarousel && mainMenu.shopScrollPending)
			{
				mainMenu.shopScrollPending = false;
				mainMenu.ScrollToShopPage();
			}
		}

		/// <summary>
		/// Sizes the strip to the offers shown. The layout group runs for one frame to place them
		/// and is then switched off again; offers wait while it is on.
		/// </summary>
		public void UpdateScrollSize()
		{
			float width = 0f;
			int shown = 0;
			foreach (SpecialOfferUI offer in specialOffers)
			{
				if (offer.gameObject.activeSelf)
				{
					width += offer.GetComponent<RectTransform>().sizeDelta.x;
					shown++;
				}
			}
			if (shown > 1)
			{
				width += soContainerLayout.spacing * (shown - 1);
			}
			scrollContent.sizeDelta = new Vector2(width, scrollContent.sizeDelta.y);
			soContainerLayout.enabled = true;
			StartCoroutine(EndLayout());
		}

		private IEnumerator EndLayout()
		{
			yield return null;
			soContainerLayout.enabled = false;
		}

		private void Fade(float alpha, TweenCallback done)
		{
			if (fade != null)
			{
				fade.Kill();
			}
			fade = containerCanvas.DOFade(alpha, animationSeconds).OnComplete(done);
		}
	}
}
