/*
 * Fills one challenge entry card from a ChallengeRule and the current player, then keeps it in
 * step with the clock. Initialize sets the icon, the running palette and banner, and the prize
 * totals. It then shows either the entry fee or, when the player is already in that challenge, the
 * wins and loss boxes, and for timed challenges it restarts the DoTimerUpdate coroutine. That
 * coroutine is also started from OnEnable and stopped in OnDisable; it refreshes the countdown
 * once per second, swaps palette and banner around the start date and hides the card after the end
 * date. SetDisabled greys the card and records the flag that OnEventPressed checks when the card
 * is tapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class ChallengeEntryUI : MonoBehaviour {
        public GameObject timeRemainingContainer;
        public GameObject freeFeeLabel;
        public GameObject entryFeeContainer;
        public GameObject objectiveContainer;
        public GameObject objectiveLossesContainer;
        public GameObject[] lossBoxes;
        public Image challengeIcon;
        public Image bannerIcon;
        public Image[] lightTintedImages;
        public Image[] darkTintedImages;
        public Image[] darkestTintedImages;
        public Image[] greyoutImages;
        public Sprite[] bannerSprites;

        public Text title;
        public TextMeshProUGUI entryFeeLabel;
        public Image gemImage;
        public TextMeshProUGUI timeRemainingLabel, goldPrizeLabel, cardPrizeLabel, winsProgressLabel;

        /// <summary>
        /// Copied from the rule in Initialize; DoTimerUpdate compares the client UTC clock against
        /// these two to pick the countdown text and the palette.
        /// </summary>
        private DateTime endTime;
        private DateTime startTime;
        /// <summary>
        /// True for every non-standard challenge; only timed cards show the countdown row and run
        /// DoTimerUpdate.
        /// </summary>
        private bool isTimed;
        /// <summary>
        /// Set only through SetDisabled and read by OnEventPressed, which then answers a tap with
        /// the in-progress message instead of acting.
        /// </summary>
        private bool isDisabled;

        /// <summary>
        /// Kept so OnEventPressed can compare its Id with the player's current challenge and hand
        /// it to the info popup.
        /// </summary>
        private ChallengeRule rule;

        /// <summary>
        /// Can be called again on the same card; each call rewrites the icon, palette, labels and
        /// loss boxes and restarts the timer. OnEnable and OnEventPressed rely on the fields set
        /// here.
        /// </summary>
        public void Initialize(ChallengeRule challenge) {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = pmc.player;
            rule = challenge;
            endTime = challenge.EndDate;
            startTime = challenge.StartDate;
            isTimed = !challenge.isStandard;
            
            timeRemainingContainer.SetActive(isTimed);

            // Pick icon based on challenge type
            Sprite iconSprite = SpriteManager.instance.challengeIcons[2];
            switch (challenge.Id) {
                case "CHALLENGE_BASIC":
                    iconSprite = SpriteManager.instance.challengeIcons[0];
                    break;
                case "CHALLENGE_EXPERT":
                    iconSprite = SpriteManager.instance.challengeIcons[1];
                    break;
            }
            // Starts with the default (running) palette and banner. DoTimerUpdate switches to
            // palette 1 before the start date and back to 2 once running.
            Color lightColor = SpriteManager.instance.challengesLightColors[2];
            Color darkColor = SpriteManager.instance.challengesDarkColors[2];
            Color darkestColor = SpriteManager.instance.challengesDarkestColors[2];
            
            foreach (Image badgeArtImage in darkTintedImages) {
                badgeArtImage.color = darkColor;
            }

            foreach (Image badgeLineArtImage in lightTintedImages) {
                badgeLineArtImage.color = lightColor;
            }
            
            foreach (Image badgeBackLineArtImage in darkestTintedImages) {
                badgeBackLineArtImage.color = darkestColor;
            }
            
            bannerIcon.sprite = bannerSprites[2];
            challengeIcon.sprite = iconSprite;
            string languageCode = I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower();
            title.text = challenge.GetDisplayName(languageCode);
            goldPrizeLabel.text = challenge.MaxGoldAward().ToString("N0");
            cardPrizeLabel.text = challenge.MaxCardsAward().ToString("N0");
            
            // Free only when the rule allows a free first entry and the player's history has no
            // count for this Id or a count of zero; a recorded count of 2 makes it paid even with
            // FirstEntryFree set.
            bool isFree = challenge.FirstEntryFree && (!player.ChallengeHistory.ChallengeEntryCount.ContainsKey(challenge.Id) || player.ChallengeHistory.ChallengeEntryCount[challenge.Id] == 0);

            if (isFree) {
                entryFeeLabel.text = I2.Loc.ScriptLocalization.Get("FirstEntryFree");
                entryFeeLabel.color = pmc.mainMenu.Shop.canAffordColor;
                // The gem image's parent object is hidden, not only the image, and the free label
                // is shown instead.
                gemImage.transform.parent.gameObject.SetActive(false);
                freeFeeLabel.SetActive(true);
            } else {
                gemImage.transform.parent.gameObject.SetActive(true);
                freeFeeLabel.SetActive(false);
                entryFeeLabel.text = challenge.GemEntryFee.ToString("N0");
                // The fee takes the shop's can-afford colour when gems are at least the fee, e.g.
                // 50 gems against a fee of 50, and the cannot-afford colour otherwise.
                entryFeeLabel.color = (player.PlayerProgress.Gems >= challenge.GemEntryFee) ? pmc.mainMenu.Shop.canAffordColor : pmc.mainMenu.Shop.cantAffordColor;
            }

            // When the player is already in this challenge, the fee row is swapped for the
            // objective row with wins and losses.
            bool inSameChallenge = player.ChallengeState != null && player.ChallengeState.id == challenge.Id;
            entryFeeContainer.SetActive(!inSameChallenge);
            objectiveContainer.SetActive(inSameChallenge);
            if (inSameChallenge) {

                // A MaxLosses of zero hides the whole loss row.
                if (challenge.MaxLosses != 0) {
                    int lossesShown = 0;
                    // Fills one box per loss, capped at the array length. Example with Losses 1,
                    // MaxLosses 3 and five boxes: box 0 is filled, boxes 1 and 2 are empty with
                    // their frames shown, boxes 3 and 4 have their frames hidden.
                    for (var i = 0; i < player.ChallengeState.Losses && i < lossBoxes.Length; i++) {
                        lossBoxes[i].SetActive(true);
                        lossBoxes[i].transform.parent.gameObject.SetActive(true);
                        lossesShown++;
                    }

                    // Remaining boxes are emptied; each frame stays visible only while its index
                    // is below MaxLosses.
                    for (var i = lossesShown; i < lossBoxes.Length; i++) {
                        lossBoxes[i].SetActive(false);
                        lossBoxes[i].transform.parent.gameObject.SetActive(i < challenge.MaxLosses);
                    }

                    objectiveLossesContainer.SetActive(true);
                }
                else {
                    objectiveLossesContainer.SetActive(false);
                }

                winsProgressLabel.text = player.ChallengeState.Wins.ToString("N0");
            }
            
            // Stopping first means re-initializing never leaves two timer loops running. Unity
            // cannot start a coroutine on an inactive object, so an inactive card gets its timer
            // from OnEnable instead.
            StopAllCoroutines();
            if (isTimed && gameObject.activeInHierarchy) {
                StartCoroutine(DoTimerUpdate());
            }
        }

        /// <summary>
        /// Puts the shared grayscale material on every greyout image, or null to return them to the
        /// default UI material, and stores the flag for OnEventPressed.
        /// </summary>
        public void SetDisabled(bool isDisabled) {
            if (isDisabled) {
                foreach (Image i in greyoutImages) {
                    i.material = SpriteManager.instance.grayscaleMat;
                }
            } else {
                foreach (Image i in greyoutImages) {
                    i.material = null;
                }
            }
            this.isDisabled = isDisabled;
        }

        /// <summary>
        /// Pairs with OnEnable so the timer loop runs only while the card is active.
        /// </summary>
        void OnDisable() {
            StopAllCoroutines();
        }

        /// <summary>
        /// Restarts the countdown when the card becomes active again; isTimed stays false until
        /// Initialize has run, so a card that was never initialized starts nothing.
        /// </summary>
        void OnEnable() {
            if (isTimed) {
                StartCoroutine(DoTimerUpdate());
            }
        }

        /// <summary>
        /// Checks run in order: player level, then the disabled flag, then whether this is the
        /// player's current challenge. Nothing happens while GameMaster, its pmc or the player is
        /// missing.
        /// </summary>
        public void OnEventPressed() {
           
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) {
                return;
            }
            
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            
            // If the player is below the challenge unlock level
            int unlockLevel = GameMaster.instance.CurrentChallenges.minPlayerLevel;
            if (pmc.player.PlayerProgress.Level < unlockLevel) {
                // The message is formatted with unlockLevel + 1, so a minPlayerLevel of 4 is
                // displayed as 5.
                pmc.mainMenu.ShowFloatingText(string.Format(I2.Loc.ScriptLocalization.Get("ChallengeLvlTooLowErr"), (unlockLevel + 1)), Color.white);
            }
            // If the event is disabled because the player is already in one
            else if (isDisabled) {
                pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ChallengeInProgressErr"), Color.white);
            }
            // If the event isn't disabled, you can take action
            else {
                // If this is the current challenge the user is in
                if (rule.Id == pmc.player.ChallengeState.id) {
                    ChallengesUI.instance.challengeProgressUI.openPending = true;
                    ChallengesUI.instance.ShowChallengeProgress(false);
                }
                // Otherwise, we need to Join it instead
                else {
                    ChallengesUI.instance.infoPopup.Show(rule);
                }
            }
        }

        /// <summary>
        /// Loops as long as the card is active, waking once per second, and waits for GameMaster
        /// before reading the clock. Palette and banner are rewritten only when the first dark or
        /// light tinted image no longer matches the target colour, so most ticks update only the
        /// label.
        /// </summary>
        IEnumerator DoTimerUpdate() {
            while (true) {

                while (GameMaster.instance == null) {
                    yield return null;
                }

                DateTime utcNow = GameMaster.instance.ClientTimeUTC();

                // Hasn't started yet
                if (utcNow < startTime) {
                    // Before the start date the label counts down to the start and the palette
                    // switches to index 1.
                    timeRemainingLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("StartsIn"), UIStringUtils.TimeStringForSeconds(startTime - utcNow, true, true));

                    // Colors: Light Blue
                    Color lightColor = SpriteManager.instance.challengesLightColors[1];
                    Color darkColor = SpriteManager.instance.challengesDarkColors[1];
                    Color darkestColor = SpriteManager.instance.challengesDarkestColors[1];

                    if ((darkTintedImages.Length > 0 && darkTintedImages[0].color != darkColor) || 
                        (lightTintedImages.Length > 0 && lightTintedImages[0].color != lightColor)) {

                        foreach (Image badgeArtImage in darkTintedImages) {
                            badgeArtImage.color = darkColor;
                        }

                        foreach (Image badgeLineArtImage in lightTintedImages) {
                            badgeLineArtImage.color = lightColor;
                        }
                        
                        foreach (Image badgeBackLineArtImage in darkestTintedImages) {
                            badgeBackLineArtImage.color = darkestColor;
                        }

                        bannerIcon.sprite = bannerSprites[1];

                    }
                }
                // Already Started, but hasn't finished yet
                else if (utcNow < endTime) {
                    // Between start and end the label counts down to the end, with the palette at
                    // index 2, the same one Initialize applies.
                    timeRemainingLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("EndsIn"), UIStringUtils.TimeStringForSeconds(endTime - utcNow, true, true));
                    // Colors: default
                    Color lightColor = SpriteManager.instance.challengesLightColors[2];
                    Color darkColor = SpriteManager.instance.challengesDarkColors[2];
                    Color darkestColor = SpriteManager.instance.challengesDarkestColors[2];

                    if ((darkTintedImages.Length > 0 && darkTintedImages[0].color != darkColor) || 
                        (lightTintedImages.Length > 0 && lightTintedImages[0].color != lightColor)) {

                        foreach (Image badgeArtImage in darkTintedImages) {
                            badgeArtImage.color = darkColor;
                        }

                        foreach (Image badgeLineArtImage in lightTintedImages) {
                            badgeLineArtImage.color = lightColor;
                        }
                        
                        foreach (Image badgeBackLineArtImage in darkestTintedImages) {
                            badgeBackLineArtImage.color = darkestColor;
                        }

                        bannerIcon.sprite = bannerSprites[2];
                    }
                }
                // Already ended
                else {
                    // After the end date the card deactivates itself; that calls OnDisable, which
                    // stops this loop.
                    gameObject.SetActive(false);
                }

                yield return new WaitForSeconds(1.0f);
            }
            // ReSharper disable once FunctionNeverReturns
        }
    }
}
