/*
 * Shows the detail panel for one season rune: its level list, description, buttons and a progress
 * slider. The slider shows either the cooldown or the clan's rune-point progress. Initialize reads
 * player, clan and ruleset state from GameMaster and rebuilds everything. Its early-return guards
 * work with the flags pendingUpgradeAnimation, showCooldownBoost, waitingForUpgradeMessage,
 * pendingRunePointAnimations and lastDonateButtonPressed. Those flags send a refresh into a
 * DOTween upgrade or boost sequence, or hold it back until flying rune points land; each sequence
 * clears its flag and calls Initialize again. A coroutine advances the cooldown slider once a
 * second, and Hide resets every flag and effect.
 */
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Dalvodor.Siege.Game
{
    public class RuneInfoUI : VirtualListScroller
    {
        /// <summary>
        /// Rune-point amounts spent by contribute buttons 0 and 1. Button 2 spends
        /// maxRuneContribute instead.
        /// </summary>
        private int CONTRIBUTE_MIN = 1;
        private int CONTRIBUTE_MID = 10;
        [HideInInspector]
        public int lastDonateButtonPressed = -1;

        public RuneInfoListEntryUI listPrefab;
        public InfoStatUI infoStatUiPrefab;
        public RuneProgressEntryUI runeDisplay;

        public TextMeshProUGUI runeNameLabel;
        public TextMeshProUGUI runeLevelLabel;
        public TextMeshProUGUI runeDescriptionLabel;
        public TextMeshProUGUI sliderLabel;
        public TextMeshProUGUI boostLabel;
        public TextMeshProUGUI boostAmountLabel;
        public TextMeshProUGUI upgradeLabel;
        public TextMeshProUGUI upgradeAmountLabel;
        public TextMeshProUGUI useLabel;
        public TextMeshProUGUI statsTitle;
        public TextMeshProUGUI[] contributeButtonLabels;
        public TextMeshProUGUI[] textColorables;
        public TextMeshProUGUI[] unlockRewardNameLabels;


        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;
        public Image upgradeButton;
        public Image boostCooldownButton;
        public Image selectButtonImage;
        public GameObject clanSymbol;
        public GameObject upgradeSymbol;
        public GameObject upgradeContainer;
        public GameObject contributorContainer;
        public GameObject sliderContainer;
        public GameObject buttonContainer;
        public GameObject contributeButtonContainer;
        public GameObject selectTab;
        public GameObject statPopup;
        public GameObject infoButton;
        public GameObject infoPointer;
        public GameObject popupBorder;
        public Image[] contributeButtons;
        public Image[] imageColorables;
        public RectTransform upgradeEntriesContainer;
        public RectTransform statGrid;
        public Slider slider;
        public Image sliderFill;
        public Image sliderGlow;

        public Color[] darkRowColors;
        public Color boostValueColor;
        bool inCooldown;
        /// <summary>
        /// Set in the frame OnInfoPress opens the stat popup, so the same pointer release does not
        /// make LateUpdate close the popup again.
        /// </summary>
        bool popupEnabledTrigger;
        /// <summary>
        /// Amount for the third contribute button: the smaller of the player's rune points and what
        /// the clan still needs for the current level.
        /// </summary>
        int maxRuneContribute;
        /// <summary>
        /// Member list from OnClanInfoUpdated. OnContributeTogglePress uses it to turn contributor
        /// profile ids into display names and does nothing while it is null.
        /// </summary>
        ClanInfoPayload clanInfo;

        public List<RuneInfoListEntryUI> contributorEntries { get; set; }
        public SeasonRuneInfo runeInfo { get; set; }

        RuneSelectionUI runeUI;

        #region Animation

        // Open/Close
        [Header("Animation")]
        public Image dimmer;
        public RectTransform contentRect;
        public RectTransform contentMoveTarget;
        public Vector2 contentStartPos;
        public float showFadeDuration;
        public float showMoveOffset;
        public Ease showMoveEase;
        public float showScaleDuration;
        public Ease showScaleEase;
        public float hideFadeDuration;
        public float hideMoveOffset;
        public Ease hideMoveEase;
        public float hideScaleDuration;
        public Ease hideScaleEase;

        Sequence openSequence;
        Sequence closeSequence;

        // Upgrade Collect
        public RectTransform runePointPrefab;
        public RectTransform runePointTarget;
        public float runePointOffsetOrigin;
        public float runePointOffsetTarget;
        public float runePointPunchScale;
        public float runePointPunchDuration;
        public int maxAnimatedPoints;

        public ParticleSystem[] upgradeEffects;
        public ParticleSystem donateEffect;
        public ParticleSystem cooldownCompleteEffect;
        public ParticleSystem blipGlowEffect;

        public float upgradeMoveDuration;
        public AnimationCurve upgradeMoveXCurve;
        public AnimationCurve upgradeMoveYCurve;

        public float upgradeIconShakeStrength;
        public int upgradeIconShakeVibrato;

        public float upgradeScaleDownDuration; // To 1 before UI change
        public float upgradeScaleDownAmount;
        public float upgradeScaleUpDuration; // From 1 after UI change
        public AnimationCurve upgradeScaleUpCurve;

        public float upgradePointDestroyDelay;

        public float upgradePunchScale;
        public float upgradePunchDuration;
        public float upgradePunchDelay;

        public int upgradeShakeVibrato;
        public Vector2 upgradeShakeDurationRange;
        public Vector2 upgradeShakeRange;

        public TextMeshProUGUI upgradeLevelTextSmall;
        public TextMeshProUGUI upgradeLevelTextLarge;
        public float upgradeLevelTextDuration;
        public float upgradeLevelTextScaleSmall;
        public float upgradeLevelTextScaleLarge;

        public float buttonContainerPreferredHeight;

        // Cooldown Boost
        public float cooldownBoostDuration;
        public ParticleSystem cooldownBoostEffectPrefab;

        // SFX
        public string upgradeStartSound;
        public string upgradeApplySound;
        public string runePointStartSound;
        public string runePointApplySound;
        public string cooldownBoostSound;
        public string cooldownEndSound;

        /// <summary>
        /// Flags read by Initialize. pendingUpgradeAnimation makes the next Initialize play the
        /// upgrade sequence, and showCooldownBoost makes it play the boost sequence. While
        /// waitingForUpgradeMessage is set or pendingRunePointAnimations is above zero, Initialize
        /// is skipped.
        /// </summary>
        public bool pendingUpgradeAnimation { get; set; }
        public bool waitingForUpgradeMessage { get; set; }
        public bool showCooldownBoost { get; set; }
        public int pendingRunePointAnimations { get; set; }

        /// <summary>
        /// List entry for the rune's current level, found during Initialize. The upgrade sequence
        /// punches its label and check mark; it stays null for a locked rune.
        /// </summary>
        RuneInfoListEntryUI highestUpgradedEntry;

        /// <summary>
        /// upgradePlaying covers the whole upgrade sequence. upgradeRefreshPending blocks
        /// Initialize from the start of that sequence until its mid-point refresh callback.
        /// </summary>
        bool upgradePlaying;
        bool upgradeRefreshPending;
        RectTransform upgradeRunePointIcon;
        ParticleSystem upgradeRuneEffect;
        ParticleSystem upgradeBlipEffect;
        Sequence upgradeSequence;

        ParticleSystem cooldownBoostEffect;
        Sequence cooldownBoostSequence;
        Coroutine countdownCoroutine;
        /// <summary>
        /// Remaining cooldown from the latest countdown tick. PlayCooldownBoostSequence animates
        /// the slider and label from this value down to the boosted value.
        /// </summary>
        TimeSpan currentTimeRemaining;
        bool cooldownBoostPlaying;

        /// <summary>
        /// Rune-point icons still in flight. Clearing this list stops their arrival callbacks from
        /// triggering a refresh.
        /// </summary>
        List<GameObject> animatingRunePoints = new List<GameObject>();
        string boostColorString;

        /// <summary>
        /// Kept so each arriving rune point can kill the previous punch before starting a new one
        /// from scale one.
        /// </summary>
        Tween runePointApplyPunch;

        /// <summary>
        /// currentClanCost and currentClanSpent hold the per-level clan cost and progress. Each
        /// arriving rune point adds one to currentClanSpent, so the slider counts up before the
        /// real refresh.
        /// </summary>
        int currentUpgradeCost;
        int currentClanCost;
        int currentClanSpent;
        #endregion

        /// <summary>
        /// Closes the stat popup and its pointer on any mouse-button release or first-touch end.
        /// The exception is the frame in which the popup was opened. Because &amp;&amp; binds
        /// tighter than ||, the test reads "mouse up, or a touch whose first touch ended".
        /// </summary>
        public void LateUpdate()
        {
            if (statPopup.activeSelf && !popupEnabledTrigger) {
                if (Input.GetMouseButtonUp (0) || Input.touchCount > 0 && Input.GetTouch (0).phase == TouchPhase.Ended) {
                    statPopup.SetActive (false);
                    infoPointer.SetActive (false);
                }
            }
            popupEnabledTrigger = false;
        }

        /// <summary>
        /// Kills any running upgrade or boost sequence, destroys their spawned effects and hides
        /// in-flight rune points. It resets every flag so the next Initialize takes the normal
        /// path. lastDonateButtonPressed is cleared before the greyscale call, so the buttons then
        /// reflect only the point balance.
        /// </summary>
        public void Hide()
        {
            if (upgradePlaying)
                upgradeSequence.Kill();

            CleanupUpgradeEffects();
            CleanupAnimatingRunePoints();
            pendingUpgradeAnimation = false;
            upgradePlaying = false;
            upgradeRefreshPending = false;
            waitingForUpgradeMessage = false;
            lastDonateButtonPressed = -1;
            pendingRunePointAnimations = 0;
            SetContributeButtonsGreyscale();

			if (cooldownBoostPlaying)
				cooldownBoostSequence.Kill();

			CleanupCooldownBoostEffects();
			showCooldownBoost = false;
			cooldownBoostPlaying = false;

			gameObject.SetActive(false);
        }

        public void Initialize(SeasonRuneInfo runeInfo, RuneSelectionUI runeUI)
        {
            // The order of the guards matters. Refreshes are ignored while a server reply or
            // flying points are outstanding. A pending upgrade animation takes over before the
            // donation check. A pending boost animation runs only when no upgrade or donation work
            // is in progress.
            if (waitingForUpgradeMessage || pendingRunePointAnimations > 0)
                return;

            if (pendingUpgradeAnimation) {
				PlayUpgradeSequence (runeInfo, runeUI);
				return;
            }

            // upgradeRefreshPending blocks refreshes during the first half of PlayUpgradeSequence.
            // Its own callback clears the flag and then calls Initialize, which is how the refresh
            // gets through.
            if (upgradeRefreshPending || lastDonateButtonPressed != -1)
                return;

            if (showCooldownBoost)
            {
                PlayCooldownBoostSequence(runeInfo, runeUI);
                return;
            }

            this.runeInfo = runeInfo;
            this.runeUI = runeUI;

            bool battlePending = runeUI.battlePending;
            int runeId = runeInfo.RuneId;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = pmc.player;
            MetaRuleset mRules = GameMaster.instance.MetaRuleset;
            BattleRuleset bRules = GameMaster.instance.BattleRuleset;
            MetaRuneRule runeRule = mRules.GetRuneRule(runeInfo.RuneId);
            RuneRule battleRule = bRules.GetRuneRule(runeInfo.RuneId);
            DateTime clientTime = GameMaster.instance.ClientTimeUTC();

            bool runeRankUnlocked = player.IsRuneRankUnlocked(mRules, runeInfo.Rank);
            bool runeUnlocked = player.IsRuneUnlocked(runeInfo.RuneId);
            int runeLevel = player.GetRuneDisplayLevel(runeInfo.RuneId);
            bool runeUpgradeable = player.IsRuneUpgradeable(mRules, bRules, runeInfo.RuneId);
            bool clanRune = runeInfo.Rank == RuneRank.Clan;
            // A locked rune is never reported as cooling down, whatever IsRuneReady returns.
            bool runeInCooldown = !player.IsRuneReady(runeRule, runeInfo.RuneId, clientTime) && runeUnlocked;

            // Null when the player has no clan or the clan has no record for this rune. The code
            // below then falls back to the player's own rune record.
            ClanRuneStat clanRuneStat = pmc.playerClan == null ? null : pmc.playerClan.Season.Runes.Find(r => r.RuneId == runeInfo.RuneId);

            int cooldownMinuteBoost = player.GetGemCostToBoostRuneCooldown(mRules, runeInfo.RuneId, clientTime);

            RuneStat playerRune = null;
            // If the list held the same id twice, the last match would win.
            foreach (var rune in player.Season.Runes)
            {
                if (rune.RuneId == runeInfo.RuneId)
                    playerRune = rune;
            }

            // Number of levels already finished. For clan runes it is the clan level (floored at
            // zero) plus one if the player has unlocked the rune. Otherwise it is the player's
            // level plus one, floored at zero. For example, a personal rune at Level 2 gives 3,
            // and Level -1 gives 0.
            int fullCompletedLevelCount = 0;

            if (clanRuneStat != null)
            {
                fullCompletedLevelCount = Math.Max(0, clanRuneStat.Level) + (runeUnlocked ? 1 : 0);
            }
            else if (playerRune != null)
            {
                fullCompletedLevelCount = Math.Max(0, playerRune.Level + 1);
            }

            // The index is clamped to the last Cost entry. With five costs and a count of 7,
            // Cost[4] is used, so a finished rune never reads past the array.
            int upgradeCost = runeInfo.Cost[Math.Min(fullCompletedLevelCount, runeInfo.Cost.Length - 1)];
            bool runeMaxLevel = playerRune != null && playerRune.Level == bRules.MatchRuleset.RuneLevels - 1;
            bool runeCooldownBoosted = playerRune != null && playerRune.CooldownBoosted;

            // Removes the previous level rows but keeps the children named "UpgradesLabel" and
            // "Spacer". The loop walks backwards so child indices stay valid while destroying.
            for (int i = upgradeEntriesContainer.childCount - 1; i >= 0; i--)
            {
                if (upgradeEntriesContainer.GetChild(i).name != "UpgradesLabel" && upgradeEntriesContainer.GetChild(i).name != "Spacer")
                    Destroy(upgradeEntriesContainer.GetChild(i).gameObject);
            }

            highestUpgradedEntry = null;

            // Builds one row per rune level. Row i counts as unlocked when the display level is
            // above i. Unlocked rows use the rank colour with its saturation halved; locked rows
            // use the dark colour for the rank.
            for (int i = 0; i < bRules.MatchRuleset.RuneLevels; i++)
            {
                RuneInfoListEntryUI newEntry = Instantiate(listPrefab, upgradeEntriesContainer);
                bool levelUnlocked = runeLevel > i;
                string descriptor = new SiegeRuneImplementation().GetRuneUpgradeStat(runeId, i, player.DisplayLevel());
                Color descriptorColor = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];
                Color.RGBToHSV(descriptorColor, out float descriptorH, out float descriptorS, out float descriptorV);
                descriptorColor = Color.HSVToRGB(descriptorH, descriptorS / 2, descriptorV);
                int contentValue = runeInfo.Cost[Mathf.Min(i, runeInfo.Cost.Length - 1)];

                // For clan runes each Cost entry is treated as a running total, so the row shows
                // the difference from the previous level. With Cost {100, 250, 450}, row 2 shows
                // 150 and row 3 shows 200.
                if (clanRune)
                    contentValue = runeInfo.Cost[Mathf.Min(i, runeInfo.Cost.Length - 1)] - (i == 0 ? 0 : runeInfo.Cost[i - 1]);

                newEntry.Initialize(i + 1, descriptor, contentValue, levelUnlocked, levelUnlocked ? descriptorColor : darkRowColors[(int)runeInfo.Rank]);

                // Together with runeLevel > i, this holds only when i equals runeLevel - 1. So
                // with display level 3 the third row (i = 2) is chosen.
                if (levelUnlocked && runeLevel <= i + 1)
                    highestUpgradedEntry = newEntry;
            }

            runeDisplay.Initialize(runeInfo, player, runeUI, runeRankUnlocked, false);

            runeNameLabel.text = ScriptLocalization.Get(string.Format("RuneName_{0}", runeInfo.RuneId));
            // A display level of 0 shows the localized "Locked" text instead of a number.
            runeLevelLabel.text = runeLevel > 0 ? string.Format(ScriptLocalization.Get("LevelDisplay"), runeLevel.ToString("N0"))
                                                    : ScriptLocalization.Get("Locked");
            // The two overlay level labels are hidden here; only PlayUpgradeSequence makes them
            // visible.
            upgradeLevelTextSmall.color = Color.clear;
            upgradeLevelTextLarge.color = Color.clear;
            runeDescriptionLabel.text = new SiegeRuneImplementation().GetRuneDescription(player.DisplayLevel(), player.GetRuneDisplayLevel(runeInfo.RuneId) - 1, runeInfo.RuneId);

            TimeSpan runeCooldown = player.GetRuneCooldownRemaining(runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC());
            boostAmountLabel.text = string.Format("{0} <sprite=\"Gem\" index=0>", cooldownMinuteBoost.ToString("N0"));
            upgradeLabel.text = runeUnlocked ? ScriptLocalization.Get("Upgrade")
                                             : ScriptLocalization.Get("Unlock");
            // Cost of the next personal upgrade, indexed by display level and clamped like above.
            // ShowUpgradeRunePoints uses it as the number of rune points to fly.
            currentUpgradeCost = runeInfo.Cost[Mathf.Min(runeLevel, runeInfo.Cost.Length - 1)];
            upgradeAmountLabel.text = string.Format("{0} <sprite=\"RunePoints\" index=0>", currentUpgradeCost.ToString("N0"));
            useLabel.text = pmc.selectedRuneId == runeInfo.RuneId ? ScriptLocalization.Get("Deselect")
                                                                  : ScriptLocalization.Get("Select");

            if (clanRune && pmc.playerClan != null)
            {
                // Each clan sprite index is clamped to the range 1..Count-1, so entry 0 of these
                // sprite lists is never picked.
                clanIcon.sprite = SpriteManager.instance.clanIcons[Mathf.Clamp(pmc.playerClan.Icon, 1, SpriteManager.instance.clanIcons.Count - 1)];
                clanBorder.sprite = SpriteManager.instance.clanBorders[Mathf.Clamp(pmc.playerClan.Border, 1, SpriteManager.instance.clanBorders.Count - 1)];
                clanBackground.sprite = SpriteManager.instance.clanBackgrounds[Mathf.Clamp(pmc.playerClan.Background, 1, SpriteManager.instance.clanBackgrounds.Count - 1)];
            }

            // The clan badge's parent shows only for a clan rune of a player who is in a clan.
            // clanSymbol and upgradeSymbol are reset here because OnContributeTogglePress flips
            // them.
            clanSymbol.transform.parent.gameObject.SetActive(clanRune && pmc.playerClan != null);
            clanSymbol.SetActive(true);
            upgradeSymbol.SetActive(false);
            upgradeContainer.SetActive(true);
            contributorContainer.SetActive(false);
            // The slider is shown for a cooldown countdown, or for the clan's progress on a clan
            // rune that is not at max level.
            sliderContainer.SetActive(runeInCooldown || (!runeMaxLevel && clanRune && pmc.playerClan != null));

            // A panel being opened fresh starts the slider at zero instead of the value left from
            // the last rune shown.
            if (gameObject.activeInHierarchy == false)
                slider.value = 0.0f;

            // Three layouts follow: cooldown, upgradeable (clan or personal), and max level.
            if (runeInCooldown)
            {
                // Boosting is offered once per cooldown. The button is greyed when the gem cost
                // exceeds the player's gems, but it stays pressable.
                boostCooldownButton.gameObject.SetActive(!runeCooldownBoosted);
                boostCooldownButton.material = cooldownMinuteBoost > player.PlayerProgress.Gems ? SpriteManager.instance.grayscaleMat : null;
                upgradeButton.gameObject.SetActive(false);
                contributeButtonContainer.SetActive(false);
                sliderLabel.text = string.Format(ScriptLocalization.Get("BoostCooldown") + " {0}", UIStringUtils.TimeStringForSeconds(runeCooldown, true, true));
            }
            else if (!runeMaxLevel)
            {
                if (clanRune)
                {
                    boostCooldownButton.gameObject.SetActive(false);
                    upgradeButton.gameObject.SetActive(false);
                    contributeButtonContainer.SetActive(pmc.playerClan != null);
                    // Turns the running-total costs into progress within the current level. With
                    // Cost {100, 250, 450}, a clan at level 1, the rune unlocked and 330 spent:
                    // count 2, upgradeCost 450-250=200, totalSpent 330-250=80, so the slider shows
                    // 80/200.
                    upgradeCost -= fullCompletedLevelCount == 0 ? 0 : runeInfo.Cost[fullCompletedLevelCount - 1];
                    int totalSpent = clanRuneStat == null ? 0 : clanRuneStat.RunePointsSpent - (fullCompletedLevelCount == 0 ? 0 : runeInfo.Cost[fullCompletedLevelCount - 1]);
                    sliderLabel.text = string.Format(ScriptLocalization.Get("Upgrade") + " {0}", string.Format("{0}/{1}", totalSpent.ToString("N0"), upgradeCost.ToString("N0")));
                    slider.maxValue = upgradeCost;
                    slider.value = totalSpent;

                    currentClanCost = upgradeCost;
                    currentClanSpent = totalSpent;
                    // With 45 player points and 120 still needed, the max button offers 45.
                    maxRuneContribute = Mathf.Min(player.Season.RunePoints, upgradeCost - totalSpent);

                    contributeButtonLabels[0].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", CONTRIBUTE_MIN.ToString("N0"));
                    contributeButtonLabels[1].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", CONTRIBUTE_MID.ToString("N0"));
                    contributeButtonLabels[2].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", maxRuneContribute.ToString("N0"));

                    // The middle button needs at least CONTRIBUTE_MID available. The max button is
                    // hidden when it would repeat another button's amount. A max of 10 shows
                    // buttons 0 and 1; a max of 5 shows buttons 0 and 2; a max of 1 shows button 0
                    // only.
                    contributeButtons[1].gameObject.SetActive(maxRuneContribute >= CONTRIBUTE_MID);
                    contributeButtons[2].gameObject.SetActive(maxRuneContribute > 1 && maxRuneContribute != CONTRIBUTE_MID);

                    contributeButtons[0].material = player.Season.RunePoints >= CONTRIBUTE_MIN ? null : SpriteManager.instance.grayscaleMat;
                    contributeButtons[1].material = player.Season.RunePoints >= CONTRIBUTE_MID ? null : SpriteManager.instance.grayscaleMat;
                    contributeButtons[2].material = player.Season.RunePoints > 0 ? null : SpriteManager.instance.grayscaleMat;
                }
                else
                {
                    boostCooldownButton.gameObject.SetActive(false);
                    // A personal rune shows the upgrade button only when its rank is unlocked. If
                    // the rune can't be upgraded, the button is greyed; OnRuneUpgradePress then
                    // shows a message instead of sending the request.
                    upgradeButton.gameObject.SetActive(runeRankUnlocked);
                    upgradeButton.material = runeUpgradeable ? null : SpriteManager.instance.grayscaleMat;
                    contributeButtonContainer.SetActive(false);
                }
            }
            else
            {
                boostCooldownButton.gameObject.SetActive(false);
                upgradeButton.gameObject.SetActive(false);
                upgradeButton.material = runeUpgradeable ? null : SpriteManager.instance.grayscaleMat;
                contributeButtonContainer.SetActive(false);
            }

            // The select tab appears only when a battle is pending and the rune is unlocked. It is
            // greyed during cooldown, and OnSelectionPress then explains why.
            selectTab.SetActive(battlePending && runeUnlocked);
            selectButtonImage.material = runeInCooldown ? SpriteManager.instance.grayscaleMat : null;

            // Restores the height that PlayCooldownBoostSequence shrinks to 1. The container is
            // shown only when one of its two buttons is visible.
            buttonContainer.GetComponent<LayoutElement>().preferredHeight = buttonContainerPreferredHeight;
            buttonContainer.SetActive(boostCooldownButton.gameObject.activeSelf || upgradeButton.gameObject.activeSelf);

            foreach (var label in textColorables)
                label.color = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];
            foreach (var image in imageColorables)
                image.color = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];

            // The info button appears only for runes that GetCardStatId maps to a card.
            infoButton.SetActive(GetCardStatId(runeInfo.RuneId) != 0);
            gameObject.SetActive(true);

            // Any previous countdown is stopped, so at most one runs. A new one starts only for an
            // owned rune that is cooling down.
            if (countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);

            if (playerRune != null && runeInCooldown)
            {
                countdownCoroutine = StartCoroutine(CooldownCountdown());
            }
        }

        /// <summary>
        /// Refreshes the cooldown display once per real-time second, so it keeps running when
        /// Time.timeScale changes. The do-while runs the body once even when no time remains. After
        /// the loop it rebuilds the upgrade or contribute buttons, hides the boost button, plays
        /// the completion effect and plays the end sound.
        /// </summary>
        IEnumerator CooldownCountdown()
        {
            string boostValueColorHex = ColorUtility.ToHtmlStringRGBA(boostValueColor);

            do
            {
                inCooldown = true;

                Player player = GameMaster.instance.pmc.player;
                MetaRuleset mRules = GameMaster.instance.MetaRuleset;
                MetaRuneRule runeRule = mRules.GetRuneRule(runeInfo.RuneId);
                currentTimeRemaining = player.GetRuneCooldownRemaining(runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC());

                // A boost removes at most half the rune's cooldown. With CooldownMinutes 60 the
                // cap is 30 minutes, and with 12 minutes left the label offers -12 minutes.
                TimeSpan maxCooldownReduction = new TimeSpan(0, runeRule.CooldownMinutes / 2, 0);
                TimeSpan boostBenefit = new TimeSpan(Math.Min(currentTimeRemaining.Ticks, maxCooldownReduction.Ticks));

                sliderLabel.text = UIStringUtils.TimeStringForSeconds(currentTimeRemaining, true, true);
                boostLabel.text = string.Format(ScriptLocalization.Get("BoostCooldown") + "\n{0}", string.Format("<color=#" + boostValueColorHex + ">-{0}</color>", UIStringUtils.TimeStringForSeconds(boostBenefit)));
                // The slider range is the full cooldown in seconds, and its value is the time
                // already elapsed.
                slider.maxValue = runeRule.CooldownMinutes * 60;
                slider.value = slider.maxValue - (float)currentTimeRemaining.TotalSeconds;

                // Tweens one second ahead over one second, so the bar moves smoothly between the
                // once-per-second updates.
                slider.DOValue(slider.value + 1f, 1f).SetEase(Ease.Linear);

                yield return new WaitForSecondsRealtime(1.0f);

            } while (currentTimeRemaining.TotalSeconds > 0);

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player p = pmc.player;
            BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;

            RuneStat playerRune = null;
            foreach (var rune in p.Season.Runes)
            {
                if (rune.RuneId == runeInfo.RuneId)
                    playerRune = rune;
            }

            bool runeMaxLevel = playerRune != null && playerRune.Level == battleRules.MatchRuleset.RuneLevels - 1;
            bool isClanRune = runeInfo.Rank == RuneRank.Clan;

            sliderContainer.SetActive(!runeMaxLevel);

            if (!runeMaxLevel)
            {
                if (isClanRune)
                {
                    ClanRuneStat clanRune = pmc.playerClan == null ? null : pmc.playerClan.Season.Runes.Find(r => r.RuneId == runeInfo.RuneId);
                    bool runeUnlocked = p.IsRuneUnlocked(runeInfo.RuneId);
                    // Same level count and running-total conversion as the clan branch of
                    // Initialize, here without flooring the clan level at zero.
                    int fullCompletedLevelCount = (clanRune == null ? 0 : clanRune.Level) + (runeUnlocked ? 1 : 0);
                    int upgradeCost = runeInfo.Cost[Mathf.Min(fullCompletedLevelCount, runeInfo.Cost.Length - 1)];
                    boostCooldownButton.gameObject.SetActive(false);
                    upgradeButton.gameObject.SetActive(false);
                    contributeButtonContainer.SetActive(true);
                    upgradeCost -= fullCompletedLevelCount == 0 ? 0 : runeInfo.Cost[fullCompletedLevelCount - 1];
                    int totalSpent = clanRune == null ? 0 : clanRune.RunePointsSpent - (fullCompletedLevelCount == 0 ? 0 : runeInfo.Cost[fullCompletedLevelCount - 1]);
                    sliderLabel.text = string.Format(ScriptLocalization.Get("Upgrade") + " {0}", string.Format("{0}/{1}", totalSpent.ToString("N0"), upgradeCost.ToString("N0")));
                    slider.maxValue = upgradeCost;
                    slider.value = totalSpent;
                    maxRuneContribute = Mathf.Min(p.Season.RunePoints, upgradeCost - totalSpent);

                    contributeButtonLabels[0].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", CONTRIBUTE_MIN.ToString("N0"));
                    contributeButtonLabels[1].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", CONTRIBUTE_MID.ToString("N0"));
                    contributeButtonLabels[2].text = string.Format("{0} <sprite=\"RunePoints\" index=0>", maxRuneContribute.ToString("N0"));

                    contributeButtons[1].gameObject.SetActive(maxRuneContribute >= CONTRIBUTE_MID);
                    contributeButtons[2].gameObject.SetActive(maxRuneContribute > 1 && maxRuneContribute != CONTRIBUTE_MID);

                    // Unlike Initialize, greyscale comes from the helper, which also greys every
                    // button while a donation is pending.
                    SetContributeButtonsGreyscale();
                }
                else
                {
                    boostCooldownButton.gameObject.SetActive(false);
                    upgradeButton.gameObject.SetActive(true);
                    contributeButtonContainer.SetActive(false);
                }
            }

            buttonContainer.GetComponent<LayoutElement>().preferredHeight = buttonContainerPreferredHeight;
            // The boost button is never shown after a cooldown ends, so the container depends only
            // on the upgrade button.
            buttonContainer.SetActive(upgradeButton.gameObject.activeSelf);
            inCooldown = false;

            // Optional effect; the null check lets the panel run without one assigned.
            if (cooldownCompleteEffect != null)
                cooldownCompleteEffect.Play();

            AudioManager.instance.PlayUISound(cooldownEndSound);
        }

        public void SetContributeButtonsGreyscale()
        {
            // Returns without changes when GameMaster, its coordinator or the player is absent.
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
            {
                return;
            }

            // While a donation is waiting for its animation, every contribute button is greyed.
            // Otherwise each is greyed when the balance is below its amount, and the max button
            // only at zero points.
            bool pendingAnim = lastDonateButtonPressed != -1;
            Player player = GameMaster.instance.pmc.player;
            contributeButtons[0].material = player.Season.RunePoints < CONTRIBUTE_MIN || pendingAnim ? SpriteManager.instance.grayscaleMat : null;
            contributeButtons[1].material = player.Season.RunePoints < CONTRIBUTE_MID || pendingAnim ? SpriteManager.instance.grayscaleMat : null;
            contributeButtons[2].material = player.Season.RunePoints == 0 || pendingAnim ? SpriteManager.instance.grayscaleMat : null;
        }

        public void OnClanInfoUpdated(ClanInfoPayload clanInfo)
        {
            this.clanInfo = clanInfo;
        }

        /// <summary>
        /// Switches between the upgrade list and the contributor list. Each press rebuilds the
        /// contributor rows through the base scroller's Initialize, ranked by points given.
        /// Contributors missing from clanInfo.members are skipped without using up a rank, and rows
        /// alternate colours by rank parity. Flipping the four objects means two presses return to
        /// the upgrade view.
        /// </summary>
        public void OnContributeTogglePress()
        {
            if (clanInfo == null)
            {
                return;
            }

            ClearContents();
            List<VirtualEntryData> entries = new List<VirtualEntryData>();
            Clan clan = GameMaster.instance.pmc.playerClan;
            ClanRuneStat runeStat = clan.Season.Runes.Find(rs => rs.RuneId == runeInfo.RuneId);

            if (runeStat != null && runeStat.RuneContributions != null)
            {
                int rank = 1;
                // OrderByDescending is stable, so contributors with equal points keep their
                // dictionary order.
                var orderedContributions = runeStat.RuneContributions.OrderByDescending(c => c.Value);
                foreach (var contribution in orderedContributions)
                {
                    var profile = clanInfo.members.Find(m => m.PlayerProfileID == contribution.Key);
                    
                    if (profile == null)
                    {
                        continue;
                    }

                    ContributeEntry entry = new ContributeEntry
                    {
                        rank = rank,
                        color = (rank % 2) == 1 ? SpriteManager.instance.runeRankColors[0] : darkRowColors[0],
                        content = profile.DisplayName,
                        runePoints = contribution.Value,
                        showCheck = false,
                        EntryHeight = defaultEntryHeight
                    };

                    entries.Add(entry);
                    rank += 1;
                }

            }

            Initialize(entries);
            clanSymbol.SetActive(!clanSymbol.activeSelf);
            upgradeSymbol.SetActive(!upgradeSymbol.activeSelf);
            upgradeContainer.SetActive(!upgradeContainer.activeSelf);
            contributorContainer.SetActive(!contributorContainer.activeSelf);
        }

        /// <summary>
        /// Ignored while an upgrade animation is queued or playing, or while rune points are still
        /// flying. The request is sent without setting a flag here; the pending-animation flags are
        /// set elsewhere.
        /// </summary>
        public void OnRuneUpgradePress()
        {
            if (pendingUpgradeAnimation || upgradePlaying || pendingRunePointAnimations > 0)
                return;

            BattleRuleset bRules = GameMaster.instance.BattleRuleset;
            MetaRuleset mRules = GameMaster.instance.MetaRuleset;

            if (!GameMaster.instance.pmc.player.IsRuneUpgradeable(mRules, bRules, runeInfo.RuneId))
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("NotEnoughRunePoints"));
            }
            else
            {
                new UpgradeRuneWebRequest().Send(runeInfo.RuneId);
            }
        }

        /// <summary>
        /// The not-enough-gems popup appears only when gems are short and the YellowSun count is
        /// zero; otherwise the boost request is sent. The countdown is stopped so it can't
        /// overwrite the slider before PlayCooldownBoostSequence animates the change.
        /// </summary>
        public void OnRuneBoostPress()
        {
            if (cooldownBoostPlaying)
                return;

            BattleRuleset bRules = GameMaster.instance.BattleRuleset;
            MetaRuleset mRules = GameMaster.instance.MetaRuleset;
            Player player = GameMaster.instance.pmc.player;

            if ((player.PlayerProgress.Gems < player.GetGemCostToBoostRuneCooldown(mRules, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC()))
                && GameMaster.instance.pmc.player.StoreContents.YellowSun == 0)
            {
                NotEnoughGemsPopup.instance.ShowPopup(GameMaster.instance.pmc);
            }
            else
            {
                new BoostRuneWebRequest().Send(runeInfo.RuneId);

                if (countdownCoroutine != null)
                    StopCoroutine(countdownCoroutine);
            }
        }

        /// <summary>
        /// Counts the rune as unlocked when the player's season list holds it. A ready, unlocked,
        /// unselected rune becomes selected; a selected rune is deselected even during cooldown.
        /// Both cases refresh the selection screen and close the panel, and the other cases show a
        /// message.
        /// </summary>
        public void OnSelectionPress()
        {
            MetaRuneRule runeRule = GameMaster.instance.MetaRuleset.GetRuneRule(runeInfo.RuneId);
            bool runeUnlocked = GameMaster.instance.pmc.player.Season.Runes.Find(r => r.RuneId == runeInfo.RuneId) != null;
            bool runeSelected = GameMaster.instance.pmc.selectedRuneId == runeInfo.RuneId;

            if (GameMaster.instance.pmc.player.IsRuneReady(runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC())
                && runeUnlocked && !runeSelected)
            {
                GameMaster.instance.pmc.selectedRuneId = runeInfo.RuneId;
                runeUI.RefreshSelectedRune();
                PlayCloseSequence();
            }
            else if (!runeUnlocked)
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("RuneNotUnlocked"));
            }
            else if (runeSelected)
            {
                GameMaster.instance.pmc.selectedRuneId = 0;
                runeUI.RefreshSelectedRune();
                PlayCloseSequence();
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("RuneInCooldown"));
            }
        }

        /// <summary>
        /// Ignored while a donation or an upgrade animation is pending. The value starts at
        /// int.MaxValue, so an index other than 0–2 fails the balance check and shows the message.
        /// </summary>
        public void OnContributePress(int buttonIndex)
        {
            if (lastDonateButtonPressed != -1 || pendingUpgradeAnimation)
                return;

            int contributeValue = int.MaxValue;

            if (buttonIndex == 0)
            {
                contributeValue = CONTRIBUTE_MIN;
            }

            if (buttonIndex == 1)
            {
                contributeValue = CONTRIBUTE_MID;
            }

            if (buttonIndex == 2)
            {
                contributeValue = maxRuneContribute;
            }

            if (contributeValue > GameMaster.instance.pmc.player.Season.RunePoints)
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("NoRunePointsAvailable"));
            }
            else
            {
                GameMaster.instance.pmc.SendSpendRunePointsMessage(runeInfo.RuneId, contributeValue);
                // The refresh must come before lastDonateButtonPressed is set, because Initialize
                // returns early once that index is not -1.
                ForceRefreshBeforeDonation();
                lastDonateButtonPressed = buttonIndex;
                SetContributeButtonsGreyscale();
            }
        }

        /// <summary>
        /// Runs Initialize with the rune-point counter zeroed so the counter guard does not skip
        /// it, then restores the counter so flights already in the air are still tracked.
        /// </summary>
        void ForceRefreshBeforeDonation()
        {
            int cachedPendingRunePointAnims = pendingRunePointAnimations;
            pendingRunePointAnimations = 0;
            Initialize(runeInfo, runeUI);
            pendingRunePointAnimations = cachedPendingRunePointAnims;
        }

        /// <summary>
        /// Restarts the open animation. The dimmer fades to 75% black while the content scales from
        /// 0.75 to 1. At the same time the content slides from a point near the tapped rune to
        /// contentStartPos, and the move reuses showScaleDuration.
        /// </summary>
        public void PlayOpenSequence(RectTransform runeRect)
        {
            if (openSequence != null)
            {
                openSequence.Kill();
                openSequence = null;
            }

            openSequence = DOTween.Sequence();

            dimmer.color = Color.clear;
            var openDimmer = dimmer.DOColor(new Color(0f, 0f, 0f, 0.75f), showFadeDuration);
            openSequence.Append(openDimmer);

            contentRect.localScale = Vector3.one * 0.75f;
            var openScale = contentRect.DOScale(1f, showScaleDuration).SetEase(showScaleEase);
            openSequence.Join(openScale);

            contentRect.anchoredPosition = contentStartPos;
            // Parenting the target to runeRect at zero and back with world position kept turns the
            // rune's position into the content parent's anchored space.
            var contentParent = contentMoveTarget.parent;
            contentMoveTarget.SetParent(runeRect);
            contentMoveTarget.anchoredPosition = Vector2.zero;
            contentMoveTarget.SetParent(contentParent, true);
            // With showMoveOffset 0 the slide starts on the rune, and with 1 it starts at the
            // final position.
            contentRect.anchoredPosition = Vector2.Lerp(contentMoveTarget.anchoredPosition, contentStartPos, showMoveOffset);

            var openAnchoredPos = contentRect.DOAnchorPos(contentStartPos, showScaleDuration).SetEase(showMoveEase);
            openSequence.Join(openAnchoredPos);

            openSequence.Play();
        }

        /// <summary>
        /// Destroys upgrade and boost effects and hides flying points first. Then the dimmer fades
        /// from half black and the content shrinks toward the rune position stored by the last
        /// open. Hide runs once the tweens finish.
        /// </summary>
        public void PlayCloseSequence()
        {
            if (closeSequence != null)
            {
                closeSequence.Kill();
                closeSequence = null;
            }

            closeSequence = DOTween.Sequence();

            CleanupUpgradeEffects();
            CleanupCooldownBoostEffects();
            CleanupAnimatingRunePoints();

            dimmer.color = new Color(0f, 0f, 0f, 0.5f);
            var closeDimmer = dimmer.DOColor(Color.clear, hideFadeDuration);
            closeSequence.Append(closeDimmer);

            contentRect.localScale = Vector3.one;
            var closeScale = contentRect.DOScale(0.75f, hideScaleDuration).SetEase(hideScaleEase);
            closeSequence.Join(closeScale);

            contentRect.anchoredPosition = contentStartPos;
            Vector2 targetPos = Vector2.Lerp(contentMoveTarget.anchoredPosition, contentStartPos, showMoveOffset);

            var closeAnchoredPos = contentRect.DOAnchorPos(targetPos, hideScaleDuration).SetEase(hideMoveEase);
            closeSequence.Join(closeAnchoredPos);

            closeSequence.AppendCallback(() => Hide());

            closeSequence.Play();
        }

        #region Upgrade
        /// <summary>
        /// Flies one rune point per point of the current upgrade cost, up to maxAnimatedPoints,
        /// from the upgrade button to the point target.
        /// </summary>
        public void ShowUpgradeRunePoints()
        {
            AnimateRunePoints(currentUpgradeCost, upgradeButton.rectTransform);
        }

        /// <summary>
        /// Order of the timeline: spawn the level effect, shrink and shake the icon, refresh the
        /// panel, scale the icon back up, then run the level-text fade as one step. upgradePlaying
        /// blocks another upgrade until the final callback. upgradeRefreshPending keeps other
        /// Initialize calls out until the refresh callback.
        /// </summary>
        public void PlayUpgradeSequence(SeasonRuneInfo runeInfo, RuneSelectionUI runeUI)
        {
            if (upgradeSequence != null)
            {
                upgradeSequence.Kill();
                upgradeSequence = null;
            }

            upgradeSequence = DOTween.Sequence();

            CleanupUpgradeEffects();
            pendingUpgradeAnimation = false;
            upgradePlaying = true;
            upgradeRefreshPending = true;

            RectTransform runeIconRect = runeDisplay.runeIconRoot.GetComponent<RectTransform>();
            // The level is read before the refresh, and it indexes upgradeEffects, so that array
            // needs an entry for every level reached.
            int runeLevel = GameMaster.instance.pmc.player.GetRuneLevel(runeInfo.RuneId);

            // Prepare VFX
            upgradeSequence.AppendCallback(() => {
                upgradeRuneEffect = Instantiate(upgradeEffects[runeLevel], runeDisplay.runeIconRoot);
                ParticleSystem[] runeEffectColorables = upgradeRuneEffect.GetComponentsInChildren<ParticleSystem>();
                Color effectCol = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];

                foreach (ParticleSystem ps in runeEffectColorables)
                {
                    ParticleSystem.MainModule main = ps.main;
                    main.startColor = effectCol;
                }

                upgradeRuneEffect.Play();
                AudioManager.instance.PlayUISound(upgradeStartSound);
            });

            // Upgrade Button Press Effect
            var iconShrink = runeIconRect.DOScale(Vector3.one * upgradeScaleDownAmount, upgradeScaleDownDuration).SetEase(Ease.OutCubic);
            upgradeSequence.Append(iconShrink);

            var iconShake = runeIconRect.DOShakeAnchorPos(upgradeScaleDownDuration, upgradeIconShakeStrength, upgradeIconShakeVibrato).SetEase(Ease.OutCubic);
            upgradeSequence.Join(iconShake);

            // The level label's colour is captured before any change so the final callback can
            // restore it.
            Color levelTextColor = runeLevelLabel.color;
            Color levelTextColorFade = new Color(levelTextColor.r, levelTextColor.g, levelTextColor.b, 0.0f);
            upgradeLevelTextSmall.color = Color.clear;
            upgradeLevelTextLarge.color = Color.clear;

            upgradeSequence.AppendCallback(() => {
                // Refresh the screen and grab new labels.
                upgradeRefreshPending = false;
                // The small overlay takes the old level text before Initialize rewrites
                // runeLevelLabel, and the large overlay takes the new text. The real label stays
                // transparent until the fade-in completes.
                upgradeLevelTextSmall.text = runeLevelLabel.text;
                Initialize(runeInfo, runeUI);
                runeLevelLabel.color = levelTextColorFade;
                upgradeLevelTextLarge.text = runeLevelLabel.text;
                upgradeLevelTextLarge.color = levelTextColorFade;
                upgradeLevelTextSmall.color = levelTextColor;

                // Do Effects
                float punchDelay = upgradeScaleUpDuration + upgradeLevelTextDuration + upgradePunchDelay;
                highestUpgradedEntry.contentLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * upgradePunchScale, upgradePunchDuration, 5, 0.25f).SetDelay(punchDelay);
                highestUpgradedEntry.checkContainer.GetComponent<RectTransform>().DOPunchScale(Vector3.one * upgradePunchScale, upgradePunchDuration, 5, 0.25f).SetDelay(punchDelay + upgradePunchDelay);

                AudioManager.instance.PlayUISound(upgradeApplySound);

                // With runeLevel 1 the coefficient is 0.4, so strength and duration land 40% of
                // the way through their ranges; level 4 and above uses the maximum.
                float shakeScaleCoef = Mathf.Clamp01((float)(runeLevel + 1) / 5.0f); // Hard code to 5 levels based on currently balanced data
                float runeShakeStrength = Mathf.Lerp(upgradeShakeRange.x, upgradeShakeRange.y, shakeScaleCoef);
                float runeShakeTime = Mathf.Lerp(upgradeShakeDurationRange.x, upgradeShakeDurationRange.y, shakeScaleCoef);
                runeUI.contentRoot.DOShakeAnchorPos(runeShakeTime, runeShakeStrength, upgradeShakeVibrato);

                // Blip Effect
                int blipIndex = -1;

                for (int i = 0; i < runeDisplay.blipCenters.Length; i++)
                {
                    if (i == 0)
                    {
                        if (runeDisplay.blipCenters[i].activeSelf && !runeDisplay.blipCenters[i + 1].activeSelf)
                        {
                            blipIndex = i;
                            break;
                        }
                    }
                    else if (!runeDisplay.blipCenters[i].activeSelf)
                    {
                        blipIndex = i - 1;
                        break;
                    }
                }

                if (blipIndex >= 0)
                {
                    upgradeBlipEffect = Instantiate(blipGlowEffect, runeDisplay.blipCenters[blipIndex].transform);
                    ParticleSystem[] blipEffectColorables = upgradeBlipEffect.GetComponentsInChildren<ParticleSystem>();
                    Color blipCol = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];

                    foreach (ParticleSystem ps in blipEffectColorables)
                    {
                        ParticleSystem.MainModule main = ps.main;
                        main.startColor = blipCol;
                    }

                    upgradeBlipEffect.Play();
                }
            });

            // These steps run after the refresh callback, so the bloom uses the texts it just
            // assigned.
            var iconScaleUp = runeIconRect.DOScale(Vector3.one, upgradeScaleUpDuration).SetEase(upgradeScaleUpCurve);
            upgradeSequence.Append(iconScaleUp);

            var levelTextBloom = upgradeLevelTextSmall.GetComponent<RectTransform>();
            levelTextBloom.localScale = Vector3.one;
            var bloomScale = levelTextBloom.DOScale(upgradeLevelTextScaleSmall, upgradeLevelTextDuration).SetEase(Ease.InQuad);
            upgradeSequence.Append(bloomScale);

            var bloomFade = upgradeLevelTextSmall.DOColor(levelTextColorFade, upgradeLevelTextDuration);
            upgradeSequence.Join(bloomFade);

            var postBloomRect = upgradeLevelTextLarge.GetComponent<RectTransform>();
            postBloomRect.localScale = Vector3.one * upgradeLevelTextScaleLarge;
            var postBloomScale = postBloomRect.DOScale(Vector3.one, upgradeLevelTextDuration).SetEase(Ease.InQuad);
            upgradeSequence.Join(postBloomScale);

            // When the fade-in ends, the large overlay is hidden and the real label is shown again
            // with its original colour.
            var postBloomFadeIn = upgradeLevelTextLarge.DOColor(levelTextColor, upgradeLevelTextDuration).OnComplete(() =>
            {
                upgradeLevelTextLarge.color = levelTextColorFade;
                runeLevelLabel.color = levelTextColor;
            });
            upgradeSequence.Join(postBloomFadeIn);

            upgradeSequence.AppendCallback(() => upgradePlaying = false);

            upgradeSequence.Play();
        }

        /// <summary>
        /// Destroys any effect objects spawned for an upgrade; the null checks let it run when none
        /// exist.
        /// </summary>
        void CleanupUpgradeEffects()
        {
            if (upgradeRunePointIcon != null)
                Destroy(upgradeRunePointIcon.gameObject);

            if (upgradeRuneEffect != null)
                Destroy(upgradeRuneEffect.gameObject);

            if (upgradeBlipEffect != null)
                Destroy(upgradeBlipEffect.gameObject);
        }
        #endregion

        #region Rune Donation
        /// <summary>
        /// Does nothing unless a donation is pending. Clearing the index first lets the Initialize
        /// fired by the last arriving point get past the donation guard. The button index picks the
        /// amount to animate, and index 2 uses maxRuneContribute.
        /// </summary>
        public void ShowDonateRunePoints()
        {
            int prevLastDonationPressed = lastDonateButtonPressed;

            if (prevLastDonationPressed == -1)
            {
                return;
            }

            lastDonateButtonPressed = -1;
            SetContributeButtonsGreyscale();

            int spentPoints = CONTRIBUTE_MIN;
            
            if (prevLastDonationPressed == 1)
            {
                spentPoints = CONTRIBUTE_MID;
            }
            else if (prevLastDonationPressed == 2)
            {
                spentPoints = maxRuneContribute;
            }

            AnimateRunePoints(spentPoints, contributeButtons[prevLastDonationPressed].rectTransform);
        }

        /// <summary>
        /// Each point adds to pendingRunePointAnimations, which holds Initialize back until the
        /// last point lands. Icons start around origin and are moved under the target's parent with
        /// their world position kept. Each is delayed 0.05 + 0.1·i seconds, so the third starts at
        /// 0.25 s. X and Y use separate curves to trace an arc.
        /// </summary>
        public void AnimateRunePoints(int points, RectTransform origin)
        {
            AudioManager.instance.PlayUISound(runePointStartSound);
            points = Math.Min(points, maxAnimatedPoints);

            for (int i = 0; i < points; i++)
            {
                pendingRunePointAnimations += 1;

                RectTransform runePointIcon = Instantiate(runePointPrefab, origin);
                animatingRunePoints.Add(runePointIcon.gameObject);
                runePointIcon.anchoredPosition = Vector2.zero + UnityEngine.Random.insideUnitCircle * runePointOffsetOrigin;
                runePointIcon.SetParent(runePointTarget.parent, true);
                TrailRenderer trail = runePointIcon.GetComponentInChildren<TrailRenderer>();
                // Drops trail points recorded before the icon reached its start position.
                trail.Clear();
                Image runePointIconImage = runePointIcon.GetComponentInChildren<Image>();
                int currPoint = i;
                float moveDelay = 0.05f + (i * 0.1f);
                Vector2 targetPos = runePointTarget.anchoredPosition + UnityEngine.Random.insideUnitCircle * runePointOffsetTarget;
                runePointIcon.DOAnchorPosX(targetPos.x, upgradeMoveDuration).SetEase(upgradeMoveXCurve).SetDelay(moveDelay);
                runePointIcon.DOAnchorPosY(targetPos.y, upgradeMoveDuration).SetEase(upgradeMoveYCurve).SetDelay(moveDelay).OnComplete(() =>
                {
                    // On arrival the icon image is hidden while its trail finishes. The clan
                    // counter and slider advance by one per point. Because points are capped at
                    // maxAnimatedPoints, the final refresh sets the true values.
                    runePointIconImage.enabled = false;
                    donateEffect.Play();
                    currentClanSpent += 1;
                    sliderLabel.text = string.Format(ScriptLocalization.Get("Upgrade") + " {0}", string.Format("{0}/{1}", currentClanSpent.ToString("N0"), currentClanCost.ToString("N0")));
                    slider.value = currentClanSpent;

                    if (runePointApplyPunch != null)
                        runePointApplyPunch.Kill();

                    runePointTarget.localScale = Vector3.one;
                    runePointApplyPunch = runePointTarget.DOPunchScale(Vector3.one * runePointPunchScale, runePointPunchDuration, 5);
                    AudioManager.instance.PlayUISound(runePointApplySound);

                    pendingRunePointAnimations -= 1;

                    // Only the last arrival refreshes, and only when no upgrade sequence is
                    // playing. It also needs the list to be non-empty, so points cleared by Hide
                    // or close never trigger a refresh.
                    if (!upgradePlaying && pendingRunePointAnimations <= 0 && animatingRunePoints.Count > 0)
                    {
                        pendingRunePointAnimations = 0;
                        Initialize(runeInfo, runeUI);
                    }

                    animatingRunePoints.Remove(runePointIcon.gameObject);
                });
                // Each icon is destroyed after its own delay plus the flight time plus
                // upgradePointDestroyDelay, whether or not its tween completed.
                Destroy(runePointIcon.gameObject, upgradeMoveDuration + moveDelay + upgradePointDestroyDelay);
            }
        }

        /// <summary>
        /// Hides in-flight icons instead of destroying them; their scheduled Destroy still removes
        /// them. Entries already destroyed are skipped. Clearing the list blocks their arrival
        /// refresh.
        /// </summary>
        public void CleanupAnimatingRunePoints()
        {
            foreach (GameObject runePoint in animatingRunePoints)
            {
                if (runePoint == null)
                {
                    continue;
                }

                runePoint.GetComponentInChildren<Image>().enabled = false;
                runePoint.GetComponentInChildren<TrailRenderer>().enabled = false;
            }

            animatingRunePoints.Clear();
        }
        #endregion

        /// <summary>
        /// Stops the countdown, then snaps the slider to the last ticked remaining time. The
        /// slider, its glow and the time label then animate together to the new remaining time.
        /// Next the boost button hides and the button container collapses to height 1 over 0.25 s.
        /// The final callback restarts the countdown, clears the playing flag and refreshes through
        /// Initialize, which restores the container height.
        /// </summary>
        public void PlayCooldownBoostSequence(SeasonRuneInfo runeInfo, RuneSelectionUI runeUI)
        {
            if (cooldownBoostSequence != null)
            {
                cooldownBoostSequence.Kill();
                cooldownBoostSequence = null;
            }

            if (countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);

            cooldownBoostSequence = DOTween.Sequence();

            CleanupCooldownBoostEffects();
            showCooldownBoost = false;
            cooldownBoostPlaying = true;
            cooldownBoostSequence.AppendCallback(() => {
                cooldownBoostEffect = Instantiate(cooldownBoostEffectPrefab, slider.transform);
                ParticleSystem[] cooldownEffectColorables = cooldownBoostEffect.GetComponentsInChildren<ParticleSystem>();
                Color effectCol = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];

                foreach (ParticleSystem ps in cooldownEffectColorables)
                {
                    ParticleSystem.MainModule main = ps.main;
                    main.startColor = effectCol;
                }
                cooldownBoostEffect.Play();
                AudioManager.instance.PlayUISound(cooldownBoostSound);
            });

            sliderLabel.text = UIStringUtils.TimeStringForSeconds(currentTimeRemaining, true, true);
            slider.value = slider.maxValue - (float)currentTimeRemaining.TotalSeconds;

            Player player = GameMaster.instance.pmc.player;
            MetaRuleset mRules = GameMaster.instance.MetaRuleset;
            MetaRuneRule runeRule = mRules.GetRuneRule(runeInfo.RuneId);
            TimeSpan newCooldown = player.GetRuneCooldownRemaining(runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC());
            float newSliderVal = slider.maxValue - (float)newCooldown.TotalSeconds;

            var cooldownBoostAnimSlider = slider.DOValue(newSliderVal, cooldownBoostDuration).SetEase(Ease.OutQuad);
            cooldownBoostSequence.Append(cooldownBoostAnimSlider);
            sliderGlow.gameObject.SetActive(true);
            sliderGlow.color = sliderFill.color;

            var glowFadeSlider = sliderGlow.DOColor(new Color(sliderGlow.color.r, sliderGlow.color.g, sliderGlow.color.b, 0.0f), cooldownBoostDuration).SetEase(Ease.OutQuad).OnComplete(() => sliderGlow.gameObject.SetActive(false));
            cooldownBoostSequence.Join(glowFadeSlider);

            // TimeSpan can't be tweened directly, so the remaining ticks are tweened as a long and
            // turned back into a label on each update.
            long currentTicksRemaining = currentTimeRemaining.Ticks;
            var cooldownBoostAnimText = DOTween.To
            (
                ()      => currentTicksRemaining,
                x       => currentTicksRemaining = x,
                newCooldown.Ticks, 
                cooldownBoostDuration
            ).SetEase(Ease.OutQuad).OnUpdate(() => 
            {
                TimeSpan currentTime = new TimeSpan(currentTicksRemaining);
                sliderLabel.text = UIStringUtils.TimeStringForSeconds(currentTime, true, true);
            });

            cooldownBoostSequence.Join(cooldownBoostAnimText);
            cooldownBoostSequence.AppendCallback(() => {
                boostCooldownButton.gameObject.SetActive(false);
            });

            LayoutElement layout = buttonContainer.GetComponent<LayoutElement>();
            layout.preferredHeight = buttonContainerPreferredHeight;
            var containerLayoutHide = DOTween.To(() => layout.preferredHeight, x => layout.preferredHeight = x, 1.0f, 0.25f).SetEase(Ease.OutQuad);
            cooldownBoostSequence.Append(containerLayoutHide);

            cooldownBoostSequence.AppendCallback(() => {
                countdownCoroutine = StartCoroutine(CooldownCountdown());
                cooldownBoostPlaying = false;
                Initialize(runeInfo, runeUI);
            });

            cooldownBoostSequence.Play();
        }

        void CleanupCooldownBoostEffects()
        {
            if (cooldownBoostEffect != null)
                Destroy(cooldownBoostEffect.gameObject);
        }

        #region Rune Info
        /// <summary>
        /// Maps a rune id to the card whose stats the info popup shows. Unlisted runes return 0,
        /// which hides the info button and makes OnInfoPress return at once.
        /// </summary>
        int GetCardStatId (int runeId) {
            int cardId = 0;
            switch (runeId) {
            case 10:
                cardId = 25;
                break;
            case 12:
                cardId = 58;
                break;
            case 7:
                cardId = 51;
                break;
            case 16:
                cardId = 69;
                break;
            }
            return cardId;
        }

        /// <summary>
        /// Rebuilds the stat grid for the mapped card at the player's level. It keeps the "Border",
        /// "Background" and "WarriorTitle" children and tints each stat by the card's rarity. The
        /// popup border shows only for more than eight stats. Setting popupEnabledTrigger keeps
        /// LateUpdate from closing the popup on this same press.
        /// </summary>
        public void OnInfoPress()
        {
            int runeId = runeInfo.RuneId;
            RuneRule runeRule = GameMaster.instance.BattleRuleset.GetRuneRule(runeId);
            Player p = GameMaster.instance.pmc.player;
            MainMenuUI mainMenuUi = GameMaster.instance.pmc.mainMenu;

            int cardId = GetCardStatId(runeId);

            if (cardId == 0) {
                return;
            }

            for (int i = statGrid.childCount - 1; i >= 0; i--)
            {
                if (statGrid.GetChild(i).name != "Border" && statGrid.GetChild(i).name != "Background" && statGrid.GetChild(i).name != "WarriorTitle")
                    Destroy(statGrid.GetChild(i).gameObject);
            }

            MetaCardRule metaCardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
            CardRule battleCardRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
            StatDisplay display = InfoGenerator.GetCardStats (GameMaster.instance.BattleRuleset, metaCardRule, battleCardRule, p.PlayerProgress.Level);
            statsTitle.text = ScriptLocalization.Get (Names.CardNames [cardId] + "_Name");

            foreach (StatDisplayDetail statDisp in display.stats) {
                InfoStatUI infoStat = Instantiate (infoStatUiPrefab, statGrid);
                infoStat.GetComponent<Image>().color = SpriteManager.instance.cardHighlightColor[(int)metaCardRule.Rarity];
                infoStat.Initialize (statDisp.key, mainMenuUi.infoPanel.FindInfoSprite (statDisp.key), statDisp.title, statDisp.value, string.Empty, false);
            }

            popupBorder.SetActive (display.stats.Count > 8);
            infoPointer.SetActive (true);
            statPopup.SetActive (true);
            popupEnabledTrigger = true;
        }
        #endregion
    }
}
