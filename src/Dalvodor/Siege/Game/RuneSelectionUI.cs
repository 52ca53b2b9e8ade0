/*
 * Drives the season rune screen, grouping rune entries into three rank sections plus a clan
 * section and showing each rank's lock state, unlock requirements and completion award. Show
 * resets the layout, rebuilds entries through RefreshRunes and plays a staggered open animation.
 * RefreshRunes reads the player and the meta ruleset, fills every entry, label and award slot, and
 * detects a rank unlocked for the first time this season. A newly unlocked rank is drawn locked
 * and then revealed by a DOTween sequence, either at once or after the open animation, with
 * rankUnlockPending blocking refreshes until it ends. The close sequences fade out and then hide
 * the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using I2.Loc;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
public class RuneSelectionUI : MonoBehaviour
{
	#region Instantiated Content
	public PopupHandler popupHandler;
	public PopupHandler helpDisabler; 
	public RuneInfoUI runeInfoPopup;
	public RuneProgressEntryUI progressPrefab;
	public RectTransform contentRoot;
	public RectTransform rankOneRuneContainer;
	public RectTransform rankTwoRuneContainer;
	public RectTransform rankThreeRuneContainer;
	public RectTransform clanRuneContainer;
	public TextMeshProUGUI rankOneRuneLabel;
	public TextMeshProUGUI rankTwoRuneLabel;
	public TextMeshProUGUI rankThreeRuneLabel;
	public TextMeshProUGUI clanRuneLabel;
	public TextMeshProUGUI clanRuneSpacerLabel;
	public GameObject battleButton;
	public GameObject battleButtonIcon;
	public GameObject closeButton;
	public GameObject rankInfoPopup;
	public GameObject returnButton;
	/// <summary>
	/// Rune entries keyed by rune id; filled by RefreshRunes(true) and read by later refreshes and
	/// both animation methods, which expect every season rune id to be present.
	/// </summary>
	private Dictionary<int, RuneProgressEntryUI> runeEntryUIs = new Dictionary<int, RuneProgressEntryUI>();
	public bool battlePending { get; set; }
	private System.Action closeCallback;
	/// <summary>
	/// Set in the frame a reward popup opens so that LateUpdate does not treat the release of that
	/// same click as a tap to dismiss.
	/// </summary>
	private bool popupEnabledTrigger = false;

	#region Rank Info
	/// <summary>
	/// Requirement rows indexed by slot: 0 tier, 1 spent rune points, 2 donated cards, 3 unlocked
	/// rank, 4 previous-rank levels, 5 clan membership; runeRequirementBox and runeUnlockLabel use
	/// the same slots.
	/// </summary>
	public GameObject[] runeUnlockRequirement;
	/// <summary>
	/// Indexed by rank number 0 to 3, like the reward arrays, rankUnlockIcons and
	/// rankUnlockTargets; a button is visible only while its rank is still locked.
	/// </summary>
	public GameObject[] runeInfoButtons;

	public TextMeshProUGUI runeInfoTitle;
	public TextMeshProUGUI runePointsLabel;
	public TextMeshProUGUI unlockRankText;
	public TextMeshProUGUI unlockRuneLevelsText;
	public TextMeshProUGUI[] runeUnlockLabel;
	public Image runeRequirementTier;
	public Image[] runeRequirementBox;
	public Sprite checkSprite;
	public Sprite xSprite;
	private enum RuneUnlockType
	{
		ReachTier,
		SpendRunePoints,
		DonateCards,
		UnlockRuneRank,
		ReachRuneLevel,
		JoinClan
	};
	public Image[] rankOneImages;
	public Image[] rankTwoImages;
	public Image[] rankThreeImages;
	public Image[] clanRankImages;
	#endregion

	#region Rewards
	public GameObject[] collectButton;
	public GameObject[] rankAwardPopup;
	public GameObject[] rankAwardContainer;
	public TextMeshProUGUI[] rankRewardAmount;
	public TextMeshProUGUI[] rankRewardNameLabel;
	public Image[] rankAwardImage;
	public Image[] rankAwardGlowImage;
	public Image[] rankAwardIcon;
	public GameObject[] collectedLabel;
	public ChestUI[] chestAwards;
	#endregion


	#endregion

	#region Animation
	[Header("Animation")]
	public CanvasGroup mainCanvasGroup;
	public Image faderImage;

	public float showScaleOffset;
	public float showMoveOffset;
	public float showFadeDuration;
	public float hideFadeDuration;

	public float runeFadeDuration;
	public float runeFadeDelay;
	public float runeFadeOffset;
	public float runePunchScale;
	public float runePunchDuration;

	public Image rankUnlockDimmer;
	public RectTransform rankUnlockRect;

	public float rankUnlockShowDuration;
	public Ease rankUnlockShowEase;
	public float rankUnlockHideDuration;
	public Ease rankUnlockHideEase;

	public Image[] rankUnlockIcons;
	public RectTransform[] rankUnlockTargets;
	public Sprite rankLockSprite;
	public Sprite rankUnlockSprite;
	public float checkmarkPunchDuration;
	public float checkmarkPunchScale;

	public float rankUnlockFadeDuration;

	public float rankUnlockScaleDuration;
	public Ease rankUnlockScaleEase;
	public float rankUnlockPunchScale;
	public float rankUnlockPunchDuration;

	public float rankUnlockShakeStrength;
	public float rankUnlockShakeDuration;
	public int rankUnlockShakeVibrato;

	public ParticleSystem rankUnlockEffect;

	public UIScaler[] rankAwardScalers;

	public string unlockRankCheckSound;
	public string unlockRankSound;

	private Sequence openSequence;
	private Sequence closeSequence;

	private Sequence rankUnlockOpenSequence;
	private Sequence rankUnlockCloseSequence;
	private Sequence rankUnlockSequence;
	/// <summary>
	/// Rank index whose unlock animation is waiting or running, or -1 for none; while it is set,
	/// RefreshRunes returns early so the entries are not redrawn as unlocked mid-animation.
	/// </summary>
	private int rankUnlockPending = -1;

	/// <summary>
	/// True between Show and PlayOpenSequence, so RefreshRunes leaves a pending unlock for the open
	/// sequence's final callback to start.
	/// </summary>
	private bool openSequencePending = false;

	/// <summary>
	/// Resting position of contentRoot, captured in Start and restored by Show and the open tween
	/// after they offset it.
	/// </summary>
	private Vector2 rootAnchoredPosition;
	#endregion

    #region Unity Events

	/// <summary>
	/// A tap or release anywhere closes all open reward popups, except in the frame one was opened;
	/// the trigger is cleared at the end so only one frame is skipped.
	/// </summary>
	public void LateUpdate()
	{
		bool popupActive = false;
		foreach(GameObject g in rankAwardPopup)
		{
			if(g.activeInHierarchy)
			{
				popupActive = true;
			}
		}

		if(popupActive)
		{
			if(!popupEnabledTrigger)
			{
				if(Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
				{
					foreach(GameObject g in rankAwardPopup)
					{
						g.SetActive(false);
					}
				}
			}
		}

		popupEnabledTrigger = false;
	}

	Transform tf;
	public Canvas canv { get; set; }
	/// <summary>
	/// Walks up to the root transform and takes its Canvas; Show relies on the resting position
	/// captured here.
	/// </summary>
	void Start()
	{
		tf = transform;
		while (tf.parent != null)
			tf = tf.parent;
		canv = tf.GetComponent<Canvas>();
		rootAnchoredPosition = contentRoot.anchoredPosition;
	}
    #endregion
	#region Business Logic
	public void Show(bool battlePending, Action closeCallback = null)
	{
		this.battlePending = battlePending;
		this.closeCallback = closeCallback;
		popupHandler.Show();

		GameMaster.instance.pmc.selectedRuneId = 0;
		GameMaster.instance.pmc.RefreshClan(null);
		// Set before RefreshRunes so a rank unlock detected there is deferred; PlayOpenSequence
		// clears it and schedules the unlock after the entries fade in.
		openSequencePending = true;
		// Entries are rebuilt before PlayOpenSequence because that method looks each rune id up in
		// runeEntryUIs.
		RefreshRunes(true);

		foreach(GameObject g in rankAwardPopup) { g.SetActive(false); }
		returnButton.SetActive(battlePending);

		faderImage.color = Color.clear;
		faderImage.gameObject.SetActive(false);

		contentRoot.localScale = Vector3.one;
		contentRoot.anchoredPosition = rootAnchoredPosition;
			
		PlayOpenSequence();

		// The help popup opens automatically only the first time, because the key is written
		// before OnHelpPress is called.
		if(!PlayerPrefs.HasKey("RuneHelpSeen"))
		{
			PlayerPrefs.SetInt("RuneHelpSeen", 1);
			OnHelpPress();
		}
	}

	public void RefreshRunes(bool destroyOldEntries = false)
	{
		// Skipped while an unlock animation is pending; the close callback of the rank popup calls
		// this method again once the pending flag is cleared.
		if(rankUnlockPending > -1)
		{
			return;
		}

		PlayerModelCoordinator pmc = GameMaster.instance.pmc;
		Player player = pmc.player;
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		List<MetaRuneRule> runeRules = metaRuleset.RuneRules;

		if(destroyOldEntries)
		{
			// Children are removed back to front so indices stay valid; Destroy only takes effect
			// at the end of the frame, so the dictionary is cleared separately.
			for(int i = rankOneRuneContainer.transform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(rankOneRuneContainer.transform.GetChild(i).gameObject);
			}

			for(int i = rankTwoRuneContainer.transform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(rankTwoRuneContainer.transform.GetChild(i).gameObject);
			}

			for (int i = rankThreeRuneContainer.transform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(rankThreeRuneContainer.transform.GetChild(i).gameObject);
			}

			for (int i = clanRuneContainer.transform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(clanRuneContainer.transform.GetChild(i).gameObject);
			}

			runeEntryUIs.Clear();

			Canvas.ForceUpdateCanvases();

			// Each season rune gets one entry under its rank's container, and unknown ranks fall
			// back to rank one. A repeated RuneId makes Dictionary.Add throw.
			foreach(SeasonRuneInfo seasonRune in metaRuleset.SeasonRule.RuneInfo)
			{
				RectTransform parent = null;
				switch(seasonRune.Rank)
				{
				case RuneRank.RankOne:
					parent = rankOneRuneContainer;
					break;
				case RuneRank.RankTwo:
					parent = rankTwoRuneContainer;
					break;
				case RuneRank.RankThree:
					parent = rankThreeRuneContainer;
					break;
				case RuneRank.Clan:
					parent = clanRuneContainer;
					break;
				default:
					parent = rankOneRuneContainer;
					break;
				}

				RuneProgressEntryUI entry = UnityEngine.Object.Instantiate(progressPrefab, parent);
				runeEntryUIs.Add(seasonRune.RuneId, entry);
			}
		}

		// Every entry is re-initialized with the rank's current lock state; if this runs before
		// any call with destroyOldEntries true, the dictionary lookup fails.
		foreach(SeasonRuneInfo seasonRune in metaRuleset.SeasonRule.RuneInfo)
		{
			bool rankUnlocked = player.IsRuneRankUnlocked(metaRuleset, seasonRune.Rank);
			runeEntryUIs[seasonRune.RuneId].Initialize(seasonRune, player, this, rankUnlocked);
		}

		runePointsLabel.text = player.Season.RunePoints.ToString("N0");
		battleButtonIcon.SetActive(true);
		battleButton.SetActive(battlePending);
		closeButton.SetActive(!battlePending);

		CloseRankInfo();

		rankOneRuneLabel.text = string.Format(ScriptLocalization.Get("RuneRankLabel"), 1);
		rankTwoRuneLabel.text = string.Format(ScriptLocalization.Get("RuneRankLabel"), 2);
		rankThreeRuneLabel.text = string.Format(ScriptLocalization.Get("RuneRankLabel"), 3);
		clanRuneLabel.text = ScriptLocalization.Get("ClanRunes");
		clanRuneSpacerLabel.text = rankThreeRuneLabel.text;

		// Loops over rank numbers 0 to 3: a locked rank keeps its info button and has its images
		// drawn with the grayscale material, and an unlocked one gets the default material.
		for(int i = 0; i <= 3; i++)
		{
			bool rankUnlocked = player.IsRuneRankUnlocked(metaRuleset, (RuneRank)i);

			runeInfoButtons[i].SetActive(!rankUnlocked);

			Image[] runeRankImages = null;
			switch((RuneRank)i)
			{
			case RuneRank.RankOne:
				runeRankImages = rankOneImages;
				break;
			case RuneRank.RankTwo:
				runeRankImages = rankTwoImages;
				break;
			case RuneRank.RankThree:
				runeRankImages = rankThreeImages;
				break;
			case RuneRank.Clan:
				runeRankImages = clanRankImages;
				break;
			}

			foreach(Image img in runeRankImages)
			{
				img.material = rankUnlocked ? null : SpriteManager.instance.grayscaleMat;
			}

			// Award slot i shows only the first part of award i; with no award or no parts, the
			// slot is hidden.
			if(metaRuleset.SeasonRule.RuneRankCompleteAwards != null && 
				metaRuleset.SeasonRule.RuneRankCompleteAwards.Count > i)
			{
				Award award = metaRuleset.SeasonRule.RuneRankCompleteAwards[i];
				if(award.Parts != null && award.Parts.Count > 0)
				{
					AwardPart aPart = award.Parts[0];

					bool collectAvailable = player.IsRuneRankAwardAvailable(metaRuleset, (RuneRank)i);

					rankAwardContainer[i].SetActive(true);
					// The card frame is shown by default and the chest view hidden; the Chest case
					// below swaps them.
					rankAwardImage[i].transform.parent.parent.gameObject.SetActive(true);

					if(chestAwards[i] != null)
					{
						chestAwards[i].transform.parent.gameObject.SetActive(false);
					}

					rankAwardIcon[i].color = Color.white;

					switch(aPart.Type)
					{
					case AwardType.Gold:
						rankRewardAmount[i].text = aPart.AwardCount.ToString("N0");
						rankAwardImage[i].sprite = SpriteManager.instance.goldCardSprite;
						rankAwardIcon[i].sprite = SpriteManager.instance.goldIcon;
						rankRewardNameLabel[i].text = ScriptLocalization.Get("Gold");
						break;
					case AwardType.Gems:
						rankRewardAmount[i].text = aPart.AwardCount.ToString("N0");
						rankAwardImage[i].sprite = SpriteManager.instance.gemCardSprite;
						rankAwardIcon[i].sprite = SpriteManager.instance.gemIcon;
						rankRewardNameLabel[i].text = ScriptLocalization.Get("Gems");
						break;
					case AwardType.Dust:
						rankRewardAmount[i].text = aPart.AwardCount.ToString("N0");
						rankAwardImage[i].sprite = SpriteManager.instance.dustCardSprite;
						rankAwardIcon[i].sprite = SpriteManager.instance.dustIcon;
						rankRewardNameLabel[i].text = ScriptLocalization.Get("Dust");
						break;
					case AwardType.Card:
						int cardId = aPart.AwardId;
						bool cardMissing = player.GetCardById(cardId, false) == null;
						// One fewer is shown when the player does not own the card yet; for
						// example, an AwardCount of 5 for a missing card displays 4.
						rankRewardAmount[i].text = (aPart.AwardCount + (cardMissing ? -1 : 0)).ToString("N0");
						rankAwardIcon[i].sprite = SpriteManager.instance.cardIcon;

						rankAwardIcon[i].color = SpriteManager.instance.cardRarityColor[(int)metaRuleset.GetCardRule(cardId).Rarity];

						MetaCardRule cRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
						// Universal cards use a rarity frame sprite and a name key ending in
						// _NameRarity, while other cards use their own card sprite and _Name key.
						if(cRule.CardType == CardType.Universal)
						{
							switch(cRule.Rarity)
							{
							case Rarity.Common:
								rankAwardImage[i].sprite = SpriteManager.instance.universalCommon;
								break;
							case Rarity.Uncommon:
								rankAwardImage[i].sprite = SpriteManager.instance.universalUncommon;
								break;
							case Rarity.Rare:
								rankAwardImage[i].sprite = SpriteManager.instance.universalRare;
								break;
							case Rarity.Titan:
								rankAwardImage[i].sprite = SpriteManager.instance.universalTitan;
								break;
							case Rarity.Heroic:
								rankAwardImage[i].sprite = SpriteManager.instance.universalHeroic;
								break;
							}
							rankRewardNameLabel[i].text = ScriptLocalization.Get(cardId + "_NameRarity");
						}
						else
						{
							rankAwardImage[i].sprite = SpriteManager.instance.cardSprites[cardId];
							rankRewardNameLabel[i].text = ScriptLocalization.Get(cardId + "_Name");
						}
						break;
					case AwardType.Chest:
						int chestId = aPart.AwardCount;
						if(chestId < 0)
						{
							chestId = Math.Min(player.PlayerProgress.Tier, 8);
						}
						rankRewardAmount[i].text = "";
						if(chestAwards[i] != null)
						{
							// The chest view is replaced with one built for the award's chest id,
							// and the returned instance is stored back into the slot.
							chestAwards[i] = SpriteManager.instance.ReplaceChestUI(aPart.AwardId, 0, chestAwards[i]);
						}
						rankAwardImage[i].transform.parent.parent.gameObject.SetActive(false);
						if(chestAwards[i] != null)
						{
							chestAwards[i].transform.parent.gameObject.SetActive(true);
						}
						rankAwardIcon[i].sprite = SpriteManager.instance.chestIcon;
						rankRewardNameLabel[i].text = ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(aPart.AwardId).ChestName + "_Name");
						break;
					default:
						rankAwardContainer[i].SetActive(false);
						break;
					}

					// The collect button, glow and looping scale all follow whether the award can
					// be collected now; the collected label is set separately from the season's
					// collected ranks.
					collectButton[i].SetActive(collectAvailable);
					rankAwardGlowImage[i].gameObject.SetActive(collectAvailable);

					if(collectAvailable)
					{
						rankAwardScalers[i].Play();
					}
					else
					{
						rankAwardScalers[i].Reset();
					}

					collectedLabel[i].SetActive(player.Season.RankCompleteAwardCollected.Contains((RuneRank)i));
				}
				else
				{
					rankAwardContainer[i].SetActive(false);
				}
			}
			else
			{
				rankAwardContainer[i].SetActive(false);
			}
		}

		// An open rune info popup is re-initialized with the matching rune's current data; if no
		// rune matches, Find returns null.
		if(runeInfoPopup.gameObject.activeSelf)
		{
			SeasonRuneInfo rInfo = metaRuleset.SeasonRule.RuneInfo.ToList().Find(r => r.RuneId == runeInfoPopup.runeInfo.RuneId);
			runeInfoPopup.Initialize(rInfo, this);
		}

		// This call also stores the current season in PlayerPrefs for newly unlocked ranks, so it
		// reports each unlock only once per season.
		rankUnlockPending = CheckRankUnlockSeen();
		// The newly unlocked rank is redrawn gray and its entries initialized as locked, so the
		// unlock sequence can reveal them.
		if(rankUnlockPending > -1)
		{
			Image[] runeRankImages = null;
			switch((RuneRank)rankUnlockPending)
			{
			case RuneRank.RankOne:
				runeRankImages = rankOneImages;
				break;
			case RuneRank.RankTwo:
				runeRankImages = rankTwoImages;
				break;
			case RuneRank.RankThree:
				runeRankImages = rankThreeImages;
				break;
			case RuneRank.Clan:
				runeRankImages = clanRankImages;
				break;
			}

			foreach(Image img in runeRankImages)
			{
				img.material = SpriteManager.instance.grayscaleMat;
			}

			foreach(SeasonRuneInfo seasonRune in metaRuleset.SeasonRule.RuneInfo)
			{
				if((int)seasonRune.Rank == rankUnlockPending)
				{
					runeEntryUIs[seasonRune.RuneId].Initialize(seasonRune, player, this, false);
				}
			}
		}

		// Played at once only for refreshes made outside Show; during Show, the open sequence's
		// final callback plays it.
		if(rankUnlockPending > -1 && !openSequencePending)
		{
			PlayRankUnlockSequence((RuneRank)rankUnlockPending);
		}
	}

	public void Hide()
	{
		popupHandler.Hide();
		runeInfoPopup.Hide();
	}

	public void HideWithFadeOut()
	{
		PlayCloseSequence(false);
	}

	/// <summary>
	/// The callback runs immediately, in parallel with the fade, and only when the screen was
	/// opened with a battle pending.
	/// </summary>
	public void HideWithCallback()
	{
		PlayCloseSequence(true);
		
		if(battlePending && this.closeCallback != null)
		{
			closeCallback();
		}
	}

	/// <summary>
	/// When a battle is pending and the loading screen's disabler is active, the loading UI is
	/// closed and the battle screen's button icon is shown again.
	/// </summary>
	public void HideWithLoadingExit()
	{
		PlayCloseSequence(true);
		
		if(battlePending && LoadingUI.instance.disablerObject.isActiveAndEnabled)
		{
			LoadingUI.instance.CloseUI();
			GameMaster.instance.pmc.mainMenu.battleScreen.battleButtonIcon.SetActive(true);
		}
	}

	public void RefreshSelectedRune()
	{
		foreach(KeyValuePair<int, RuneProgressEntryUI> entryPair in runeEntryUIs)
		{
			entryPair.Value.RefreshSelection();
		}
	}

	public void CloseRankInfo()
	{
		rankInfoPopup.SetActive(false);
	}

	/// <summary>
	/// Killing with complete false skips the unlock sequence's final callback, so rankUnlockPending
	/// is cleared here to let the close callback refresh the runes.
	/// </summary>
	public void OnCloseRankInfoPress()
	{
		rankUnlockPending = -1;
		if(rankUnlockOpenSequence != null)
		{
			rankUnlockOpenSequence.Kill(false);
		}

		if(rankUnlockSequence != null)
		{
			rankUnlockSequence.Kill(false);
		}
		PlayCloseRankUnlockSequence();
	}

	/// <summary>
	/// Builds the requirement popup for a rank: every row is hidden, and then one row is shown for
	/// each unlock rule of that rank, picked by its method string. Index 0 is treated as the clan
	/// rank.
	/// </summary>
	public void OnRankInfoPress(int index)
	{
		rankInfoPopup.SetActive(true);
		PlayerModelCoordinator pmc = GameMaster.instance.pmc;
		Player player = pmc.player;
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		RuneRank rank = (RuneRank)index;

		runeInfoTitle.text = index == 0 ? ScriptLocalization.Get("UnlockClanRank") : string.Format(ScriptLocalization.Get("UnlockRuneRank"), index);

		foreach(GameObject go in runeUnlockRequirement)
		{
			go.SetActive(false);
		}

		bool requirementMet = false;
		for(int i = 0; i < metaRuleset.SeasonRule.RuneRankUnlocks.Count; i++)
		{
			if(metaRuleset.SeasonRule.RuneRankUnlocks[i].Rank == rank)
			{
				switch(metaRuleset.SeasonRule.RuneRankUnlocks[i].Method)
				{
				case "Tier":
					// The tier check adds one to HighestTier; with HighestTier 4 and a Value of 5,
					// 5 >= 5 passes, and the icon shown is tierIcons[4].
					requirementMet = player.PlayerProgress.HighestTier + 1 >= metaRuleset.SeasonRule.RuneRankUnlocks[i].Value;
					runeUnlockRequirement[0].SetActive(true);
					runeRequirementTier.sprite = SpriteManager.instance.tierIcons[metaRuleset.SeasonRule.RuneRankUnlocks[i].Value - 1];
					runeRequirementBox[0].sprite = requirementMet ? checkSprite : xSprite;
					runeRequirementBox[0].color = requirementMet ? Color.white : Color.red;
					break;
				case "SpendRP":
					requirementMet = player.Season.RunePointsSpent >= metaRuleset.SeasonRule.RuneRankUnlocks[i].Value;
					runeUnlockRequirement[1].SetActive(true);
					runeRequirementBox[1].sprite = requirementMet ? checkSprite : xSprite;
					runeRequirementBox[1].color = requirementMet ? Color.white : Color.red;
					runeUnlockLabel[1].text = string.Format("{0}/{1}", player.Season.RunePointsSpent, metaRuleset.SeasonRule.RuneRankUnlocks[i].Value);
					break;
				case "DonateCard":
					requirementMet = player.Season.CardsDonated >= metaRuleset.SeasonRule.RuneRankUnlocks[i].Value;
					runeUnlockRequirement[2].SetActive(true);
					runeRequirementBox[2].sprite = requirementMet ? checkSprite : xSprite;
					runeRequirementBox[2].color = requirementMet ? Color.white : Color.red;
					runeUnlockLabel[2].text = string.Format("{0}/{1}", player.Season.CardsDonated, metaRuleset.SeasonRule.RuneRankUnlocks[i].Value);
					break;
				// Met only when every rune of the required rank is unlocked.
				case "UnlockRank":
					requirementMet = true;
					RuneRank rankRequired = (RuneRank)metaRuleset.SeasonRule.RuneRankUnlocks[i].Value;
					foreach(SeasonRuneInfo sRune in metaRuleset.SeasonRule.RuneInfo)
					{
						if(sRune.Rank == rankRequired)
						{
							if(!player.IsRuneUnlocked(sRune.RuneId))
							{
								requirementMet = false;
							}
						}
					}
					runeUnlockRequirement[3].SetActive(true);
					runeRequirementBox[3].sprite = requirementMet ? checkSprite : xSprite;
					runeRequirementBox[3].color = requirementMet ? Color.white : Color.red;
					unlockRankText.text = string.Format(ScriptLocalization.Get("UnlockRuneRank"), metaRuleset.SeasonRule.RuneRankUnlocks[i].Value);
					break;
				// Checks the runes of the rank one below; a rune counts as met when it is unlocked
				// and its level is at least Value - 1. For example, with Value 3 and three runes
				// where one is at level 2 and two are at level 1, the label reads 1/3 and the box
				// shows the cross.
				case "UpgradePreviousRankToLevel":
					requirementMet = true;
					RuneRank prevRank = (RuneRank)((int)rank - 1);
					int reqCount = 0;
					int metCount = 0;
					foreach(SeasonRuneInfo sRune in metaRuleset.SeasonRule.RuneInfo)
					{
						if(sRune.Rank == prevRank)
						{
							if(!player.IsRuneUnlocked(sRune.RuneId) || player.GetRuneLevel(sRune.RuneId) < metaRuleset.SeasonRule.RuneRankUnlocks[i].Value - 1)
							{
								reqCount++;
								requirementMet = false;
								continue;
							}
						}

						if(sRune.Rank == prevRank)
						{
							reqCount++;
							metCount++;
						}
					}

					unlockRuneLevelsText.text = string.Format(ScriptLocalization.Get("ReachRuneLevel"), metaRuleset.SeasonRule.RuneRankUnlocks[i].Value, (int)prevRank);
					runeUnlockRequirement[4].SetActive(true);
					runeRequirementBox[4].sprite = requirementMet ? checkSprite : xSprite;
					runeRequirementBox[4].color = requirementMet ? Color.white : Color.red;
					runeUnlockLabel[4].text = string.Format("{0}/{1}", metCount, reqCount);
					break;
				}
			}
		}

		// For index 0, clan membership decides requirementMet, replacing any value left by the
		// rules above.
		if(index == 0)
		{
			requirementMet = pmc.playerClan != null;
			runeUnlockRequirement[5].SetActive(true);
			runeRequirementBox[5].sprite = requirementMet ? checkSprite : xSprite;
			runeRequirementBox[5].color = requirementMet ? Color.white : Color.red;
		}

		PlayOpenRankUnlockSequence();
	}

	/// <summary>
	/// Only one reward popup is shown at a time; the trigger keeps LateUpdate from closing it on
	/// the click that opened it.
	/// </summary>
	public void OnRankAwardPress(int index)
	{
		foreach(GameObject g in rankAwardPopup) { g.SetActive(false); }
		rankAwardPopup[index].SetActive(true);
		popupEnabledTrigger = true;
		ShowRankAwardPopup(index);
	}


	public void ShowRankAwardPopup(int index)
	{
		// The popup's parent starts squashed to 85% height and springs back to full size over 0.3
		// seconds.
		RectTransform rect = rankAwardPopup[index].transform.parent.GetComponent<RectTransform>();
		rect.localScale = new Vector3(1f, 0.85f, 1f);
		rect.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// The request is sent only when the player model reports the award as available, so repeated
	/// presses after collection do nothing here.
	/// </summary>
	public void OnRankAwardCollectPress(int index)
	{
		if(GameMaster.instance.pmc.player.IsRuneRankAwardAvailable(GameMaster.instance.MetaRuleset, (RuneRank)index))
		{
			new CollectRuneRankAwardWebRequest().Send((RuneRank)index);
		}
	}

	/// <summary>
	/// Fade, slide and scale run together over showFadeDuration. Each rune entry then fades in and
	/// punches at an absolute time of runeFadeDelay times its section number plus runeFadeOffset
	/// times its position within the rank.
	/// </summary>
	public void PlayOpenSequence()
	{
		if(openSequence != null)
		{
			openSequence.Kill(false);
			openSequence = null;
		}

		openSequence = DOTween.Sequence();

		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;

		openSequencePending = false;
		mainCanvasGroup.alpha = 0f;
		Tweener tweenFade = mainCanvasGroup.DOFade(1f, showFadeDuration);
		openSequence.Append(tweenFade);

		contentRoot.anchoredPosition = rootAnchoredPosition + new Vector2(0f, showMoveOffset);
		Tweener tweenMove = contentRoot.DOAnchorPos(rootAnchoredPosition, showFadeDuration).SetEase(Ease.InQuad);
		openSequence.Join(tweenMove);

		contentRoot.localScale = new Vector3(1f, showScaleOffset, 1f);
		Tweener tweenScale = contentRoot.DOScale(Vector3.one, showFadeDuration).SetEase(Ease.InQuad);
		openSequence.Join(tweenScale);

		int[] rankStepCount = new int[4];
		foreach (SeasonRuneInfo seasonRune in metaRuleset.SeasonRule.RuneInfo)
		{
			float initialDelay = 0f;
			float runeOffset = 0f;
			float fadeDelay = 0f;
			switch (seasonRune.Rank)
			{
				case RuneRank.RankOne:
					initialDelay = runeFadeDelay;
					rankStepCount[0]++;
					// For example, with runeFadeDelay 0.2 and runeFadeOffset 0.05, the second
					// rank-two rune starts at 0.4 + 0.1 = 0.5 seconds.
					runeOffset = (runeFadeOffset * rankStepCount[0]);
					break;
				case RuneRank.RankTwo:
					initialDelay = runeFadeDelay * 2f;
					rankStepCount[1]++;
					runeOffset = (runeFadeOffset * rankStepCount[1]);
					break;
				case RuneRank.RankThree:
					initialDelay = runeFadeDelay * 3f;
					rankStepCount[2]++;
					runeOffset = (runeFadeOffset * rankStepCount[2]);
					break;
				case RuneRank.Clan:
					initialDelay = runeFadeDelay * 4f;
					rankStepCount[3]++;
					runeOffset = (runeFadeOffset * rankStepCount[3]);
					break;
				default:
					initialDelay = runeFadeDelay;
					runeOffset = runeFadeOffset;
					break;
			}

			fadeDelay = (initialDelay) + (runeOffset);
			
			RuneProgressEntryUI entry = runeEntryUIs[seasonRune.RuneId];
			entry.mainCanvasGroup.alpha = 0f;
			Tweener tweenRuneEntry = entry.mainCanvasGroup.DOFade(1f, runeFadeDuration);
			// Insert places the tween at an absolute time, so entries overlap one another and the
			// panel tweens rather than queuing after them.
			openSequence.Insert(fadeDelay, tweenRuneEntry);

			Tweener punchScale = entry.contentParent.DOPunchScale(Vector3.one * runePunchScale, runePunchDuration, 10, 1f);
			openSequence.Insert(fadeDelay, punchScale);
		}

		foreach(Image img in rankUnlockIcons)
		{
			img.gameObject.SetActive(false);
		}

		// The lambda reads rankUnlockPending when it runs, so a value cleared in between is passed
		// as -1.
		if(rankUnlockPending > -1)
		{
			openSequence.AppendCallback(() => {
				PlayRankUnlockSequence((RuneRank)rankUnlockPending);
			});
		}

		openSequence.Play();
	}

	/// <summary>
	/// Appended tweens run one after another, so with fadeToBlack the close takes twice
	/// hideFadeDuration; Hide runs in the last step.
	/// </summary>
	public void PlayCloseSequence(bool fadeToBlack)
	{
		if(closeSequence != null)
		{
			closeSequence.Kill(false);
			closeSequence = null;
		}

		closeSequence = DOTween.Sequence();
		faderImage.gameObject.SetActive(true);
		faderImage.color = Color.clear;
		if(fadeToBlack)
		{
			Tweener tweenFade = faderImage.DOColor(Color.black, hideFadeDuration);
			closeSequence.Append(tweenFade);
		}

		Tweener tweenCanvasFade = mainCanvasGroup.DOFade(0f, hideFadeDuration);
		closeSequence.Append(tweenCanvasFade);

		closeSequence.AppendCallback(() => {
			Hide();
		});

		closeSequence.Play();
	}

	/// <summary>
	/// Returns the highest unlocked rank whose PlayerPrefs key Unlock{i}Seen is missing or below
	/// the current season id, or -1. Every such key is updated, so if ranks 1 and 2 are both new,
	/// both are marked and only 2 is returned. Rank 0 is checked even without an unlock rule; other
	/// ranks need one.
	/// </summary>
	public int CheckRankUnlockSeen()
	{
		int seasonId = GameMaster.instance.pmc.player.Season.SeasonId;
		Player player = GameMaster.instance.pmc.player;
		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;

		int highestRankUnlocked = -1;

		for(int i = 0; i <= 3; i++)
		{
			if(!player.IsRuneRankUnlocked(metaRuleset, (RuneRank)i))
			{
				continue;
			}	

			RuneRankUnlockRequirement rankReq = metaRuleset.SeasonRule.RuneRankUnlocks.Find(r => (int)r.Rank == i);

			if(rankReq == null && i != 0)
			{
				continue;
			}
			
			if(!PlayerPrefs.HasKey(string.Format("Unlock{0}Seen", i)) || PlayerPrefs.GetInt(string.Format("Unlock{0}Seen", i)) < seasonId)
			{
				PlayerPrefs.SetInt(string.Format("Unlock{0}Seen", i), seasonId);
				highestRankUnlocked = i;
			}
		}

		return highestRankUnlocked;
	}

	/// <summary>
	/// Opens the requirement popup, punches each visible requirement box in turn, closes the popup,
	/// then fades in a lock icon over the rank, shakes it, swaps it to the unlock sprite with
	/// particles and screen shake, and finally punches each of the rank's runes.
	/// </summary>
	public void PlayRankUnlockSequence(RuneRank rank)
	{
		if(rankUnlockSequence != null)
		{
			rankUnlockSequence.Kill(false);
			rankUnlockSequence = null;
		}

		rankUnlockSequence = DOTween.Sequence();

		OnRankInfoPress((int)rank);
		// The wait covers the popup's open tween before the checkmarks animate.
		rankUnlockSequence.AppendInterval(rankUnlockShowDuration + checkmarkPunchDuration);

		int requirementInt = 1;
		for(int i = 0; i < runeRequirementBox.Length; i++)
		{
			if(runeRequirementBox[i].IsActive())
			{
				RectTransform rect = runeRequirementBox[i].GetComponent<RectTransform>();
				rect.localScale = Vector3.one;
				// Joined at the same start point and offset by SetDelay, so box n starts after n
				// half punch durations.
				Tweener punchScale = rect.DOPunchScale(Vector3.one * checkmarkPunchScale, checkmarkPunchDuration, 5, 0.25f)
					.SetDelay(requirementInt * (checkmarkPunchDuration * 0.5f))
					.OnPlay(()=>{
						AudioManager.instance.PlayUISound(unlockRankCheckSound);
					});
				rankUnlockSequence.Join(punchScale);
				requirementInt += 1;
			}
		}

		// requirementInt starts at 1, so a value below 3 means at most one box was punched, and
		// the wait grows from 0.5 to 1.5 seconds.
		float lockDelay = 0.5f;
		if(requirementInt < 3)
		{
			lockDelay += 1;
		}
		rankUnlockSequence.AppendInterval(lockDelay);

		GameObject rankInfoButton = runeInfoButtons[(int)rank];
		rankUnlockSequence.AppendCallback(()=>{
			rankInfoButton.SetActive(false);
			PlayCloseRankUnlockSequence();
		});

		Image lockIcon = rankUnlockIcons[(int)rank];
		lockIcon.gameObject.SetActive(true);
		lockIcon.sprite = rankLockSprite;
		Color finalColor = SpriteManager.instance.runeRankColors[(int)rank];
		Color transparentColor = new Color(finalColor.r, finalColor.g, finalColor.b, 0f);
		lockIcon.color = transparentColor;
		Tweener colorFade = lockIcon.DOColor(finalColor, rankUnlockFadeDuration);
		rankUnlockSequence.Append(colorFade);

		RectTransform lockRect = lockIcon.GetComponent<RectTransform>();
		// The icon is parented to the rank's target to zero its position there, then returned to
		// its own parent while keeping that world position.
		Transform origParent = lockRect.parent;
		lockRect.SetParent(rankUnlockTargets[(int)rank]);
		lockRect.anchoredPosition = Vector2.zero;
		lockRect.SetParent(origParent, true);
		lockRect.localScale = Vector3.one * 0.5f;
		Tweener lockScale = lockRect.DOScale(Vector3.one, rankUnlockScaleDuration);
		rankUnlockSequence.Join(lockScale);

		Tweener lockShake = lockRect.DOShakeAnchorPos(rankUnlockScaleDuration + 0.5f, Vector2.one * 15f, 10, 90f);
		rankUnlockSequence.Join(lockShake);

		rankUnlockSequence.AppendCallback(()=>{
			lockIcon.sprite = rankUnlockSprite;

			ParticleSystem unlockPS = UnityEngine.Object.Instantiate(rankUnlockEffect, lockRect);
			ParticleSystem[] alphaPSs = unlockPS.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in alphaPSs)
			{
				ParticleSystem.MainModule mm = ps.main;
				mm.startColor = SpriteManager.instance.runeRankColors[(int)rank];
			}
			unlockPS.Play();
			ParticleSystem.MainModule psMain = unlockPS.main;
			UnityEngine.Object.Destroy(unlockPS.gameObject, psMain.duration);

			contentRoot.DOShakeAnchorPos(rankUnlockShakeDuration, rankUnlockShakeStrength, rankUnlockShakeVibrato, 90f);

			AudioManager.instance.PlayUISound(unlockRankSound);
			Image[] unlockRankImages = null;
			switch(rank)
			{
				case RuneRank.RankOne:
					unlockRankImages = rankOneImages;
					break;
				case RuneRank.RankTwo:
					unlockRankImages = rankTwoImages;
					break;
				case RuneRank.RankThree:
					unlockRankImages = rankThreeImages;
					break;
				case RuneRank.Clan:
					unlockRankImages = clanRankImages;
					break;
			}

			foreach(Image img in unlockRankImages)
			{
				img.material = null;
			}
		});

		Tweener unlockPunch = lockRect.DOPunchScale(Vector3.one * rankUnlockPunchScale, rankUnlockPunchDuration, 5, 0.25f);
		rankUnlockSequence.Append(unlockPunch);

		Tweener fadeLock = lockIcon.DOColor(transparentColor, rankUnlockFadeDuration);
		// Append returns the sequence, so this OnComplete applies to the whole unlock sequence and
		// hides the lock icon only after the rune punches finish.
		rankUnlockSequence.Append(fadeLock).OnComplete(()=>{
			lockIcon.gameObject.SetActive(false);
		});

		MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
		Player player = GameMaster.instance.pmc.player;
		foreach (SeasonRuneInfo seasonRune in metaRuleset.SeasonRule.RuneInfo)
		{
			if(seasonRune.Rank == rank)
			{
				RuneProgressEntryUI runeEntry = runeEntryUIs[seasonRune.RuneId];
				// Each rune is re-initialized as unlocked when its punch starts, so the runes
				// switch on one after another.
				Tweener punchScale = runeEntry.contentParent.DOPunchScale(Vector3.one * runePunchScale, runePunchDuration, 10, 1f).OnPlay(()=>{
					runeEntry.Initialize(seasonRune, player, this, true);
				});
				rankUnlockSequence.Append(punchScale);
			}
		}

		// The last step clears the pending rank, which lets later RefreshRunes calls run again.
		rankUnlockSequence.AppendCallback(()=>{rankUnlockPending = -1;});

		rankUnlockSequence.Play();
	}

	public void PlayOpenRankUnlockSequence()
	{
		if(rankUnlockOpenSequence != null)
		{
			rankUnlockOpenSequence.Kill(false);
			rankUnlockOpenSequence = null;
		}

		rankUnlockOpenSequence = DOTween.Sequence();

		rankUnlockDimmer.color = Color.clear;
		// The dimmer fades to half-opaque black while the panel grows from 75% to full height.
		Tweener dimmerFade = rankUnlockDimmer.DOColor(new Color(0f, 0f, 0f, 0.5f), rankUnlockShowDuration);
		rankUnlockOpenSequence.Append(dimmerFade);

		rankUnlockRect.localScale = new Vector3(1f, 0.75f, 1f);
		Tweener tweenOpen = rankUnlockRect.DOScaleY(1f, rankUnlockShowDuration).SetEase(rankUnlockShowEase);
		rankUnlockOpenSequence.Join(tweenOpen);

		rankUnlockOpenSequence.Play();
	}

	public void PlayCloseRankUnlockSequence()
	{
		if(rankUnlockCloseSequence != null)
		{
			rankUnlockCloseSequence.Kill(false);
			rankUnlockCloseSequence = null;
		}

		rankUnlockCloseSequence = DOTween.Sequence();

		rankUnlockDimmer.color = new Color(0f, 0f, 0f, 0.5f);
		Tweener dimmerFade = rankUnlockDimmer.DOColor(Color.clear, rankUnlockHideDuration);
		rankUnlockCloseSequence.Append(dimmerFade);

		rankUnlockRect.localScale = Vector3.one;
		Tweener tweenClose = rankUnlockRect.DOScaleY(0.75f, rankUnlockHideDuration).SetEase(rankUnlockHideEase);
		rankUnlockCloseSequence.Join(tweenClose);

		// After closing, the runes are refreshed only when no unlock is pending; during an unlock,
		// the sequence's own rune punches update the entries instead.
		rankUnlockCloseSequence.AppendCallback(()=>{
			CloseRankInfo();
			
			if(rankUnlockPending < 0)
			{
				RefreshRunes();
			}
		});

		rankUnlockCloseSequence.Play();
	}

	public void OnHelpPress()
	{
		helpDisabler.Show();
	}

	public void OnCloseHelpPress()
	{
		helpDisabler.Hide();
	}
	#endregion
}
}
