/*
 * Shows the daily login reward popup, with today's reward in the left column, the next day's
 * reward in the right column, a countdown to the next midnight and the season's leaderboard
 * standings. TimerRefresh waits for player data, shows today's login entry, ticks the countdown
 * once a second, then after midnight polls the inbox for the new day's entry, shows it and starts
 * itself again. DisplayDailyLoginBonusMessage fills both columns, resizes the layout from the
 * sizes captured in Awake, plays the open tween and sends three leaderboard requests. Each of the
 * three callbacks sets its own flag, and whichever arrives last shows the leaderboard callout.
 * Collecting removes the inbox entry; its completion turns the popup into a daily shop deal view
 * or hides it.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Every resize works from start sizes captured in Awake, so Awake must run before the first
    /// DisplayDailyLoginBonusMessage call, and a repeated display never builds on the sizes of the
    /// one before.
    /// </summary>
    public class DailyRewardUI : MonoBehaviour {
        public PopupHandler disabler;
        public Image backgroundFade;
        public SeasonStatusUI seasonStatusUI;
        public GameObject collectButton;
        public GameObject shopButton;
        public GameObject okayButton;
        public GameObject closeButton;
        public GameObject seasonEndsContainer;
        public RectTransform leftContainer;
        public RectTransform rightContainer;
        public RectTransform background;
        public RectTransform foregroundRewards;
        public RectTransform leaderboardCalloutRect;
        public RectTransform leaderboardBackground;
        public RectTransform topPlayerContainer, globalRankingContainer, friendRankingContainer, clanRankingContainer;
        public TextMeshProUGUI title;
        public TextMeshProUGUI countdownLabel;
        public TextMeshProUGUI leftHeaderText;
        public UI_InfiniteScroll lbCalloutScroll;
        public RankingProgressUI topPlayer, topClan;
        public RankingProgressUI globalRanking, friendRanking, clanRanking;
        public GameObject multiRewardContainer;
        public GameObject nextMultiRewardContainer;
        public GameObject multiRewardGold;
        public GameObject nextMultiRewardGold;
        public GameObject multiRewardRune;
        public GameObject nextMultiRewardRune;
        public GameObject multiRewardGems;
        public GameObject nextMultiRewardGems;
        public GameObject multiRewardUniversal;
        public GameObject nextMultiRewardUniversal;
        public GameObject multiRewardChest;
        public GameObject nextMultiRewardChest;
        public GameObject multiRewardCard;
        public GameObject nextMultiRewardCard;
        public ShopCardUI singleRewardUI;
        public ShopCardUI nextSingleRewardUI;
        public Image multiRewardUniversalIcon;
        public Image nextMultiRewardUniversalIcon;
        public Image multiRewardCardIcon;
        public Image nextMultiRewardCardIcon;
        public ChestUI multiRewardChestUI;
        public ChestUI nextMultiRewardChestUI;
        public TextMeshProUGUI multiGoldAmt;
        public TextMeshProUGUI nextMultiGoldAmt;
        public TextMeshProUGUI multiRuneAmt;
        public TextMeshProUGUI nextMultiRuneAmt;
        public TextMeshProUGUI multiGemsAmt;
        public TextMeshProUGUI nextMultiGemsAmt;
        public TextMeshProUGUI multiUniversalAmt;
        public TextMeshProUGUI nextMultiUniversalAmt;
        public TextMeshProUGUI multiChestAmt;
        public TextMeshProUGUI nextMultiChestAmt;
        public TextMeshProUGUI multiCardAmt;
        public TextMeshProUGUI nextMultiCardAmt;

        /// <summary>
        /// Each sequence is kept so it can be killed before a new one is built, which stops two
        /// runs of the same animation from driving the same transforms at once.
        /// </summary>
        private Sequence openSequence, showShopDealSequence, showLeaderboardSequence;
        /// <summary>
        /// The inbox entry now on screen. TimerRefresh compares its id so the same entry is not
        /// redisplayed, and OnCollectPress sends its id for removal, so it must be set before
        /// Collect can be pressed.
        /// </summary>
        private PlayerInboxEntry message;
        /// <summary>
        /// Captured once in Awake. The background height is always set as this start size minus an
        /// offset, so offsets do not pile up across displays.
        /// </summary>
        private Vector2 bgStartSizeDelta;
        /// <summary>
        /// Full sizes of the two single reward cards. Currency cards are cut down from these, and
        /// other cards are set back to them.
        /// </summary>
        private Vector2 leftSingleStartSizeDelta, rightSingleStartSizeDelta;
        /// <summary>
        /// Start sizes of the two multi reward lists. Each column's shrink is measured against
        /// these.
        /// </summary>
        private Vector2 leftMultiStartSizeDelta, rightMultiStartSizeDelta;
        // The columns' start flexible (x) and preferred (y) heights.
        private Vector2 leftStartLayout, rightStartLayout;

        /// <summary>
        /// Length of the scale and motion tweens. The open fade uses the longer
        /// FADE_TWEEN_DURATION, so the popup's scale settles before the fade ends.
        /// </summary>
        private const float MOTION_TWEEN_DURATION = 0.25f;
        private const float FADE_TWEEN_DURATION = 0.5f;
        /// <summary>
        /// Used twice: as the alpha the background fade reaches and as the scale the popup grows
        /// from on open.
        /// </summary>
        public const float FADE_TWEEN_AMT = 0.85f;
        /// <summary>
        /// Height taken from the background, and added to the foreground rewards, when the view
        /// switches to the shop deal.
        /// </summary>
        public const float SUBTITLE_OFFSET = 44.0f;
        /// <summary>
        /// Height the right column keeps back when it is the one that shrank more.
        /// </summary>
        public const float FOOTER_OFFSET = 12.0f;
        /// <summary>
        /// Height removed from a single reward card that shows gems, gold or runes.
        /// </summary>
        public const float SMALL_SPRITE_OFFSET = 100.0f;
        /// <summary>
        /// Leaderboard background height when the season-ends container is visible;
        /// LEADERBOARD_BG_SHORT_HEIGHT is used when it is not.
        /// </summary>
        public const float LEADERBOARD_BG_DEFAULT_HEIGHT = 360.0f;
        public const float LEADERBOARD_BG_SHORT_HEIGHT = 286.0f;
        public const Ease FADE_TWEEN_EASE = Ease.InOutQuint;
        public const Ease MOTION_TWEEN_EASE = Ease.OutCubic;
        
        /// <summary>
        /// Height of one row in a multi reward list. A list is sized as 8 + 82 × rows, so three
        /// rewards give 8 + 246 = 254.
        /// </summary>
        private float multiEntryHeight = 82f;
        /// <summary>
        /// Chest ids for the chest info buttons. Each is set only when that day's chest exists, so
        /// an older value can remain from an earlier display.
        /// </summary>
        private int todayChestId, tomorrowChestId;
        /// <summary>
        /// Top player and top clan ids from the leaderboard replies. They stay null until the
        /// matching reply arrives with data.
        /// </summary>
        private string firstPlaceId, firstPlaceClanId;

        /// <summary>
        /// The three flags are reset on each display, and the callout shows only once all three
        /// replies have come back, whatever their order.
        /// </summary>
        private bool globalLBReceived = false;
        private bool friendLBReceived = false;
        private bool clanLBReceived = false;
        /// <summary>
        /// Set from PlayerPrefs on each display and passed to every ranking Init.
        /// </summary>
        private bool seasonChanged;

        /// <summary>
        /// Records the starting sizes and the left and right LayoutElement heights that
        /// DisplayDailyLoginBonusMessage measures against and restores.
        /// </summary>
        private void Awake() {
            bgStartSizeDelta = background.sizeDelta;
            leftSingleStartSizeDelta = singleRewardUI.GetComponent<RectTransform>().sizeDelta;
            rightSingleStartSizeDelta = nextSingleRewardUI.GetComponent<RectTransform>().sizeDelta;
            leftMultiStartSizeDelta = multiRewardContainer.GetComponent<RectTransform>().sizeDelta;
            rightMultiStartSizeDelta = nextMultiRewardContainer.GetComponent<RectTransform>().sizeDelta;
            // Packs flexibleHeight into x and preferredHeight into y, so both columns can be reset
            // to their start layout on every display.
            leftStartLayout = new Vector2(leftContainer.GetComponent<LayoutElement>().flexibleHeight, leftContainer.GetComponent<LayoutElement>().preferredHeight);
            rightStartLayout = new Vector2(rightContainer.GetComponent<LayoutElement>().flexibleHeight, rightContainer.GetComponent<LayoutElement>().preferredHeight);
        }

        /// <summary>
        /// A fresh countdown starts on each enable, and OnDisable stops it, together with any copy
        /// it restarted.
        /// </summary>
        void OnEnable() {
            StartCoroutine(TimerRefresh());
        }

        void OnDisable() {
            StopAllCoroutines();
        }

        /// <summary>
        /// Counts down to midnight and, on rollover, shows the new day's reward. The reward message
        /// id is kept so the poll after midnight can tell the new entry from the old one.
        /// </summary>
        IEnumerator TimerRefresh() {
            bool isNewDay = false;
            string rewardMessageId = string.Empty;
            // Player data may not be loaded when the popup is enabled, so the coroutine waits a
            // frame at a time until the player exists.
            while (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) {
                yield return null;
            }
            var now = GameMaster.instance.ClientTimeUTC();
            // Target is midnight after now's date. At 23:59:30 the countdown starts at 30 seconds.
            var tomorrow = now.Date.AddDays(1);
            var currentLoginMessage = GameMaster.instance.pmc.player.Inbox.GetLoginEntryToday(now);
            if (currentLoginMessage != null) {
                rewardMessageId = currentLoginMessage.id;
                // The logged-in player arrives with today's reward still to collect: it is shown,
                // unless it already is.
                if (message == null || message.id != rewardMessageId) {
                    DisplayDailyLoginBonusMessage(currentLoginMessage);
                }
            }
            while (!isNewDay) {
                if (GameMaster.instance != null && GameMaster.instance.pmc != null) {
                    now = GameMaster.instance.ClientTimeUTC();
                    var delta = tomorrow - now;
                    // A delta of exactly zero still shows a zero countdown; only a negative delta
                    // ends the loop. WaitForSecondsRealtime keeps the ticks going even when the
                    // game's timescale is changed.
                    if (delta.TotalSeconds >= 0) {
                        countdownLabel.text = UIStringUtils.TimeStringForSeconds(delta, true, true);
                    } else {
                        isNewDay = true;
                    }
                }
                yield return new WaitForSecondsRealtime(1f);
            }
            // now is read once after rollover, and each poll below asks for the entry of that same
            // day.
            now = GameMaster.instance.ClientTimeUTC();
            var newLoginMessage = GameMaster.instance.pmc.player.Inbox.GetLoginEntryToday(now);
            // The new day's entry may reach the inbox after midnight, so this polls once a second
            // until an entry exists whose id differs from the one seen at the start.
            while (newLoginMessage == null || newLoginMessage.id == rewardMessageId) {
                yield return new WaitForSecondsRealtime(1f);
                newLoginMessage = GameMaster.instance.pmc.player.Inbox.GetLoginEntryToday(now);
            }
            DisplayDailyLoginBonusMessage(newLoginMessage);
            // The restarted copy computes a new midnight. Its first check finds message already
            // holds this entry, so the reward is not displayed twice.
            StartCoroutine(TimerRefresh());
        }

        /// <summary>
        /// Builds both reward columns, fits the layout, plays the open tween and asks for the
        /// leaderboard data. Calling it again redoes all of this for the new entry.
        /// </summary>
        public void DisplayDailyLoginBonusMessage(PlayerInboxEntry message) {
            this.message = message;
            var metaRules = GameMaster.instance.MetaRuleset;
            int numRewards = 0;
            float bgSizeOffset = 0f;

            // One DailyDeal is reused for every award found. Each award overwrites DealType and
            // Quantity, so when exactly one award is present it describes that award, ready for
            // the single card.
            var reward = new DailyDeal() {Locked = false, Purchased = false, Price = 0, DisplayUnlockLevel = 0, SKU = string.Empty};

            singleRewardUI.cardUI.SetPMC(GameMaster.instance.pmc);
            nextSingleRewardUI.cardUI.SetPMC(GameMaster.instance.pmc);
            
            collectButton.SetActive(true);
            shopButton.SetActive(false);
            rightContainer.gameObject.SetActive(true);
            closeButton.SetActive(false);
            okayButton.SetActive(false);
            
            // DayAward counts from zero, so an entry with DayAward 0 shows as day 1.
            title.text = String.Format(ScriptLocalization.Get("LoginRewardHeading"), message.DayAward + 1);
            leftHeaderText.text = ScriptLocalization.Get("LoginRewardToday");
            
            if (message.GemAward > 0) {
                reward.Quantity = message.GemAward;
                reward.DealType = DailyDealType.Gems;
                // "N0" shows the amount with group separators and no decimals, for example x1,500
                // in a culture that groups with commas.
                multiGemsAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                multiRewardGems.SetActive(true);
                numRewards++;
            } else {
                multiRewardGems.SetActive(false);
            }

            if (message.GoldAward > 0) {
                reward.Quantity = message.GoldAward;
                reward.DealType = DailyDealType.Gold;
                multiGoldAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                multiRewardGold.SetActive(true);
                numRewards++;
            } else {
                multiRewardGold.SetActive(false);
            }


            if (message.RuneAward > 0) {
                reward.Quantity = message.RuneAward;
                reward.DealType = DailyDealType.Runes;
                multiRuneAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                multiRewardRune.SetActive(true);
                numRewards++;
            } else {
                multiRewardRune.SetActive(false);
            }
            
            // Only the first card award is shown. Its quantity comes from the matching slot of
            // CardAwardQuantites, so both arrays have to line up index by index.
            if (message.CardAwards.Length > 0) {
                var cardRule = metaRules.GetCardRule(message.CardAwards[0]);
                if (cardRule != null) {
                    reward.Quantity = message.CardAwardQuantites[0];
                    reward.CardId = message.CardAwards[0];
                    if (cardRule.CardType == CardType.Universal) {
                        reward.DealType = DailyDealType.UniversalCard;
                        multiUniversalAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                        // Universal cards show no card art; their icon is tinted with the rarity
                        // colour, which is looked up by the Rarity value as an index.
                        multiRewardUniversalIcon.color = SpriteManager.instance.cardRarityColor[(int) cardRule.Rarity];
                        multiRewardCard.SetActive(false);
                        multiRewardUniversal.SetActive(true);
                    } else {
                        reward.DealType = DailyDealType.SpecificCard;
                        multiCardAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                        multiRewardCardIcon.sprite = SpriteManager.instance.cardSprites[cardRule.CardId];
                        multiRewardCard.SetActive(true);
                        multiRewardUniversal.SetActive(false);
                    }
                    numRewards++;
                } else {
                    multiRewardCard.SetActive(false);
                    multiRewardUniversal.SetActive(false);
                }
            } else {
                multiRewardCard.SetActive(false);
                multiRewardUniversal.SetActive(false);
            }
            
            // Quantity is the count of chest ids in the array, while the id, the tier and the
            // chest UI come from the first id only.
            if (message.ChestAwards.Length > 0) {
                var chestRule = metaRules.GetChestById(message.ChestAwards[0]);
                if (chestRule != null) {
                    reward.DealType = DailyDealType.Chest;
                    reward.Quantity = message.ChestAwards.Length;
                    reward.ChestId = message.ChestAwards[0];
                    todayChestId = message.ChestAwards[0];
                    // The tier is used only for a chest named "Prestige" when at least one tier is
                    // present; any other chest is drawn with tier 0.
                    var prestigePrize = chestRule.ChestName == "Prestige" &&
                                        message.ChestAwardTiers != null && message.ChestAwardTiers.Length > 0;
                    if (prestigePrize) {
                        reward.ChestPrestigeTier = message.ChestAwardTiers[0];
                    }
                    // ReplaceChestUI returns the chest UI to use, and it is stored back so the
                    // next display replaces the current one.
                    multiRewardChestUI = SpriteManager.instance.ReplaceChestUI(chestRule.ChestId, prestigePrize ? message.ChestAwardTiers[0] : 0, multiRewardChestUI);
                    multiChestAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                    multiRewardChest.SetActive(true);
                    numRewards++;
                } else {
                    multiRewardChest.SetActive(false);
                }
            } else {
                multiRewardChest.SetActive(false);
            }
            
            // Zero awards hide both the single card and the list, one award uses the single card,
            // and two or more use the list.
            multiRewardContainer.SetActive(numRewards > 1);
            singleRewardUI.gameObject.SetActive(numRewards == 1);
            if (numRewards == 1) {
                singleRewardUI.Setup(reward);
                // A currency card drops SMALL_SPRITE_OFFSET from its start height, so a 300 high
                // card becomes 200. Card and chest rewards keep the full size.
                if (reward.DealType == DailyDealType.Gems || reward.DealType == DailyDealType.Gold || reward.DealType == DailyDealType.Runes) {
                    singleRewardUI.GetComponent<RectTransform>().sizeDelta = leftSingleStartSizeDelta - SMALL_SPRITE_OFFSET * Vector2.up;
                } else {
                    singleRewardUI.GetComponent<RectTransform>().sizeDelta = leftSingleStartSizeDelta;
                }
            } else {
                // Only the height changes: two rewards give 8 + 164 = 172, and the width stays as
                // it was.
                multiRewardContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(multiRewardContainer.GetComponent<RectTransform>().sizeDelta.x, 8 + multiEntryHeight * numRewards);
            }

            //do it again for the next day's rewards
            numRewards = 0;
            reward = new DailyDeal() {Locked = false, Purchased = false, Price = 0, DisplayUnlockLevel = 0, SKU = string.Empty};
            
            // Today's DayAward is used as the list index of today, so tomorrow is the next index.
            // With seven day rewards and DayAward 6, Min(6, 7) keeps index 6, so the last day's
            // reward is shown again.
            var tomorrow = Mathf.Min(metaRules.ConsecutiveLoginDayRewards.Count - 1, message.DayAward + 1);//cap it at the last day
            LoginDayReward nextDayReward = metaRules.ConsecutiveLoginDayRewards[tomorrow];
            if (nextDayReward.GemAward > 0) {
                reward.Quantity = nextDayReward.GemAward;
                reward.DealType = DailyDealType.Gems;
                nextMultiGemsAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                nextMultiRewardGems.SetActive(true);
                numRewards++;
            } else {
                nextMultiRewardGems.SetActive(false);
            }

            if (nextDayReward.GoldAward > 0) {
                reward.Quantity = nextDayReward.GoldAward;
                reward.DealType = DailyDealType.Gold;
                nextMultiGoldAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                nextMultiRewardGold.SetActive(true);
                numRewards++;
            } else {
                nextMultiRewardGold.SetActive(false);
            }
            
            if (nextDayReward.RuneAward > 0) {
                reward.Quantity = nextDayReward.RuneAward;
                reward.DealType = DailyDealType.Runes;
                nextMultiRuneAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                nextMultiRewardRune.SetActive(true);
                numRewards++;
            } else {
                nextMultiRewardRune.SetActive(false);
            }
            
            // A CardAward of zero means the next day has no card.
            if (nextDayReward.CardAward > 0) {
                var cardRule = metaRules.GetCardRule(nextDayReward.CardAward);
                if (cardRule != null) {
                    reward.Quantity = nextDayReward.CardQuantity;
                    reward.CardId = nextDayReward.CardAward;
                    if (cardRule.CardType == CardType.Universal) {
                        reward.DealType = DailyDealType.UniversalCard;
                        nextMultiUniversalAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                        nextMultiRewardUniversalIcon.color = SpriteManager.instance.cardRarityColor[(int) cardRule.Rarity];
                        nextMultiRewardCard.SetActive(false);
                        nextMultiRewardUniversal.SetActive(true);
                    } else {
                        reward.DealType = DailyDealType.SpecificCard;
                        nextMultiCardAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                        nextMultiRewardCardIcon.sprite = SpriteManager.instance.cardSprites[cardRule.CardId];
                        nextMultiRewardCard.SetActive(true);
                        nextMultiRewardUniversal.SetActive(false);
                    }
                    numRewards++;
                } else {
                    nextMultiRewardCard.SetActive(false);
                    nextMultiRewardUniversal.SetActive(false);
                }
            } else {
                nextMultiRewardCard.SetActive(false);
                nextMultiRewardUniversal.SetActive(false);
            }
            
            if (nextDayReward.ChestAward > 0) {
                var chestRule = metaRules.GetChestById(nextDayReward.ChestAward);
                if (chestRule != null) {
                    reward.DealType = DailyDealType.Chest;
                    // The next day's chest is always shown as a single chest.
                    reward.Quantity = 1;
                    reward.ChestId = nextDayReward.ChestAward;
                    tomorrowChestId = nextDayReward.ChestAward;
                    var prestigePrize = chestRule.ChestName == "Prestige" &&
                                        message.ChestAwardTiers != null && message.ChestAwardTiers.Length > 0;
                    if (prestigePrize) {
                        reward.ChestPrestigeTier = message.ChestAwardTiers[0];
                    }
                    nextMultiRewardChestUI = SpriteManager.instance.ReplaceChestUI(chestRule.ChestId, 
                        prestigePrize ? message.ChestAwardTiers[0] : 0, nextMultiRewardChestUI);
                    nextMultiChestAmt.text = String.Format("x{0}", reward.Quantity.ToString("N0"));
                    nextMultiRewardChest.SetActive(true);
                    numRewards++;
                } else {
                    nextMultiRewardChest.SetActive(false);
                }
            } else {
                nextMultiRewardChest.SetActive(false);
            }
            
            nextMultiRewardContainer.SetActive(numRewards > 1);
            nextSingleRewardUI.gameObject.SetActive(numRewards == 1);
            if (numRewards == 1) {
                nextSingleRewardUI.Setup(reward);
                
                nextSingleRewardUI.Setup(reward);
                if (reward.DealType == DailyDealType.Gems || reward.DealType == DailyDealType.Gold || reward.DealType == DailyDealType.Runes) {
                    nextSingleRewardUI.GetComponent<RectTransform>().sizeDelta = rightSingleStartSizeDelta - Vector2.up* SMALL_SPRITE_OFFSET;
                } else {
                    nextSingleRewardUI.GetComponent<RectTransform>().sizeDelta = rightSingleStartSizeDelta;
                }
            } else {
                nextMultiRewardContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(nextMultiRewardContainer.GetComponent<RectTransform>().sizeDelta.x,  8 + multiEntryHeight * numRewards);
            }

            // Shrink of each column, as its start height minus the height now shown. A two-reward
            // list from a 336 start gives 336 − 172 = 164, a currency single card gives 100, and
            // any other single card gives 0.
            var leftSizeDeltaY = multiRewardContainer.activeSelf ? leftMultiStartSizeDelta.y - multiRewardContainer.GetComponent<RectTransform>().sizeDelta.y : leftSingleStartSizeDelta.y -  singleRewardUI.GetComponent<RectTransform>().sizeDelta.y;
            var rightSizeDeltaY = nextMultiRewardContainer.activeSelf ? rightMultiStartSizeDelta.y - nextMultiRewardContainer.GetComponent<RectTransform>().sizeDelta.y : rightSingleStartSizeDelta.y - nextSingleRewardUI.GetComponent<RectTransform>().sizeDelta.y;
            // The background can lose only the smaller shrink, so neither column is cut off.
            var minSizeDeltaY = Mathf.Min(rightSizeDeltaY, leftSizeDeltaY);
            // The column that shrank more stops flexing and drops its preferred height by its own
            // shrink, so the two columns are not stretched to the same height. The right side
            // keeps back FOOTER_OFFSET. Both start from their start heights on every display.
            leftContainer.GetComponent<LayoutElement>().flexibleHeight = leftStartLayout.x;
            leftContainer.GetComponent<LayoutElement>().preferredHeight = leftStartLayout.y;
            rightContainer.GetComponent<LayoutElement>().flexibleHeight = rightStartLayout.x;
            rightContainer.GetComponent<LayoutElement>().preferredHeight = rightStartLayout.y;
            if (leftSizeDeltaY < rightSizeDeltaY) {
                rightContainer.GetComponent<LayoutElement>().flexibleHeight = 0f;
                rightContainer.GetComponent<LayoutElement>().preferredHeight -= rightSizeDeltaY - FOOTER_OFFSET;
            }else if(leftSizeDeltaY > rightSizeDeltaY) {
                leftContainer.GetComponent<LayoutElement>().flexibleHeight = 0f;
                leftContainer.GetComponent<LayoutElement>().preferredHeight -= leftSizeDeltaY;
            }
            // Example: with a left shrink of 164 and a right shrink of 100, the left column stops
            // flexing and loses 164 of preferred height, and the background loses 100. When both
            // shrinks are equal, both columns keep flexing.
            bgSizeOffset = minSizeDeltaY;
            background.sizeDelta = bgStartSizeDelta - Vector2.up * bgSizeOffset;

            //Leaderboard
            lbCalloutScroll.gameObject.SetActive(false);
            // All ranking containers start hidden on each display, and the leaderboard callbacks
            // show the ones that have data.
            globalRankingContainer.gameObject.SetActive(false);
            friendRankingContainer.gameObject.SetActive(false);
            clanRankingContainer.gameObject.SetActive(false);
            topPlayerContainer.gameObject.SetActive(false);
            topClan.gameObject.SetActive(false);
            seasonStatusUI.Initialize();
            // The leaderboard background is 360 high when the season-ends container is active
            // after Initialize, and 286 when it is not.
            if (seasonEndsContainer.activeSelf) {
                leaderboardBackground.sizeDelta = new Vector2(leaderboardBackground.sizeDelta.x, LEADERBOARD_BG_DEFAULT_HEIGHT);
            } else {
                leaderboardBackground.sizeDelta = new Vector2(leaderboardBackground.sizeDelta.x, LEADERBOARD_BG_SHORT_HEIGHT);
            }

            // The popup is shown before its open tween starts, so the tween runs on visible
            // objects.
            disabler.Show();
            // A display at midnight can arrive while the last open tween is still running, so that
            // tween is killed first.
            if (openSequence != null) {
                openSequence.Kill();
                openSequence = null;
            }
            
            openSequence = DOTween.Sequence();
            // Alpha is reset to 0 so the fade always runs from clear to 0.85, and not from where a
            // previous display left it.
            var tempColor = backgroundFade.color;
            tempColor.a = 0f;
            backgroundFade.color = tempColor;
            
            Tweener fadeTween = backgroundFade.DOFade(FADE_TWEEN_AMT, FADE_TWEEN_DURATION).SetEase(FADE_TWEEN_EASE);
            openSequence.Append(fadeTween);
            
            // The popup grows from 0.85 to full scale in 0.25 s. It runs joined with the 0.5 s
            // fade, so both start together.
            background.localScale = Vector3.one * FADE_TWEEN_AMT;
            Tweener scaleTween = background.DOScale(1f, MOTION_TWEEN_DURATION).SetEase(MOTION_TWEEN_EASE);
            openSequence.Join(scaleTween);
            
            openSequence.Play();
            
            // With no saved season the current id is the default, so a first run counts as no
            // change. The new id is saved only after seasonChanged is computed, so this display
            // still sees the old value.
            var lastSeason = PlayerPrefs.GetInt("LastLoginSeason", metaRules.SeasonRule.SeasonId);
            seasonChanged = lastSeason != metaRules.SeasonRule.SeasonId;
            
            // Flags are cleared before any request is sent, so a callout cannot start from the
            // flags of the previous display.
            globalLBReceived = friendLBReceived = clanLBReceived = false;
            new LeaderboadWebRequest().Send(LeaderboardView.Player, LeaderboardFilter.Global, 
                GameMaster.instance.pmc.player, GlobalLeaderboardReceived);
            new LeaderboadWebRequest().Send(LeaderboardView.Friends, LeaderboardFilter.Global, 
                GameMaster.instance.pmc.player, FriendLeaderboardReceived);
            new LeaderboadWebRequest().Send(LeaderboardView.Clans, LeaderboardFilter.Global, 
                GameMaster.instance.pmc.player, ClanLeaderboardReceived);
            PlayerPrefs.SetInt("LastLoginSeason", metaRules.SeasonRule.SeasonId);
        }

        /// <summary>
        /// Handles the global player board. The first row is the top player, and the player's own
        /// rank is the zero-based row where their profile id appears.
        /// </summary>
        public void GlobalLeaderboardReceived(JArray lbDataToDisplay, LeaderboardView lbview) {
            globalLBReceived = true;
            if (lbDataToDisplay != null && lbDataToDisplay.Count > 0) {
                var player = GameMaster.instance.pmc.player;
                var topScoreData = lbDataToDisplay[0];
                firstPlaceId = (string) topScoreData["PublicProfileID"];
                // VictoryPoints comes back as a string and is parsed with int.Parse, so a value
                // that is not an integer throws here.
                topPlayer.Init((string) topScoreData["DisplayName"], 0, 
                    int.Parse((string) topScoreData["VictoryPoints"]), "PreviousTopRanking", seasonChanged, lbDataToDisplay);
                topPlayerContainer.gameObject.SetActive(true);
                //iterate over the lbDataToDisplay
                for (int i = 0; i < lbDataToDisplay.Count; i++) {
                    var scoreData = lbDataToDisplay[i];
                    var id = (string) scoreData["PublicProfileID"];
                    // If the player's id is not among the rows returned, globalRanking is not set
                    // up for this display.
                    if (id == GameMaster.instance.pmc.player.PublicProfileID) {
                        globalRanking.Init(player.DisplayName, i, 
                            int.Parse((string)scoreData["VictoryPoints"]), 
                            "PreviousGlobalRank", seasonChanged, lbDataToDisplay);
                        break;
                    }
                }
            }

            // Whichever of the three callbacks runs last sees all three flags set and shows the
            // callout. A callback with no data still sets its flag.
            if (globalLBReceived && friendLBReceived && clanLBReceived) {
                ShowLeaderboardCallout();
            }
        }

        /// <summary>
        /// Handles the friends board. It has no top entry; it only finds the player's own row.
        /// </summary>
        public void FriendLeaderboardReceived(JArray lbDataToDisplay, LeaderboardView lbview) {
            friendLBReceived = true;
            if (lbDataToDisplay != null && lbDataToDisplay.Count > 0) {
                var player = GameMaster.instance.pmc.player;
                // A friends board needs more than one row before it is searched, so a player who
                // is alone on it gets no friend ranking.
                if (lbDataToDisplay != null && lbDataToDisplay.Count > 1) {
                    for (int i = 0; i < lbDataToDisplay.Count; i++) {
                        var scoreData = lbDataToDisplay[i];
                        var id = (string) scoreData["PublicProfileID"];
                        if (id == GameMaster.instance.pmc.player.PublicProfileID) {
                            friendRanking.Init(player.DisplayName, i,
                                int.Parse((string)scoreData["VictoryPoints"]), 
                                "PreviousFriendRank", seasonChanged, lbDataToDisplay);
                            break;
                        }
                    }
                }
            }
            
            if (globalLBReceived && friendLBReceived && clanLBReceived) {
                ShowLeaderboardCallout();
            }
        }

        /// <summary>
        /// Handles the clan board. It reads the keys "id", "Name" and "Score" in place of the
        /// player board's keys, and the player's row is found by ClanID.
        /// </summary>
        public void ClanLeaderboardReceived(JArray lbDataToDisplay, LeaderboardView lbview) {
            clanLBReceived = true;
            if (lbDataToDisplay != null && lbDataToDisplay.Count > 0) {
                var player = GameMaster.instance.pmc.player;
                //add top ranking
                var topScoreData = lbDataToDisplay[0];
                firstPlaceClanId = (string) topScoreData["id"];
                // Score is parsed with int.Parse, with the same failure on a non-integer value as
                // VictoryPoints.
                topClan.Init((string) topScoreData["Name"], 0, int.Parse((string) topScoreData["Score"]),
                    "PreviousTopClan", seasonChanged, lbDataToDisplay);
                topClan.gameObject.SetActive(true);
                //iterate over the lbDataToDisplay
                for (int i = 0; i < lbDataToDisplay.Count; i++) {
                    var scoreData = lbDataToDisplay[i];
                    var id = (string) scoreData["id"];
                    if (id == GameMaster.instance.pmc.player.ClanID) {
                        clanRanking.Init(player.ClanName, i, 
                            int.Parse((string)scoreData["Score"]),
                            "PreviousClanRank", seasonChanged, lbDataToDisplay);
                        break;
                    }
                }
            }
            if (globalLBReceived && friendLBReceived && clanLBReceived) {
                ShowLeaderboardCallout();
            }
        }

        /// <summary>
        /// The scroll is made active before Init. Then, for 0.4 s, the callout grows from 0.9 ×
        /// 0.75 to full size while it fades in from 0, and the season slider tween runs only after
        /// both have finished.
        /// </summary>
        private void ShowLeaderboardCallout() {
            lbCalloutScroll.gameObject.SetActive(true);
            lbCalloutScroll.Init();
            
            if (showLeaderboardSequence != null) {
                showLeaderboardSequence.Kill();
                showLeaderboardSequence = null;
            }
            
            showLeaderboardSequence = DOTween.Sequence();

            leaderboardCalloutRect.localScale = new Vector3(0.9f, 0.75f, 1f);
            Tweener scaleTween = leaderboardCalloutRect.DOScale(Vector3.one, 0.4f).SetEase(MOTION_TWEEN_EASE);
            showLeaderboardSequence.Append(scaleTween);

            var canvasGroup = leaderboardCalloutRect.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            var fadeTween = canvasGroup.DOFade(1f, 0.4f);
            showLeaderboardSequence.Join(fadeTween);
            
            var sliderTween = seasonStatusUI.DoSliderTween();
            showLeaderboardSequence.Append(sliderTween);
            
            showLeaderboardSequence.Play();
        }

        /// <summary>
        /// The close button appears at once, so the popup can be closed while the removal request
        /// is still in progress.
        /// </summary>
        public void OnCollectPress() {
            closeButton.SetActive(true);
            new RemoveInboxMessageRequest().Send(message.id, OnRewardCollectComplete);
        }

        /// <summary>
        /// Runs after the inbox entry is removed. If at least one daily deal exists, the popup
        /// turns into a view of the first deal; if none exist, it hides.
        /// </summary>
        public void OnRewardCollectComplete() {
            if (GameMaster.instance.pmc.player.StoreContents.DailyDeals != null && GameMaster.instance.pmc.player.StoreContents.DailyDeals.Length > 0) {
                if (showShopDealSequence != null) {
                    showShopDealSequence.Kill();
                    showShopDealSequence = null;
                }
                
                showShopDealSequence = DOTween.Sequence();

                // The left content is swapped in this OnComplete, while the column is at scale 0.
                // That way the change from reward to deal is never seen half done.
                Tweener leftCardHide = leftContainer.DOScale(0, MOTION_TWEEN_DURATION)
                        .SetEase(MOTION_TWEEN_EASE)
                        .OnComplete(() => {
                            multiRewardContainer.gameObject.SetActive(false);
                            singleRewardUI.gameObject.SetActive(true);
                            collectButton.SetActive(false);
                            shopButton.SetActive(true);
                            leftHeaderText.text = ScriptLocalization.Get("DailyDealAvailable");
                            // The full single-card size is restored, since a currency reward may
                            // have shortened the card.
                            singleRewardUI.GetComponent<RectTransform>().sizeDelta = leftSingleStartSizeDelta;
                            singleRewardUI.Setup(GameMaster.instance.pmc.player.StoreContents.DailyDeals[0]);
                            // The left column flexes again, after the resize in
                            // DisplayDailyLoginBonusMessage may have set it to 0.
                            leftContainer.GetComponent<LayoutElement>().flexibleHeight = 1f;
                        });
                
                Tweener rightCardHide = rightContainer.DOScale(0, MOTION_TWEEN_DURATION)
                        .SetEase(MOTION_TWEEN_EASE)
                        .OnComplete(() => {
                            rightContainer.gameObject.SetActive(false);
                            nextSingleRewardUI.gameObject.SetActive(false);
                            nextMultiRewardContainer.gameObject.SetActive(false);
                        });
                
                // The background goes from its shrunk size to the start size minus
                // SUBTITLE_OFFSET. Meanwhile the foreground rewards grow by the same 44 and move
                // up 22, both relative to where they are.
                Tweener bgEnlarge = background.DOSizeDelta(bgStartSizeDelta - Vector2.up * SUBTITLE_OFFSET, MOTION_TWEEN_DURATION).SetEase(MOTION_TWEEN_EASE);
                Tweener bgContract = leftContainer.DOScale(1, MOTION_TWEEN_DURATION).SetEase(MOTION_TWEEN_EASE);
                Tweener bgSpriteEnlarge = 
                    foregroundRewards.DOSizeDelta(new Vector2(0f, SUBTITLE_OFFSET), MOTION_TWEEN_DURATION)
                        .SetEase(MOTION_TWEEN_EASE)
                        .SetRelative(true);
                Tweener bgSpriteDrop = 
                    foregroundRewards.DOAnchorPosY(22f, MOTION_TWEEN_DURATION)
                        .SetEase(MOTION_TWEEN_EASE).SetRelative(true);
                
                // Every tween joined here starts at once; bgContract is appended, so the left
                // column grows back to full scale only after the group ends.
                showShopDealSequence.Join(bgSpriteDrop); 
                showShopDealSequence.Join(bgSpriteEnlarge);
                
                showShopDealSequence.Join(leftCardHide);
                showShopDealSequence.Join(rightCardHide);
                showShopDealSequence.Join(bgEnlarge);
                showShopDealSequence.Append(bgContract);
                
                showShopDealSequence.Play();
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Hides the popup, opens the shop page, then sets the flag that scrolls the shop to its
        /// deals.
        /// </summary>
        public void GoToShop() {
            Hide();
            GameMaster.instance.pmc.mainMenu.ScrollToShopPage(false);
            GameMaster.instance.pmc.mainMenu.scrollToDeals = true;
        }
        
        /// <summary>
        /// Hides only once the shop deal view is up, that is after a successful collect with deals
        /// available.
        /// </summary>
        public void HideIfShopButtonActive() {
            if (shopButton.activeSelf) {
                Hide();
            }
        }

        public void Hide() {
            disabler.Hide();
        }

        public void OnTodayChestInfoPress() {
            var pmc = GameMaster.instance.pmc;
            // While the right column is visible the reward view is up, so the chest is today's
            // reward. After the switch to the shop deal view, it is the first daily deal's chest.
            var chestId = rightContainer.gameObject.activeInHierarchy ? todayChestId : GameMaster.instance.pmc.player.StoreContents.DailyDeals[0].ChestId;
            var chestRule = GameMaster.instance.MetaRuleset.GetChestById(chestId);
            // The chest name is turned into its localisation key by adding "_Name". The popup is
            // passed int.MaxValue together with the player's tier.
            pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get(chestRule.ChestName + "_Name"), chestId,
                pmc.player.PlayerProgress.Tier, int.MaxValue);
        }

        public void OnTomorrowChestInfoPress() {
            var pmc = GameMaster.instance.pmc;
            // Uses the chest id saved by the last display that had a chest for the next day.
            var chestRule = GameMaster.instance.MetaRuleset.GetChestById(tomorrowChestId);
            pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get(chestRule.ChestName + "_Name"), tomorrowChestId,
                pmc.player.PlayerProgress.Tier, int.MaxValue);
        }

        public void OnTopLeaderPress() {
            // firstPlaceId stays null until the global reply arrives with data.
            new PublicProfileWebRequest().Send(firstPlaceId, GameMaster.instance.pmc.mainMenu.playerProfileUI.Show);
        }
        
        public void OnTopClanPress() {
            // Asks the server for the top clan's info and opens the clan screen when the reply
            // comes back.
            new ClanInfoWebRequest().Send(firstPlaceClanId, (ClanInfoPayload claninfo) => {
                GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(claninfo);
            }, 0);
        }
        
        public void OnMyRankingPress() {
            var pmc = GameMaster.instance.pmc;
            // The player's own profile is built from local player data, with no request.
            var playerProfile = pmc.player.GetPlayerProfile(GameMaster.instance.MetaRuleset);
            pmc.mainMenu.playerProfileUI.Show(playerProfile);
        }
        
        public void OnMyClanPress() {
            var pmc = GameMaster.instance.pmc;
            // Uses the player's own ClanID and opens the clan screen once the reply arrives.
            new ClanInfoWebRequest().Send(pmc.player.ClanID, (ClanInfoPayload claninfo) => {
                GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(claninfo);
            }, 0);
        }

        //need to move the leaderboard callout scroll every couple seconds
        public void Update() {
            // Advances the callout when it holds more than one item, is not already moving and has
            // rested for 5 s. Unscaled time keeps it moving even when the game's timescale is
            // changed.
            if (gameObject.activeInHierarchy && lbCalloutScroll != null && lbCalloutScroll._itemCount > 1 && 
                !lbCalloutScroll.isMoving && Time.unscaledTime > lbCalloutScroll.lastMove + 5f) {
                lbCalloutScroll.ScrollToNextPage(1);
            }
        }
    }
}
