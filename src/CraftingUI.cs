/*
 * Runs a Unity popup for one card with three actions: spend dust and gold to craft copies, spend
 * universal cards of the card's rarity to craft copies, or salvage copies into dust.
 * InitializeCraftingUI must run first, because it loads the card's rules, picks a tab and sets the
 * slider limits. After that, the sliders and buttons update the labels through
 * UpdateTextWithSliderValues. Each action sends an AttemptCraftWebRequest and starts a DOTween
 * sequence at the same time. The result is shown only after both the sequence's OnComplete and
 * OnWebRequestSuccess have cleared their flags; whichever finishes second does the work in
 * FinishCraftingProcess or FinishSalvageProcess. The three actions share craftingSequence,
 * craftingPayload, currentDustQty and the dust-label bounce fields.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CraftingUI : MonoBehaviour
{
	public Image background;

	public Image backgroundFade;

	public PopupHandler disabler;

	public RectTransform foregroundContainer;

	public DeckBuildingCardUI topCornerCard;

	public DeckBuildingCardUI[] craftedCard;

	public DeckBuildingCardUI[] universalCard;

	public TextMeshProUGUI craftingTitle;

	public TextMeshProUGUI totalDust;

	public TextMeshProUGUI totalUniversal;

	public TextMeshProUGUI dustCostPer;

	public TextMeshProUGUI goldCostPer;

	public TextMeshProUGUI goldCost;

	public TextMeshProUGUI dustCost;

	public TextMeshProUGUI cardCraftCount;

	public TextMeshProUGUI cardSalvageCount;

	public TextMeshProUGUI dustQuantity;

	public TextMeshProUGUI dustPerCard;

	public TextMeshProUGUI universalTabText;

	public TextMeshProUGUI universalCardCost;

	public TextMeshProUGUI universalCardCraftCount;

	public RectTransform dustTabButton;

	public RectTransform universalTabButton;

	public RectTransform dustShadow;

	public RectTransform universalShadow;

	public RectTransform dustPage;

	public RectTransform universalPage;

	public RectTransform dustIcon;

	public Slider craftSlider;

	public Slider salvageSlider;

	public Slider universalSlider;

	public GameObject normalDustBG;

	public GameObject heroicDustBG;

	public GameObject normalCraftBG;

	public GameObject cappedCraftBG;

	public Color dustBGColor;

	public Color universalBGColor;

	public GameObject craftingProcessEffects;

	public UnityEngine.ParticleSystem craftWithDustEffect;

	public DG.Tweening.Ease dustCountdownEase;

	public float dustCraftDuration;

	public float dustCountPunchSize;

	public float dustCountPunchDuration;

	public DeckBuildingCardUI salvageCard;

	public Image salvageCardDissolveMask;

	public Image salvageCardDissolveColor;

	public ParticleSystem salvageDustEffect;

	public Vector2 salvageCardStartPos;

	public float salvageCardMoveDuration;

	public float salvageDrainDuration;

	public float salvageDustPunchScale;

	public float salvageDustPunchDuration;

	public float salvageDustShowDuration;

	public float salvageDustMoveDuration;

	public Vector2 salvageDustMovePos;

	public DG.Tweening.Ease salvageDustMoveEase;

	public Image salvageDustIcon;

	public TextMeshProUGUI salvageDustCount;

	public ParticleSystem salvageDustRewardEffect;

	public ParticleSystem salvageDustCollectEffect;

	public DeckBuildingCardUI universalAnimCard;

	public RectTransform universalAnimCardFlipRect;

	public Image universalAnimCardBorder;

	public Image universalAnimCardBorderInner;

	public Image universalAnimCardBack;

	public ParticleSystem universalChargeEffect;

	public ParticleSystem universalSubEffect;

	public ParticleSystem universalClouds;

	public Vector2 universalStartPos;

	public float universalStartScale;

	public float universalFadeInDuration;

	public float universalMoveDuration;

	public float universalPauseDuration;

	public float flipDuration;

	public int flipCount;

	public DG.Tweening.Ease flipEaseIn;

	public DG.Tweening.Ease flipEaseOut;

	public string dustDecreaseSound;

	public string dustIncreaseSound;

	/// <summary>
	/// The one animation for whichever craft, universal craft or salvage is running; every action
	/// press kills the earlier sequence before building its own.
	/// </summary>
	private Sequence craftingSequence;

	/// <summary>
	/// Cached in InitializeCraftingUI. The colour field below keeps the original alpha, which each
	/// press fades back up to from zero.
	/// </summary>
	private Image craftingProcessBG;

	private Color craftingProcessBGColor;

	/// <summary>
	/// Driven by DOTween.To during both the dust countdown and the salvage count-up; the OnUpdate
	/// handlers copy it into totalDust.
	/// </summary>
	private int currentDustQty;

	/// <summary>
	/// Together with dustQtyBouncing, this throttles the punch and sound. A new bounce starts only
	/// when no punch is running and the shown value differs from the value at the last bounce's
	/// end.
	/// </summary>
	private int previousBounceNumber;

	private bool dustQtyBouncing;

	/// <summary>
	/// Cleared when the animation completes, while craftingRequestPending below is cleared by the
	/// server reply. FinishCraftingProcess needs both false and a payload present.
	/// </summary>
	private bool craftingInProgress;

	private bool craftingRequestPending;

	/// <summary>
	/// Server reply kept until the matching finish method consumes it, which then sets it back to
	/// null.
	/// </summary>
	private CraftingPayload craftingPayload;

	private bool salvageInProgress;

	private bool salvageRequestPending;

	/// <summary>
	/// True while the dust reward plays after a salvage, so DisableUI keeps the popup open.
	/// </summary>
	private bool salvageRewardInProgress;

	private RectTransform salvageCardRect;

	/// <summary>
	/// Layout position captured at init. The salvage animation flies the card from
	/// salvageCardStartPos back to this point.
	/// </summary>
	private float salvageCardFinalXPos;

	private float salvageCardFinalYPos;

	public AnimationCurve salvageXAnimCurve;

	public AnimationCurve salvageYAnimCurve;

	/// <summary>
	/// Counter tweened from the number salvaged down to zero, so the card's label visibly drains.
	/// </summary>
	private int currentSalvageCardQty;

	private Sequence salvageRewardSequence;

	private int currentUniversalCardQty;

	private int cardId;

	private Rarity rarity;

	private Sequence openSequence;

	private CraftingRarityRule craftingRule;

	private MetaCardRule metaCardRule;

	private CardRule battleCardRule;

	/// <summary>
	/// Makes the first arrival at the craft cap silent. UpdateCraftSlider shows the message only
	/// when this is already true, then sets it. It is reset by init and by each craft press.
	/// </summary>
	private bool showCraftCapMessage;

	public void InitializeCraftingUI(Dalvodor.Siege.SharedDataDefinitions.Card card)
	{
		showCraftCapMessage = false;
		cardId = card.CardId;
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		metaCardRule = metaRuleset.GetCardRule(cardId);
		battleCardRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
		rarity = metaCardRule.Rarity;
		if (metaCardRule != null)
		{
			// The open animation runs only when the popup is not already displayed, so
			// re-initializing an open popup just swaps its contents.
			if (!disabler.IsDisplayed)
			{
				if (openSequence != null)
				{
					// Kill(false) stops the old tween where it is, without jumping to its end
					// state.
					openSequence.Kill(false);
					openSequence = null;
				}
				openSequence = DOTween.Sequence();
				Color color = backgroundFade.color;
				color.a = 0f;
				backgroundFade.color = color;
				Tweener fadeIn = backgroundFade.DOFade(0.75f, 0.5f).SetEase(Ease.OutQuint);
				openSequence.Append(fadeIn);
				// Starts at 0.7 scale and grows to 1 with an OutBack overshoot. It is joined so it
				// plays alongside the 0.5 s fade to 0.75 alpha.
				foregroundContainer.localScale = Vector3.one * 0.7f;
				Tweener scaleIn = foregroundContainer.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
				openSequence.Join(scaleIn);
				openSequence.Play();
			}
			string cardName = Names.CardNames[cardId];
			string localizedName = ScriptLocalization.Get(cardName + "_Name");
			craftingTitle.text = string.Format(ScriptLocalization.Get("CardCraftingTitle"), localizedName);
			universalTabText.text = ScriptLocalization.Get("UniversalRarity");
			// The rarity rules array is indexed by the integer value of the Rarity enum.
			craftingRule = metaRuleset.CraftingRules.craftingRarityRules[(int)rarity];
			dustCostPer.text = craftingRule.DustToCraft.ToString("N0");
			goldCostPer.text = craftingRule.GoldToCraft.ToString("N0");
			// Per-copy salvage yield shown as a range, e.g. 5 and 10 become "5-10".
			dustPerCard.text = craftingRule.MinDustFromSalvage.ToString("N0") + "-" + craftingRule.MaxDustFromSalvage.ToString("N0");
			// Heroic cards open on the universal tab; every other rarity opens on the dust tab.
			if (rarity == Rarity.Heroic)
			{
				OnUniversalTabPress();
			}
			else
			{
				OnDustTabPress();
			}
			craftingProcessBG = craftingProcessEffects.GetComponent<Image>();
			craftingProcessBGColor = craftingProcessBG.color;
			craftingProcessEffects.SetActive(false);
			SpriteManager.instance.SetCardArt(cardId, salvageCard.icon, salvageCard.border, salvageCard.titanBorder);
			salvageCardRect = salvageCard.GetComponent<RectTransform>();
			// Remember where the salvage card sits in the layout before it is hidden;
			// OnSalvagePress animates it back to this point.
			salvageCardFinalXPos = salvageCardRect.anchoredPosition.x;
			salvageCardFinalYPos = salvageCardRect.anchoredPosition.y;
			salvageCard.gameObject.SetActive(false);
			salvageDustIcon.gameObject.SetActive(false);
			universalAnimCard.gameObject.SetActive(false);
			RefreshUI();
			// The sliders are zeroed after RefreshUI has set their maximum values, so each popup
			// starts with no count selected.
			salvageSlider.value = 0f;
			craftSlider.value = 0f;
			universalSlider.value = 0f;
			disabler.Show();
		}
	}

	/// <summary>
	/// The craft maximum is the smallest of three limits: copies the dust can buy, copies the gold
	/// can buy, and the per-card cap. Integer division floors, e.g. 250 dust at 100 gives 2, 1000
	/// gold at 300 gives 3, and a cap of 5 gives a maximum of 2. A cap of 0 swaps in the capped
	/// background.
	/// </summary>
	public void UpdateSliderLimits()
	{
		normalCraftBG.SetActive(true);
		cappedCraftBG.SetActive(false);
		int craftableWithDust = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust / craftingRule.DustToCraft;
		int craftableWithGold = GameMaster.instance.pmc.player.PlayerProgress.Gold / craftingRule.GoldToCraft;
		int maximumCraftableCardCount = GameMaster.instance.pmc.player.GetMaximumCraftableCardCount(GameMaster.instance.MetaRuleset, cardId);
		if (maximumCraftableCardCount == 0)
		{
			normalCraftBG.SetActive(false);
			cappedCraftBG.SetActive(true);
		}
		craftSlider.maxValue = Mathf.Min(Mathf.Min(craftableWithGold, craftableWithDust), maximumCraftableCardCount);
		// Salvage is limited to the copies owned; universal crafting is limited to the universal
		// cards held for this rarity.
		salvageSlider.maxValue = GameMaster.instance.pmc.player.GetCardById(cardId, false).Quantity;
		universalSlider.maxValue = GameMaster.instance.pmc.player.GetUniversalCardCount(rarity);
	}

	public void UpdateCraftSlider()
	{
		int maximumCraftableCardCount = GameMaster.instance.pmc.player.GetMaximumCraftableCardCount(GameMaster.instance.MetaRuleset, cardId);
		// RoundToInt compares the float slider value to the integer cap. The non-zero test keeps a
		// cap of 0 from ever triggering the message.
		if (Mathf.RoundToInt(craftSlider.value) == maximumCraftableCardCount && Mathf.RoundToInt(craftSlider.value) != 0)
		{
			if (showCraftCapMessage)
			{
				GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("CraftCap"));
			}
			showCraftCapMessage = true;
		}
		UpdateTextWithSliderValues();
	}

	public void UpdateUniversalSlider()
	{
		UpdateTextWithSliderValues();
	}

	public void UpdateSalvageSlider()
	{
		UpdateTextWithSliderValues();
	}

	/// <summary>
	/// Recomputes the labels of all three pages from the current slider values, whichever tab is
	/// visible. For example, 3 copies at 100 dust and 50 gold show 300 and 150. Salvaging 4 copies
	/// at 5-10 each shows "20-40". The universal cost equals the count, one universal card per
	/// copy.
	/// </summary>
	public void UpdateTextWithSliderValues()
	{
		float craftCount = craftSlider.value;
		float dustTotal = craftingRule.DustToCraft * craftCount;
		float goldTotal = craftingRule.GoldToCraft * craftCount;
		goldCost.text = goldTotal.ToString("N0");
		dustCost.text = dustTotal.ToString("N0");
		cardCraftCount.text = craftCount.ToString("N0");
		float salvageCount = salvageSlider.value;
		dustQuantity.text = string.Format("{0}-{1}", (craftingRule.MinDustFromSalvage * salvageCount).ToString("N0"), (craftingRule.MaxDustFromSalvage * salvageCount).ToString("N0"));
		cardSalvageCount.text = salvageCount.ToString("N0");
		float universalCount = universalSlider.value;
		universalCardCost.text = universalCount.ToString("N0");
		universalCardCraftCount.text = universalCount.ToString("N0");
	}

	/// <summary>
	/// Redraws the player's dust and universal-card totals and the card art on every crafted-card
	/// view. Only views with a costText also get mana cost, level progress and level. The limits
	/// are then updated before the labels, so the text follows any slider value the Slider clamped
	/// to its new maximum.
	/// </summary>
	public void RefreshUI()
	{
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		totalDust.text = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust.ToString("N0");
		totalUniversal.text = GameMaster.instance.pmc.player.GetUniversalCardCount(rarity).ToString("N0");
		Dalvodor.Siege.SharedDataDefinitions.Card cardById = GameMaster.instance.pmc.player.GetCardById(cardId, false);
		foreach (DeckBuildingCardUI deckBuildingCardUI in craftedCard)
		{
			SpriteManager.instance.SetCardArt(cardId, deckBuildingCardUI.icon, deckBuildingCardUI.border, deckBuildingCardUI.titanBorder);
			if (deckBuildingCardUI.costText != null)
			{
				deckBuildingCardUI.costText.text = battleCardRule.ManaCost.ToString();
				deckBuildingCardUI.progresSlider.value = cardById.ProgressBarValue(metaRuleset);
				deckBuildingCardUI.levelProgressText.text = cardById.ProgressBarDisplayText(metaRuleset);
				deckBuildingCardUI.levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), cardById.DisplayLevel());
				deckBuildingCardUI.SetPMC(GameMaster.instance.pmc);
				deckBuildingCardUI.RefreshUI(cardId, false);
			}
		}
		UpdateSliderLimits();
		UpdateTextWithSliderValues();
		TintUniversalCards();
	}

	/// <summary>
	/// Casting to int truncates the slider value; a count of zero sends nothing and plays nothing.
	/// </summary>
	public void OnCraftPress()
	{
		if ((int)craftSlider.value == 0)
		{
			return;
		}
		// The request is sent first and the animation runs in parallel. Neither waits for the
		// other, and the finish method reconciles them.
		new AttemptCraftWebRequest().Send(cardId, CraftingType.Dust, (int)craftSlider.value);
		showCraftCapMessage = false;
		if (AudioManager.instance != null)
		{
			AudioManager.instance.PlayUISound("UI_Salvage");
		}
		craftingInProgress = true;
		// Both flags are set, so the popup cannot close until the animation ends and the server
		// answers.
		craftingRequestPending = true;
		if (craftingSequence != null)
		{
			craftingSequence.Kill();
			craftingSequence = null;
		}
		craftingSequence = DOTween.Sequence();
		craftingProcessEffects.SetActive(true);
		craftWithDustEffect.Play();
		float bgAlpha = craftingProcessBGColor.a;
		// The effect background snaps to transparent, then fades back to its stored alpha over 0.5
		// s.
		craftingProcessBG.color = new Color(craftingProcessBGColor.r, craftingProcessBGColor.g, craftingProcessBGColor.b, 0f);
		Tweener bgFadeIn = craftingProcessBG.DOFade(bgAlpha, 0.5f);
		craftingSequence.Append(bgFadeIn);
		// Only the label is animated here; the player's stored dust is read, not changed. For
		// example, 3 copies at 100 each count 1,250 down to 950 over dustCraftDuration.
		int dustSpent = craftingRule.DustToCraft * (int)craftSlider.value;
		currentDustQty = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust;
		int dustLeft = currentDustQty - dustSpent;
		previousBounceNumber = currentDustQty;
		Tweener dustCountdown = DOTween.To(() => currentDustQty, delegate(int x)
		{
			currentDustQty = x;
		}, dustLeft, dustCraftDuration).SetEase(dustCountdownEase).OnUpdate(delegate
		{
			totalDust.text = currentDustQty.ToString("N0");
			// A punch and a sound start only when no punch is running and the number has moved
			// since the last one, so a fast countdown does not restart the punch on every frame.
			if (!dustQtyBouncing && previousBounceNumber != currentDustQty)
			{
				dustQtyBouncing = true;
				totalDust.rectTransform.localScale = Vector3.one;
				totalDust.rectTransform.DOPunchScale(Vector3.one * dustCountPunchSize, dustCountPunchDuration).OnComplete(delegate
				{
					dustQtyBouncing = false;
					previousBounceNumber = currentDustQty;
				});
				AudioManager.instance.PlayUISound(dustDecreaseSound, true);
			}
		});
		craftingSequence.Join(dustCountdown);
		// Completion clears only the animation flag. FinishCraftingProcess still does nothing
		// until the server reply has also arrived.
		craftingSequence.OnComplete(delegate
		{
			craftingInProgress = false;
			FinishCraftingProcess();
		});
		craftingSequence.Play();
	}

	/// <summary>
	/// Same request-plus-animation pattern as OnCraftPress, but it clears the salvage flags
	/// instead. It leaves showCraftCapMessage unchanged.
	/// </summary>
	public void OnSalvagePress()
	{
		if ((int)salvageSlider.value == 0)
		{
			return;
		}
		new AttemptCraftWebRequest().Send(cardId, CraftingType.Salvage, (int)salvageSlider.value);
		if (AudioManager.instance != null)
		{
			AudioManager.instance.PlayUISound("UI_Salvage");
		}
		salvageInProgress = true;
		salvageRequestPending = true;
		if (craftingSequence != null)
		{
			craftingSequence.Kill();
			craftingSequence = null;
		}
		craftingSequence = DOTween.Sequence();
		craftingProcessEffects.SetActive(true);
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		Dalvodor.Siege.SharedDataDefinitions.Card cardById = GameMaster.instance.pmc.player.GetCardById(cardId, false);
		// The top-corner card is previewed with the copies that will remain, e.g. owning 7 and
		// salvaging 4 shows progress for 3.
		int levelProgress = cardById.Quantity - (int)salvageSlider.value;
		topCornerCard.progresSlider.value = cardById.ProgressBarValue(metaRuleset, levelProgress);
		topCornerCard.levelProgressText.text = cardById.ProgressBarDisplayText(metaRuleset, levelProgress);
		float bgAlpha = craftingProcessBGColor.a;
		craftingProcessBG.color = new Color(craftingProcessBGColor.r, craftingProcessBGColor.g, craftingProcessBGColor.b, 0f);
		Tweener bgFadeIn = craftingProcessBG.DOFade(bgAlpha, 0.5f);
		craftingSequence.Append(bgFadeIn);
		salvageCard.gameObject.SetActive(true);
		// The card flies from salvageCardStartPos to its layout position, using separate curves
		// for X and Y. It also unwinds a 7.12° tilt and grows from 0.8 to 1 scale, all joined with
		// the background fade.
		salvageCardRect.anchoredPosition = salvageCardStartPos;
		Tweener cardMoveX = salvageCardRect.DOAnchorPosX(salvageCardFinalXPos, salvageCardMoveDuration).SetEase(salvageXAnimCurve);
		craftingSequence.Join(cardMoveX);
		Tweener cardMoveY = salvageCardRect.DOAnchorPosY(salvageCardFinalYPos, salvageCardMoveDuration).SetEase(salvageYAnimCurve);
		craftingSequence.Join(cardMoveY);
		salvageCardRect.localRotation = Quaternion.Euler(0f, 0f, 7.12f);
		Tweener cardRotate = salvageCardRect.DOLocalRotate(Vector3.zero, salvageCardMoveDuration).SetEase(Ease.InBack);
		craftingSequence.Join(cardRotate);
		salvageCardRect.localScale = Vector3.one * 0.8f;
		Tweener cardScale = salvageCardRect.DOScale(1f, salvageCardMoveDuration).SetEase(Ease.InOutCubic);
		craftingSequence.Join(cardScale);
		// This callback is appended after the joined move, so the dust particles start as the card
		// lands.
		craftingSequence.AppendCallback(delegate
		{
			salvageDustEffect.Play();
		});
		// The card's label shows the number being salvaged. It drains to zero together with the
		// progress slider and the two dissolve fades, all over salvageDrainDuration.
		currentSalvageCardQty = (int)salvageSlider.value;
		salvageCard.levelProgressText.text = currentSalvageCardQty.ToString("N0");
		salvageCard.progresSlider.value = 1f;
		Tweener countDrain = DOTween.To(() => currentSalvageCardQty, delegate(int x)
		{
			currentSalvageCardQty = x;
		}, 0, salvageDrainDuration).OnUpdate(delegate
		{
			salvageCard.levelProgressText.text = currentSalvageCardQty.ToString("N0");
		});
		craftingSequence.Append(countDrain);
		Tweener sliderDrain = salvageCard.progresSlider.DOValue(0f, salvageDrainDuration);
		craftingSequence.Join(sliderDrain);
		// Both dissolve images start opaque black and fade to fully transparent, using different
		// eases for the mask and the colour layer.
		salvageCardDissolveMask.color = new Color(0f, 0f, 0f, 1f);
		salvageCardDissolveColor.color = new Color(0f, 0f, 0f, 1f);
		Tweener dissolveMaskFade = salvageCardDissolveMask.DOColor(new Color(0f, 0f, 0f, 0f), salvageDrainDuration).SetEase(Ease.InCubic);
		Tweener dissolveColorFade = salvageCardDissolveColor.DOColor(new Color(0f, 0f, 0f, 0f), salvageDrainDuration).SetEase(Ease.InSine);
		craftingSequence.Join(dissolveMaskFade);
		craftingSequence.Join(dissolveColorFade);
		// When the animation ends, the card is hidden and the salvage flag cleared.
		// FinishSalvageProcess then still waits for the server payload.
		craftingSequence.OnComplete(delegate
		{
			salvageCard.gameObject.SetActive(false);
			salvageInProgress = false;
			FinishSalvageProcess();
		});
		craftingSequence.Play();
	}

	public void OnUniversalCraftPress()
	{
		if ((int)universalSlider.value == 0)
		{
			return;
		}
		new AttemptCraftWebRequest().Send(cardId, CraftingType.UniversalCard, (int)universalSlider.value);
		showCraftCapMessage = false;
		if (AudioManager.instance != null)
		{
			AudioManager.instance.PlayUISound("UI_CraftUniversal");
		}
		craftingInProgress = true;
		craftingRequestPending = true;
		if (craftingSequence != null)
		{
			craftingSequence.Kill();
			craftingSequence = null;
		}
		craftingSequence = DOTween.Sequence();
		craftingProcessEffects.SetActive(true);
		int universalCardCount = GameMaster.instance.pmc.player.GetUniversalCardCount(rarity);
		// The universal total drops right away to what will remain, e.g. 5 held minus 2 crafted
		// shows 3.
		totalUniversal.text = (universalCardCount - universalSlider.value).ToString("N0");
		float bgAlpha = craftingProcessBGColor.a;
		craftingProcessBG.color = new Color(craftingProcessBGColor.r, craftingProcessBGColor.g, craftingProcessBGColor.b, 0f);
		Tweener bgFadeIn = craftingProcessBG.DOFade(bgAlpha, universalFadeInDuration);
		craftingSequence.Append(bgFadeIn);
		universalAnimCard.gameObject.SetActive(true);
		universalAnimCardBorder.enabled = true;
		universalAnimCardBorderInner.enabled = true;
		universalAnimCardBack.enabled = false;
		RectTransform cardRect = universalAnimCard.GetComponent<RectTransform>();
		cardRect.anchoredPosition = universalStartPos;
		Tweener cardMove = cardRect.DOAnchorPos(Vector2.zero, universalMoveDuration).SetEase(Ease.InOutCubic);
		craftingSequence.Join(cardMove);
		cardRect.localScale = Vector3.one * universalStartScale;
		Tweener cardScale = cardRect.DOScale(1f, universalMoveDuration).SetEase(Ease.InOutSine);
		craftingSequence.Join(cardScale);
		// After the card arrives and pauses, the charge, sub-effect and cloud particles take the
		// inner border's colour before the charge plays.
		craftingSequence.AppendInterval(universalPauseDuration);
		craftingSequence.AppendCallback(delegate
		{
			ParticleSystem.MainModule chargeMain = universalChargeEffect.main;
			chargeMain.startColor = universalAnimCardBorderInner.color;
			ParticleSystem.MainModule subEffectMain = universalSubEffect.main;
			subEffectMain.startColor = universalAnimCardBorderInner.color;
			ParticleSystem.MainModule cloudsMain = universalClouds.main;
			cloudsMain.startColor = universalAnimCardBorderInner.color;
			universalChargeEffect.Play();
		});
		// Flips are placed with Insert at absolute times, counted from the sequence start at the
		// move duration plus the pause.
		float flipStartTime = universalMoveDuration + universalPauseDuration;
		float insertTime = flipStartTime;
		float totalFlipDuration = 0f;
		for (int i = 0; i < flipCount; i++)
		{
			// The quarter-turn time eases from flipDuration/2 on the first flip to flipDuration/8
			// on the last, so the flips speed up. With flipDuration 0.4 and 3 flips, the quarters
			// are 0.2, 0.125 and 0.05, for a total of 4 × 0.375 = 1.5 s.
			float quarterTurnDuration = Mathf.Lerp(flipDuration, flipDuration * 0.25f, (float)i / (float)(flipCount - 1)) / 2f;
			// One flip has four quarters: squash X to 0 (edge on), grow to 1.2 showing the back,
			// squash to the edge again, then grow to 1.2 showing the face.
			Tweener turnToEdge = universalAnimCardFlipRect.DOScale(new Vector2(0f, 1f), quarterTurnDuration);
			craftingSequence.Insert(insertTime, turnToEdge);
			insertTime += quarterTurnDuration;
			Tweener turnToBack = universalAnimCardFlipRect.DOScale(new Vector2(1.2f, 1.2f), quarterTurnDuration);
			craftingSequence.Insert(insertTime, turnToBack);
			// The face and back images swap at the edge-on moment, when the card has zero width,
			// so the swap cannot be seen.
			craftingSequence.InsertCallback(insertTime, delegate
			{
				universalAnimCardBorder.enabled = false;
				universalAnimCardBorderInner.enabled = false;
				universalAnimCardBack.enabled = true;
			});
			insertTime += quarterTurnDuration;
			Tweener turnBackToEdge = universalAnimCardFlipRect.DOScale(new Vector2(0f, 1f), quarterTurnDuration);
			craftingSequence.Insert(insertTime, turnBackToEdge);
			insertTime += quarterTurnDuration;
			Tweener turnToFace = universalAnimCardFlipRect.DOScale(new Vector2(1.2f, 1.2f), quarterTurnDuration);
			craftingSequence.Insert(insertTime, turnToFace);
			craftingSequence.InsertCallback(insertTime, delegate
			{
				universalAnimCardBorder.enabled = true;
				universalAnimCardBorderInner.enabled = true;
				universalAnimCardBack.enabled = false;
			});
			insertTime += quarterTurnDuration;
			totalFlipDuration += quarterTurnDuration * 4f;
		}
		currentUniversalCardQty = (int)universalSlider.value;
		universalAnimCard.levelProgressText.text = currentUniversalCardQty.ToString("N0");
		universalAnimCard.progresSlider.value = 1f;
		// The count and slider drain over the whole flip span. They are inserted at flipStartTime,
		// so they reach zero as the last flip ends.
		Tweener countDrain = DOTween.To(() => currentUniversalCardQty, delegate(int x)
		{
			currentUniversalCardQty = x;
		}, 0, totalFlipDuration).OnUpdate(delegate
		{
			universalAnimCard.levelProgressText.text = currentUniversalCardQty.ToString("N0");
		});
		craftingSequence.Insert(flipStartTime, countDrain);
		Tweener sliderDrain = universalAnimCard.progresSlider.DOValue(0f, totalFlipDuration);
		craftingSequence.Insert(flipStartTime, sliderDrain);
		// Hides the animated card and stops the charge particles. Like the dust craft, it then
		// waits on the server through FinishCraftingProcess.
		craftingSequence.OnComplete(delegate
		{
			universalAnimCard.gameObject.SetActive(false);
			universalChargeEffect.Stop();
			craftingInProgress = false;
			FinishCraftingProcess();
		});
		craftingSequence.Play();
	}

	/// <summary>
	/// Closing is refused while any animation, pending request or salvage reward is still active.
	/// </summary>
	public void DisableUI()
	{
		if (craftingInProgress || salvageInProgress || craftingRequestPending || salvageRequestPending || salvageRewardInProgress)
		{
			return;
		}
		disabler.Hide();
	}

	public void OnUniversalTabPress()
	{
		universalPage.gameObject.SetActive(true);
		dustPage.gameObject.SetActive(false);
		// SetAsLastSibling draws the shadow and then the button above their siblings, so the
		// active tab appears in front.
		universalShadow.SetAsLastSibling();
		universalTabButton.SetAsLastSibling();
		background.color = universalBGColor;
	}

	public void OnDustTabPress()
	{
		universalPage.gameObject.SetActive(false);
		dustPage.gameObject.SetActive(true);
		dustShadow.SetAsLastSibling();
		dustTabButton.SetAsLastSibling();
		background.color = dustBGColor;
		// Heroic cards get their own dust-page background.
		normalDustBG.SetActive(rarity != Rarity.Heroic);
		heroicDustBG.SetActive(rarity == Rarity.Heroic);
	}

	public void TintUniversalCards()
	{
		foreach (DeckBuildingCardUI deckBuildingCardUI in universalCard)
		{
			// The border colour comes from the rarity-indexed colour table. Heroic cards also get
			// a special material, and the others get null, the default material.
			deckBuildingCardUI.innerBorder.color = SpriteManager.instance.cardRarityColor[(int)rarity];
			deckBuildingCardUI.innerBorder.material = ((rarity != Rarity.Heroic) ? null : SpriteManager.instance.heroicTitanBorderMaterial);
		}
	}

	public void OnSalvageUpPress()
	{
		// The Slider clamps to its min and max, so stepping past either end has no effect.
		salvageSlider.value += 1f;
	}

	public void OnSalvageDownPress()
	{
		salvageSlider.value -= 1f;
	}

	public void OnCraftUpPress()
	{
		int maximumCraftableCardCount = GameMaster.instance.pmc.player.GetMaximumCraftableCardCount(GameMaster.instance.MetaRuleset, cardId);
		// The cap message is shown when the slider is already at the cap, before the increment
		// that the slider will clamp.
		if (Mathf.RoundToInt(craftSlider.value) == maximumCraftableCardCount)
		{
			GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("CraftCap"));
		}
		craftSlider.value += 1f;
	}

	public void OnCraftDownPress()
	{
		craftSlider.value -= 1f;
	}

	public void OnUniversalUpPress()
	{
		universalSlider.value += 1f;
	}

	public void OnUniversalDownPress()
	{
		universalSlider.value -= 1f;
	}

	public void OnWebRequestSuccess(CraftingPayload payload)
	{
		craftingPayload = payload;
		// Dust and UniversalCard replies finish a craft; any other craft type is treated as a
		// salvage. Each finish call acts only if its animation has already completed.
		if (payload.CraftType == CraftingType.Dust || payload.CraftType == CraftingType.UniversalCard)
		{
			craftingRequestPending = false;
			FinishCraftingProcess();
		}
		else
		{
			salvageRequestPending = false;
			FinishSalvageProcess();
		}
	}

	/// <summary>
	/// On failure the animation is killed and the cards it showed are hidden.
	/// </summary>
	public void OnWebRequestFailed()
	{
		if (craftingSequence != null)
		{
			craftingSequence.Kill();
			craftingSequence = null;
		}
		// Clearing these four flags lets DisableUI close the popup again.
		craftingInProgress = craftingRequestPending = salvageInProgress = salvageRequestPending = false;
		craftingProcessEffects.SetActive(false);
		salvageCard.gameObject.SetActive(false);
		universalAnimCard.gameObject.SetActive(false);
		// Restores the labels the animations had changed, such as totalDust and totalUniversal, to
		// the player's stored values.
		RefreshUI();
	}

	public void FinishCraftingProcess()
	{
		// This runs from both the animation end and the server reply; only the later of the two
		// passes this check.
		if (!craftingInProgress && !craftingRequestPending && craftingPayload != null)
		{
			craftWithDustEffect.Stop();
			craftingProcessEffects.SetActive(false);
			GameMaster.instance.pmc.mainMenu.chestPopupUI.showCraftedCardEffect = true;
			// The awarded card is queued on the chest popup with its crafted-card effect, with an
			// empty list of chests.
			GameMaster.instance.pmc.mainMenu.chestPopupUI.QueueRewards(new List<CardRewardObject> { craftingPayload.cardAward }, new List<ChestOpenPayload>(), craftingPayload.Player, null);
			// Clearing the payload makes any further call do nothing until the next reply.
			craftingPayload = null;
			RefreshUI();
		}
	}

	public void FinishSalvageProcess()
	{
		// Proceeds only when the salvage animation has ended and the server payload has arrived,
		// in either order.
		if (salvageInProgress || salvageRequestPending || craftingPayload == null)
		{
			return;
		}
		// This flag now holds the popup open until FinishSalvageRewardProcess clears it at the end
		// of the reward sequence.
		salvageRewardInProgress = true;
		salvageDustEffect.Stop();
		salvageCard.gameObject.SetActive(false);
		if (salvageRewardSequence != null)
		{
			salvageRewardSequence.Kill();
			salvageRewardSequence = null;
		}
		salvageRewardSequence = DOTween.Sequence();
		salvageDustIcon.gameObject.SetActive(true);
		salvageDustIcon.rectTransform.localScale = Vector3.one;
		salvageDustIcon.rectTransform.anchoredPosition = Vector2.zero;
		// The dust icon appears at the centre with the gained amount. It punches, stays for
		// salvageDustShowDuration, then moves to salvageDustMovePos while shrinking to 0.35. It
		// hides on arrival and plays the collect effect.
		salvageDustCount.text = craftingPayload.DustGained.ToString("N0");
		salvageDustRewardEffect.Play();
		Tweener dustPunch = salvageDustIcon.rectTransform.DOPunchScale(Vector3.one * salvageDustPunchScale, salvageDustPunchDuration);
		salvageRewardSequence.Append(dustPunch);
		salvageRewardSequence.AppendInterval(salvageDustShowDuration);
		Tweener dustMove = salvageDustIcon.rectTransform.DOAnchorPos(salvageDustMovePos, salvageDustMoveDuration).SetEase(salvageDustMoveEase).OnComplete(delegate
		{
			salvageDustIcon.gameObject.SetActive(false);
			salvageDustCollectEffect.Play();
		});
		salvageRewardSequence.Append(dustMove);
		Tweener dustShrink = salvageDustIcon.rectTransform.DOScale(0.35f, salvageDustMoveDuration).SetEase(salvageDustMoveEase);
		salvageRewardSequence.Join(dustShrink);
		// Counts up from DustGained below the current total to the total itself, e.g. 950 to 1,010
		// for 60 gained. It uses the same bounce throttle as the craft countdown.
		currentDustQty = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust - craftingPayload.DustGained;
		int newDustTotal = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust;
		previousBounceNumber = currentDustQty;
		Tweener dustCountUp = DOTween.To(() => currentDustQty, delegate(int x)
		{
			currentDustQty = x;
		}, newDustTotal, 1f).OnUpdate(delegate
		{
			totalDust.text = currentDustQty.ToString("N0");
			if (!dustQtyBouncing && previousBounceNumber != currentDustQty)
			{
				dustQtyBouncing = true;
				totalDust.rectTransform.localScale = Vector3.one;
				totalDust.rectTransform.DOPunchScale(Vector3.one * dustCountPunchSize, dustCountPunchDuration).OnComplete(delegate
				{
					dustQtyBouncing = false;
					previousBounceNumber = currentDustQty;
				});
				AudioManager.instance.PlayUISound(dustIncreaseSound, true);
			}
		});
		salvageRewardSequence.Append(dustCountUp);
		Tweener bgFadeOut = craftingProcessBG.DOFade(0f, 0.5f);
		salvageRewardSequence.Join(bgFadeOut);
		salvageRewardSequence.OnComplete(delegate
		{
			FinishSalvageRewardProcess();
		});
		salvageRewardSequence.Play();
		// The sequence read DustGained while it was being built, so clearing the payload now does
		// not affect the running animation.
		craftingPayload = null;
	}

	/// <summary>
	/// Ends the salvage flow: the flag is released, the reward effect and overlay are hidden, and
	/// the labels are redrawn from player data.
	/// </summary>
	public void FinishSalvageRewardProcess()
	{
		salvageRewardInProgress = false;
		salvageDustRewardEffect.Stop();
		craftingProcessEffects.SetActive(false);
		RefreshUI();
	}
}
