/*
 * A Unity UI component that marks one point on a challenge progress bar and can show a one-time
 * reward icon whose sprite and glow follow the reward's state. Initialize stores the reward and
 * state. It picks the divider icon from the first non-empty reward kind, checked in the order
 * card, chest, gem, gold, dust. For an Earned reward it also plays an effect and opens the detail
 * popup at once. OnRewardPress fills and animates that popup and sets the shared
 * rewardPopupVisible flag on ChallengesUI, and LateUpdate closes the popup on a later mouse-up or
 * touch end. OnPopupPress opens a card info panel or a chest preview for card and chest rewards
 * that are not in the Earned state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class ChallengeProgressDivider : MonoBehaviour
    {
        public GameObject dividerIcon;
        public GameObject dividerOneTimeContainer;
        public GameObject rewardDisplayPopup;
        public RectTransform rewardDisplayRect;
        public GameObject rewardArtContainer;
        public GameObject glow;
        public ParticleSystem earnRewardEffect;

        public Image dividerRewardIcon;
        public Image rewardDisplayIcon;

        public ChestUI rewardChestPopup;
        public TextMeshProUGUI rewardAmountLabel;
        public TextMeshProUGUI chestAmountLabel;
        public TextMeshProUGUI collectLabel;
        public TextMeshProUGUI nameLabel;

        /// <summary>
        /// Set only by Initialize. OnRewardPress dereferences it directly, so it must run only
        /// after Initialize has stored a non-null reward.
        /// </summary>
        private OneTimeChallengeRewardRule oneTimeReward;
        private bool isUnlockable = false;
        /// <summary>
        /// Static, so one value is shared by every divider. When true, Initialize turns off the
        /// Canvas on the one-time container after everything else is set up.
        /// </summary>
        public static bool DisableRendering = false;
        /// <summary>
        /// Guards the close check in LateUpdate. OnRewardPress sets it, and LateUpdate clears it at
        /// the end of every frame, so the click that opened the popup cannot also close it. Its
        /// starting value of true makes the first LateUpdate skip the check.
        /// </summary>
        private bool popupEnabledTrigger = true;

        public enum RewardState
        {
            Hidden,
            Unearned,
            Earned,
            Collected
        }

        /// <summary>
        /// Drives the icon and glow in Initialize, the collect label in OnRewardPress, and the
        /// early return in OnPopupPress.
        /// </summary>
        public RewardState rewardState { get; set; }

        public void LateUpdate()
        {
            if (rewardDisplayPopup.activeInHierarchy && !popupEnabledTrigger)
            {
                // Any release of the left mouse button, or the end of the first touch, closes the
                // popup, wherever on screen it happens.
                if (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
                {
                    // Cleared together with the popup so ChallengesUI's flag stays in step with
                    // what is shown.
                    ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = false;
                    rewardDisplayPopup.SetActive(false);
                }
            }
            popupEnabledTrigger = false;
        }

        /// <summary>
        /// Only dividerIcon depends on showDivider. Every other visual depends on the reward and
        /// its state.
        /// </summary>
        public void Initialize(bool showDivider, OneTimeChallengeRewardRule oneTimeReward, int popupOffset, RewardState rewardState)
        {
            this.oneTimeReward = oneTimeReward;
            this.rewardState = rewardState;

            dividerIcon.SetActive(showDivider);
            // A Hidden state or a null reward hides the reward container and glow, and the popup
            // is never opened.
            if (rewardState == RewardState.Hidden || oneTimeReward == null)
            {
                dividerOneTimeContainer.SetActive(false);
                glow.SetActive(false);
            }
            else
            {
                dividerOneTimeContainer.SetActive(true);

                RectTransform popupRect = rewardDisplayPopup.GetComponent<RectTransform>();
                // The popup moves 24 units per offset step and keeps its y position. For example,
                // popupOffset 2 gives x = 48.
                popupRect.anchoredPosition = new Vector2(24 * popupOffset, popupRect.anchoredPosition.y);

                // Resets the tint, because the non-universal card branch tints this icon and a
                // reused divider could keep an old color.
                dividerRewardIcon.color = Color.white;
                if (rewardState == RewardState.Collected)
                {
                    // A Collected reward shows a check icon whatever the reward kind is.
                    dividerRewardIcon.sprite = SpriteManager.instance.checkIcon;
                    glow.SetActive(false);
                }
                else
                {
                    // Only one card is shown: the foreach stops after the first key that the
                    // CardAward enumeration yields.
                    if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
                    {
                        int cardId = 0;
                        foreach (var pair in oneTimeReward.CardAward)
                        {
                            cardId = pair.Key;
                            break;
                        }
                        MetaCardRule card = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
                        // Universal cards get a rarity-specific sprite. A rarity outside the five
                        // cases leaves the previous sprite in place.
                        if (card.CardType == CardType.Universal)
                        {
                            dividerRewardIcon.color = Color.white;
                            switch (card.Rarity)
                            {
                                case Rarity.Common:
                                    dividerRewardIcon.sprite = SpriteManager.instance.universalCommon;
                                    break;
                                case Rarity.Uncommon:
                                    dividerRewardIcon.sprite = SpriteManager.instance.universalUncommon;
                                    break;
                                case Rarity.Rare:
                                    dividerRewardIcon.sprite = SpriteManager.instance.universalRare;
                                    break;
                                case Rarity.Titan:
                                    dividerRewardIcon.sprite = SpriteManager.instance.universalTitan;
                                    break;
                                case Rarity.Heroic:
                                    dividerRewardIcon.sprite = SpriteManager.instance.universalHeroic;
                                    break;
                            }
                        }
                        else
                        {
                            dividerRewardIcon.sprite = SpriteManager.instance.cardIcon;
                            // All other cards share one generic icon, tinted by using the rarity's
                            // integer value as an index into cardRarityColor.
                            dividerRewardIcon.color = SpriteManager.instance.cardRarityColor[(int)card.Rarity];
                        }
                    }
                    else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
                    {
                        dividerRewardIcon.sprite = SpriteManager.instance.chestIcon;
                    }
                    else if (oneTimeReward.GemAward > 0)
                    {
                        dividerRewardIcon.sprite = SpriteManager.instance.gemIcon;
                    }
                    else if (oneTimeReward.GoldAward > 0)
                    {
                        dividerRewardIcon.sprite = SpriteManager.instance.goldIcon;
                    }
                    else if (oneTimeReward.DustAward > 0)
                    {
                        dividerRewardIcon.sprite = SpriteManager.instance.dustIcon;
                    }

                    // An Earned reward glows, plays the earn effect, and opens its popup straight
                    // away, without waiting for a press.
                    if (rewardState == RewardState.Earned)
                    {
                        glow.SetActive(true);
                        earnRewardEffect.Play();
                        OnRewardPress();
                    }
                    else
                    {
                        glow.SetActive(false);
                    }
                }
            }

            if (DisableRendering)
            {
                dividerOneTimeContainer.GetComponent<Canvas>().enabled = false;
            }
        }

        /// <summary>
        /// Both art holders are hidden first, and each branch re-enables only the one it uses. The
        /// branch order matches the one in Initialize.
        /// </summary>
        public void OnRewardPress()
        {
            rewardChestPopup.gameObject.SetActive(false);
            rewardDisplayIcon.gameObject.SetActive(false);
            if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
            {
                int cardId = 0;
                foreach (var pair in oneTimeReward.CardAward)
                {
                    cardId = pair.Key;
                    break;
                }
                MetaCardRule card = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
                if (card.CardType == CardType.Universal)
                {
                    switch (card.Rarity)
                    {
                        case Rarity.Common:
                            rewardDisplayIcon.sprite = SpriteManager.instance.universalCommon;
                            break;
                        case Rarity.Uncommon:
                            rewardDisplayIcon.sprite = SpriteManager.instance.universalUncommon;
                            break;
                        case Rarity.Rare:
                            rewardDisplayIcon.sprite = SpriteManager.instance.universalRare;
                            break;
                        case Rarity.Titan:
                            rewardDisplayIcon.sprite = SpriteManager.instance.universalTitan;
                            break;
                        case Rarity.Heroic:
                            rewardDisplayIcon.sprite = SpriteManager.instance.universalHeroic;
                            break;
                    }
                    // Universal cards use the "_NameRarity" localization key, so card 12 looks up
                    // "12_NameRarity".
                    nameLabel.text = ScriptLocalization.Get($"{cardId}_NameRarity");
                }
                else
                {
                    // Other cards take their art from cardSprites, indexed directly by card id.
                    rewardDisplayIcon.sprite = SpriteManager.instance.cardSprites[cardId];
                    nameLabel.text = ScriptLocalization.Get($"{cardId}_Name");
                }
                rewardDisplayIcon.gameObject.SetActive(true);

                // The amount comes from the same first card's entry and is formatted with N0
                // grouping, so 1500 becomes "x1,500" in cultures that use a comma.
                rewardAmountLabel.text = $"x{oneTimeReward.CardAward[cardId].ToString("N0")}";
                rewardArtContainer.SetActive(true);
            }
            else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
            {
                // ReplaceChestUI's return value replaces the field, so later presses work with the
                // returned ChestUI. Only the first chest entry's id is shown. Its parent is
                // activated, not the chest object itself.
                rewardChestPopup = SpriteManager.instance.ReplaceChestUI(oneTimeReward.ChestAwards[0].ChestId, 0, rewardChestPopup);
                rewardChestPopup.transform.parent.gameObject.SetActive(true);

                rewardArtContainer.SetActive(false);

                // The count shows only when there is more than one chest entry. Three entries show
                // "x3", and a single entry shows nothing.
                chestAmountLabel.text = (oneTimeReward.ChestAwards.Count > 1) ? $"x{oneTimeReward.ChestAwards.Count}" : string.Empty;
                nameLabel.text = ScriptLocalization.Get($"{GameMaster.instance.MetaRuleset.GetChestById(oneTimeReward.ChestAwards[0].ChestId).ChestName}_Name");
            }
            else if (oneTimeReward.GemAward > 0)
            {
                rewardDisplayIcon.sprite = SpriteManager.instance.gemCardSprite;
                rewardAmountLabel.text = $"x{oneTimeReward.GemAward.ToString("N0")}";
                rewardDisplayIcon.gameObject.SetActive(true);
                rewardArtContainer.SetActive(true);
                nameLabel.text = ScriptLocalization.Get($"Gems");
            }
            else if (oneTimeReward.GoldAward > 0)
            {
                rewardDisplayIcon.sprite = SpriteManager.instance.goldCardSprite;
                rewardAmountLabel.text = $"x{oneTimeReward.GoldAward.ToString("N0")}";
                rewardDisplayIcon.gameObject.SetActive(true);
                rewardArtContainer.SetActive(true);
                nameLabel.text = ScriptLocalization.Get($"Gold");
            }
            else if (oneTimeReward.DustAward > 0)
            {
                rewardDisplayIcon.sprite = SpriteManager.instance.dustCardSprite;
                rewardAmountLabel.text = $"x{oneTimeReward.DustAward.ToString("N0")}";
                rewardDisplayIcon.gameObject.SetActive(true);
                rewardArtContainer.SetActive(true);
                nameLabel.text = ScriptLocalization.Get($"Dust");
            }

            // The collect prompt is shown only while the reward is Earned and not yet collected.
            collectLabel.gameObject.SetActive(rewardState == RewardState.Earned);
            rewardDisplayPopup.SetActive(true);
            rewardDisplayRect.localScale = Vector3.one * 0.5f;
            // The popup starts at half size and grows to full size over 0.3 seconds, with a slight
            // overshoot from the OutBack ease.
            rewardDisplayRect.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);

            ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = true;

            // Set last so that this frame's LateUpdate skips the close check that the opening
            // click would otherwise trigger.
            popupEnabledTrigger = true;
        }

        public void OnPopupPress()
        {
            // Earned rewards get no preview, and neither does a divider without a reward. Gem,
            // gold and dust rewards fall through both branches and do nothing.
            if (rewardState == RewardState.Earned || oneTimeReward == null)
            {
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
            {
                int cardId = 0;
                foreach (var pair in oneTimeReward.CardAward)
                {
                    cardId = pair.Key;
                    break;
                }
                // The info panel gets a level-0 card built from the first awarded card id.
                PublicCard displayCard = new PublicCard();
                displayCard.CardId = cardId;
                displayCard.Level = 0;
                pmc.mainMenu.infoPanel.InitializeCardUI(displayCard, false);
            }
            else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
            {
                string chestName = ScriptLocalization.Get($"{GameMaster.instance.MetaRuleset.GetChestById(oneTimeReward.ChestAwards[0].ChestId).ChestName}_Name");
                // The player's tier is capped at 8, so a player at tier 11 previews the chest at
                // tier 8.
                int playerTier = Mathf.Min(pmc.player.PlayerProgress.Tier, 8);
                // UsePlayerTier picks the capped player tier. Otherwise the tier configured on the
                // first chest entry is used.
                int chestTier = (oneTimeReward.ChestAwards[0].UsePlayerTier) ? playerTier : oneTimeReward.ChestAwards[0].ChestTier;
                pmc.mainMenu.unlockChestPopup.Show(pmc, chestName, oneTimeReward.ChestAwards[0].ChestId, chestTier, int.MaxValue, false, false, null, null, null);
            }
        }
    }
}
