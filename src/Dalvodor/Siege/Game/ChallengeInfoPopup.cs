/*
 * Shows a details popup for one ChallengeRule and handles joining it. Show fills the titles, the
 * allowed-feature icons, the guaranteed and top prize rows, the entry price, one slot per one-time
 * reward and a larger display of the last of them. It then opens the popup through PopupHandler,
 * playing a fade-and-scale tween only when the popup was not already displayed. Show must run
 * first, because OnJoinPress and OnOneTimeRewardInfoPress read the challengeRule it stores.
 * OnJoinPress either opens the not-enough-gems popup or hides this popup and sends the join
 * request; OnOneTimeRewardInfoPress opens a card or chest detail panel for one reward.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class ChallengeInfoPopup : MonoBehaviour {

        public PopupHandler popupHandler;

        public GameObject joinButtonGemsContainer;
        public GameObject cotdSpacer;
        public GameObject cotdOnIcon, cotdOffIcon;
        public CanvasGroup cotdContainer;
        public GameObject runeOnIcon, runeOffIcon;
        public CanvasGroup runeContainer;
        public RectTransform mainContentContainer;

        public Text infoChallengeTitle;
        public Text infoChallengeSubtitle, infoChallengeDescription;
        public TextMeshProUGUI buttonGemsLabel;
        public Image buttonGemsImage;
        public Image backgroundFade;

        [Header("Guaranteed Rewards")] 
        public TextMeshProUGUI guaranteedWinsCoinsLabel;
        public TextMeshProUGUI guaranteedWinsCardsLabel;
        public TextMeshProUGUI guaranteedAtWinsLabel;

        [Header("Top Rewards")] 
        public TextMeshProUGUI topWinsCoinsLabel;
        public TextMeshProUGUI topWinsCardsLabel;
        public TextMeshProUGUI topAtWinsLabel;

        public Image infoChallengeIcon;

        [Header("One Time Rewards")]
        public GameObject challengeInfo1TimeRewardsContainer;
        public Image topOneTimeRewardIcon;
        public ChestUI topOneTimeRewardChest;
        public TextMeshProUGUI topOneTimeRewardLabel;
        public TextMeshProUGUI winsRewardLabel;
        public TextMeshProUGUI[] oneTimeRewardAmountLabels;
        public TextMeshProUGUI[] oneTimeRewardAtWinsLabels;
        public Image[] oneTimeRewardIcons;
        public ChestUI[] oneTimeRewardChestUIs;

        /// <summary>
        /// Set by Show and read by the join and reward-info handlers; it keeps the last shown rule
        /// after the popup hides.
        /// </summary>
        public ChallengeRule challengeRule;
        /// <summary>
        /// Kept so that a new opening can kill the previous sequence before building another.
        /// </summary>
        Sequence openSequence;

        /// <summary>
        /// Can be called while the popup is already open to swap in another rule; the content
        /// changes and no opening animation plays.
        /// </summary>
        public void Show(ChallengeRule cRule) {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = pmc.player;

            challengeRule = cRule;

            string languageCode = LocalizationManager.CurrentLanguageCode.ToLower();

            infoChallengeTitle.text = challengeRule.GetDisplayName(languageCode);
            infoChallengeSubtitle.text = challengeRule.GetSubtitle(languageCode);
            infoChallengeDescription.text = challengeRule.GetDescription(languageCode);

            // Only show the join button if you're not already in a challenge
            bool allowJoin = string.IsNullOrEmpty(GameMaster.instance.pmc.player.ChallengeState.id) && 
                             cRule.StartDate <= GameMaster.instance.ClientTimeUTC();
            // Join is offered only when the player's current challenge id is empty and the start
            // date is not after the client clock; a challenge that starts later shows its details
            // without the button.
            joinButtonGemsContainer.transform.parent.gameObject.SetActive(allowJoin);

            cotdSpacer.SetActive(allowJoin);
            cotdSpacer.SetActive(allowJoin); // THIS IS ON PURPOSE TO FIX AN ISSUE WITH THE LAYOUT GROUP, DO NOT REMOVE.

            // Subtitle and description rows are hidden when their localized text is null or empty.
            infoChallengeSubtitle.gameObject.SetActive(!string.IsNullOrEmpty(infoChallengeSubtitle.text));
            infoChallengeDescription.gameObject.SetActive(!string.IsNullOrEmpty(infoChallengeDescription.text));

            // Show the COTD icon 
            cotdOnIcon.SetActive(cRule.allowCardOfTheDay);
            cotdOffIcon.SetActive(!cRule.allowCardOfTheDay);
            // A disallowed feature keeps its row, shows the off icon and fades to 60% opacity.
            cotdContainer.alpha = cRule.allowCardOfTheDay ? 1.0f : 0.6f;
            // Show the RUNE icon
            runeOnIcon.SetActive(cRule.allowRune);
            runeOffIcon.SetActive(!cRule.allowRune);
            runeContainer.alpha = cRule.allowRune ? 1.0f : 0.6f;

            // The guaranteed row reads the rule's base chest contents and is labelled at 0 wins;
            // the top row uses the maximum awards and is labelled at MaxWins.
            guaranteedWinsCoinsLabel.text = challengeRule.ChestContents.GoldMinBase.ToString("N0");
            guaranteedWinsCardsLabel.text = challengeRule.ChestContents.CardCountBase.ToString("N0");
            guaranteedAtWinsLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("AtWins"), 0);

            topWinsCoinsLabel.text = challengeRule.MaxGoldAward().ToString("N0");
            topWinsCardsLabel.text = challengeRule.MaxCardsAward().ToString("N0");
            topAtWinsLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("AtWins"), challengeRule.MaxWins);

            // Same free-entry rule as the entry card: FirstEntryFree plus no recorded entries for
            // this Id, or a recorded count of zero.
            bool isFree = cRule.FirstEntryFree && (!player.ChallengeHistory.ChallengeEntryCount.ContainsKey(cRule.Id) || player.ChallengeHistory.ChallengeEntryCount[cRule.Id] == 0);

            if (isFree) {
                buttonGemsLabel.text = I2.Loc.ScriptLocalization.Get("Free");
                buttonGemsLabel.color = pmc.mainMenu.Shop.canAffordColor;
                buttonGemsImage.gameObject.SetActive(false);
            } else {
                buttonGemsLabel.text = challengeRule.GemEntryFee.ToString("N0");
                buttonGemsLabel.color = (player.PlayerProgress.Gems >= challengeRule.GemEntryFee) ? pmc.mainMenu.Shop.canAffordColor : pmc.mainMenu.Shop.cantAffordColor;
                buttonGemsImage.gameObject.SetActive(true);
            }

            // The one-time section is shown only when the rule has at least one one-time reward.
            challengeInfo1TimeRewardsContainer.SetActive(challengeRule.OneTimeRewards.Count > 0);

            int count = 0;
            // Each reward fills the next slot. The first matching award type is used, in the order
            // card, chest, gem, gold, dust, so a reward with both gems and gold shows only the
            // gems.
            foreach (OneTimeChallengeRewardRule rReward in cRule.OneTimeRewards) {
                oneTimeRewardIcons[count].transform.parent.gameObject.SetActive(true);
                oneTimeRewardAtWinsLabels[count].text = string.Format(I2.Loc.ScriptLocalization.Get("AtWins"), rReward.WinsRequired);
                // Colour is reset to white first because only card rewards tint the icon.
                oneTimeRewardIcons[count].color = Color.white;
                if (rReward.CardAward != null && rReward.CardAward.Count > 0) {
                    // Only the first key of the CardAward dictionary is used, and its amount is
                    // read with that same key.
                    int cardId = 0;
                    foreach (var kvp in rReward.CardAward) {
                        cardId = kvp.Key;
                        break;
                    }
                    MetaCardRule cardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
                    oneTimeRewardIcons[count].sprite = SpriteManager.instance.cardIcon;
                    oneTimeRewardAmountLabels[count].text = string.Format("x{0}", rReward.CardAward[cardId]);
                    // The card icon is tinted by the card's rarity, used as an index into the
                    // rarity colour table.
                    oneTimeRewardIcons[count].color = SpriteManager.instance.cardRarityColor[(int) cardRule.Rarity];
                }
                else if (rReward.ChestAwards != null && rReward.ChestAwards.Count > 0) {
                    oneTimeRewardIcons[count].sprite = SpriteManager.instance.chestIcon;
                    // Chest rewards show how many chest entries the list holds.
                    oneTimeRewardAmountLabels[count].text = string.Format("x{0}", rReward.ChestAwards.Count);
                }
                else if (rReward.GemAward > 0) {
                    oneTimeRewardIcons[count].sprite = SpriteManager.instance.gemIcon;
                    oneTimeRewardAmountLabels[count].text = string.Format("x{0}", rReward.GemAward);
                }
                else if (rReward.GoldAward > 0) {
                    oneTimeRewardIcons[count].sprite = SpriteManager.instance.goldIcon;
                    oneTimeRewardAmountLabels[count].text = string.Format("x{0}", rReward.GoldAward);
                }
                else if (rReward.DustAward > 0) {
                    oneTimeRewardIcons[count].sprite = SpriteManager.instance.dustIcon;
                    oneTimeRewardAmountLabels[count].text = string.Format("x{0}", rReward.DustAward);
                }

                count++;
            }

            // Slots past the last reward are hidden; with two rewards and four slots, slots 2 and
            // 3 are hidden.
            for (int i = count; i < oneTimeRewardIcons.Length; i++) {
                oneTimeRewardIcons[i].transform.parent.gameObject.SetActive(false);
            }

            if (cRule.OneTimeRewards != null && cRule.OneTimeRewards.Count > 0) {
                // The large display describes the last reward in the list and is labelled with its
                // WinsRequired.
                OneTimeChallengeRewardRule finalReward = cRule.OneTimeRewards[cRule.OneTimeRewards.Count - 1];
                winsRewardLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("WinsReward"), finalReward.WinsRequired);

                // The chest view and the plain icon are both hidden first, so only the branch that
                // matches shows its element.
                topOneTimeRewardChest.transform.parent.gameObject.SetActive(false);
                topOneTimeRewardIcon.gameObject.SetActive(false);
                if (finalReward.CardAward != null && finalReward.CardAward.Count > 0) {

                    int cardId = 0;
                    foreach (var kvp in finalReward.CardAward) {
                        cardId = kvp.Key;
                        break;
                    }
                    topOneTimeRewardIcon.sprite = SpriteManager.instance.cardSprites[cardId];
                    topOneTimeRewardIcon.gameObject.SetActive(true);
                    topOneTimeRewardLabel.text = string.Format("x{0}", finalReward.CardAward[cardId]);

                } else if (finalReward.ChestAwards != null && finalReward.ChestAwards.Count > 0) {
                    // The field is replaced with the ChestUI that ReplaceChestUI returns for this
                    // chest id, so later calls work on that returned object.
                    topOneTimeRewardChest = SpriteManager.instance.ReplaceChestUI(finalReward.ChestAwards[0].ChestId, 0, topOneTimeRewardChest);
                    topOneTimeRewardChest.transform.parent.gameObject.SetActive(true);
                    // A single chest shows no count; three chests show x3.
                    topOneTimeRewardLabel.text = finalReward.ChestAwards.Count > 1 ? string.Format("x{0}", finalReward.ChestAwards.Count) : string.Empty;
                }
                else if(finalReward.GemAward > 0) {
                    topOneTimeRewardIcon.sprite = SpriteManager.instance.gemCardSprite;
                    topOneTimeRewardLabel.text = string.Format("x{0}", finalReward.GemAward);
                    topOneTimeRewardIcon.gameObject.SetActive(true);
                }
                else if (finalReward.GoldAward > 0) {
                    topOneTimeRewardIcon.sprite = SpriteManager.instance.goldCardSprite;
                    topOneTimeRewardLabel.text = string.Format("x{0}", finalReward.GoldAward);
                    topOneTimeRewardIcon.gameObject.SetActive(true);
                }
                else if (finalReward.DustAward > 0) {
                    topOneTimeRewardIcon.sprite = SpriteManager.instance.dustIcon;
                    topOneTimeRewardLabel.text = string.Format("x{0}", finalReward.DustAward);
                    topOneTimeRewardIcon.gameObject.SetActive(true);
                }
            }


            // First time opening, initialize some things for next time
            if (!popupHandler.IsDisplayed) {

                // Build a sequence to animate the background fade and the main container
                if (openSequence != null) {
                    // Killing the old sequence first keeps an unfinished opening animation from
                    // competing with the new one over alpha and scale.
                    openSequence.Kill();
                    openSequence = null;
                }

                openSequence = DOTween.Sequence();
                Color fade = backgroundFade.color;
                // Alpha is forced to 0 so the fade always starts from transparent.
                fade.a = 0;
                backgroundFade.color = fade;

                var fadeTween = backgroundFade.DOFade(0.55f, 0.5f).SetEase(Ease.OutQuint);

                openSequence.Append(fadeTween);

                mainContentContainer.localScale = Vector3.one * 0.85f;
                // Join starts the scale at the same time as the fade: the content grows from 85%
                // to full size in 0.25 s while the background fades to 0.55 alpha over 0.5 s.
                var scaleTween = mainContentContainer.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
                openSequence.Join(scaleTween);
                openSequence.Play();

            }

            // PopupHandler.Show is called on every Show, whether or not the animation was built.
            popupHandler.Show();
        }

        public void Hide() {
            popupHandler.Hide();
        }

        /// <summary>
        /// Close button handler; does the same as Hide.
        /// </summary>
        public void OnInfoPopupClosePress() {
            Hide();
        }

        public void OnJoinPress() {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            // The gem shortfall popup shows only when the entry is not free (the same rule as the
            // price shown), gems are below the fee, and YellowSun is zero. Either of the last two
            // lets the join go ahead.
            bool isFree = challengeRule.FirstEntryFree && (!pmc.player.ChallengeHistory.ChallengeEntryCount.ContainsKey(challengeRule.Id) || pmc.player.ChallengeHistory.ChallengeEntryCount[challengeRule.Id] == 0);
            if (!isFree && pmc.player.PlayerProgress.Gems < challengeRule.GemEntryFee && pmc.player.StoreContents.YellowSun == 0) {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
            } else {
                // Go to this challenge
                Hide();
                // openPending is set before the request is sent, the same flag the entry card sets
                // before showing challenge progress.
                ChallengesUI.instance.challengeProgressUI.openPending = true;
                new JoinChallengeWebRequest().Send(challengeRule.Id);
            }
        }

        /// <summary>
        /// index is the reward slot's position, in the order Show filled the slots. Indexes at or
        /// past the end of the list do nothing, and so do rewards that are neither card nor chest.
        /// </summary>
        public void OnOneTimeRewardInfoPress(int index) {
            if (challengeRule.OneTimeRewards == null || index >= challengeRule.OneTimeRewards.Count) {
                return;
            }

            OneTimeChallengeRewardRule reward = challengeRule.OneTimeRewards[index];
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (reward.CardAward != null && reward.CardAward.Count > 0) {
                int cardId = 0;
                foreach (var kvp in reward.CardAward) {
                    cardId = kvp.Key;
                    break;
                }

                // Card rewards open the info panel for a level 0 copy of the first card in
                // CardAward.
                PublicCard card = new PublicCard() {
                    CardId = cardId,
                    Level = 0
                };
                pmc.mainMenu.infoPanel.InitializeCardUI(card, false);
            } else if (reward.ChestAwards != null && reward.ChestAwards.Count > 0) {
                // The chest title is looked up under the localization key made of the first
                // chest's ChestName plus _Name.
                string chestName = I2.Loc.ScriptLocalization.Get($"{GameMaster.instance.MetaRuleset.GetChestById(reward.ChestAwards[0].ChestId).ChestName}_Name");

                // Player tier is capped at 8: a player at tier 10 sees tier 8, one at tier 3 sees
                // tier 3. The capped value is used only when the chest entry asks for the player's
                // tier; otherwise its own ChestTier applies.
                int playerTier = Mathf.Min(pmc.player.PlayerProgress.Tier, 8);

                int tier = reward.ChestAwards[0].UsePlayerTier ? playerTier : reward.ChestAwards[0].ChestTier;

                pmc.mainMenu.unlockChestPopup.Show(pmc, chestName,
                    reward.ChestAwards[0].ChestId, tier, int.MaxValue, false,
                    false, null, null, null);
            }
        }

    }
}
