/*
 * Renders one shop deal as a card: Setup stores the deal and calls RefreshUI, which first hides
 * every optional element through DisableUIs and re-enables the button. It then turns on only the
 * parts the deal's type needs (chest, dust, gold, gems or a card) and finally the price or
 * purchased state. CanAfford compares the player's gold or gems with the price to color the cost
 * text. Because every refresh starts from the hidden state, RefreshUI can be called again on the
 * same object when the deal or the player's currency changes.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ShopCardUI : MonoBehaviour
    {
        public Button button;

        public DeckBuildingCardUI cardUI;


        public TextMeshProUGUI goldCostText;
        public TextMeshProUGUI skuCostText;

        public TextMeshProUGUI cardQuantityText;
        public TextMeshProUGUI dealName;
        public TextMeshProUGUI rarityText;
        public TextMeshProUGUI mysteryCardRarityText;
        public TextMeshProUGUI chestTier;
        public TextMeshProUGUI purchasedText;

        public GameObject cardContainer;
        public GameObject freeText;
        public GameObject goldDiscount;
        public GameObject chestDisplay;
        public GameObject costSection;
        public GameObject xpSection;
        public GameObject draftChestBadge;
        public Image bgImage;

        public Image objectImage;
        public Image objectBG;

        public Image mysteryCardBG;

        public ChestUI chestUI;

        /// <summary>
        /// Set only by Setup; RefreshUI and CanAfford read it without a null check, so Setup must
        /// run before either.
        /// </summary>
        private DailyDeal deal;

        /// <summary>
        /// Taken from this GameObject in Awake and used by EnableButton and DisableButton; the
        /// public button field is not involved.
        /// </summary>
        private Button myButton;

        private void Awake()
        {
            myButton = GetComponent<Button>();
        }

        public void Setup(DailyDeal theDeal)
        {
            deal = theDeal;
            RefreshUI();
        }

        public void DisableButton()
        {
            myButton.interactable = false;
        }

        public void EnableButton()
        {
            myButton.interactable = true;
        }

        /// <summary>
        /// Runs EnableButton before the purchase check so that a card reused for an unpurchased
        /// deal becomes clickable again; the purchased branch below disables it.
        /// </summary>
        public void RefreshUI()
        {
            Debug.Log(deal.ToString());
            DisableUIs();
            EnableButton();
            bgImage.color = GameMaster.instance.pmc.mainMenu.Shop.normalDealColor;

            switch (deal.DealType)
            {
                case DailyDealType.Chest:
                    #region Chest

                    // A ChestId of 0 skips this block, so the chest elements stay hidden and
                    // dealName and cardQuantityText keep whatever they held before.
                    if (deal.ChestId != 0)
                    {
                        chestDisplay.SetActive(true);
                        // The returned ChestUI is stored back into the field so later refreshes
                        // pass the current instance.
                        chestUI = SpriteManager.instance.ReplaceChestUI(deal.ChestId, deal.ChestPrestigeTier, chestUI);
                        var chest = GameMaster.instance.MetaRuleset.GetChestById(deal.ChestId);
                        dealName.text = I2.Loc.ScriptLocalization.Get(chest.ChestName + "_Name");
                        // The tier shown comes from the player's DisplayTier, not from
                        // deal.ChestPrestigeTier.
                        chestTier.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), GameMaster.instance.pmc.player.DisplayTier());
                        draftChestBadge.SetActive(chest.Drafts > 0);

                        cardQuantityText.text = string.Empty;
                    }
                    break;
                #endregion
                case DailyDealType.Dust:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.dustIcon;
                    // N0 adds group separators and no decimals; in an en-US culture a Quantity of
                    // 1500 shows as "x1,500".
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    dealName.text = I2.Loc.ScriptLocalization.Get("BowlOfDust");
                    break;
                case DailyDealType.Gold:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.goldPackageSprites[0];
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    dealName.text = I2.Loc.ScriptLocalization.Get("GoldStoreItem1_Name");
                    break;
                case DailyDealType.Gems:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.gemPackageSprites[1];
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    dealName.text = I2.Loc.ScriptLocalization.Get("Package2_Name");
                    break;
                default:
                    // This branch handles RandomCard, MysteryCard and any other type not listed
                    // above; only RandomCard shows the XP section here, and the purchased branch
                    // hides it again.
                    xpSection.SetActive(deal.DealType == DailyDealType.RandomCard);
                    #region Card
                    var cardRule = GameMaster.instance.MetaRuleset.GetCardRule(deal.CardId);
                    if (cardRule != null)
                    {
                        // An unpurchased mystery card shows only its rarity. After purchase it
                        // falls to the else branch and the actual card is revealed.
                        if (deal.DealType == DailyDealType.MysteryCard && !deal.Purchased)
                        {
                            // The rarity's integer value indexes cardRarityColor and builds the
                            // localization key, so a rarity of 2 reads color [2] and key
                            // "Rarity_2".
                            mysteryCardRarityText.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
                            mysteryCardRarityText.text = I2.Loc.ScriptLocalization.Get("Rarity_" + (int)cardRule.Rarity);
                            mysteryCardBG.gameObject.SetActive(true);
                            mysteryCardBG.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
                            dealName.text = I2.Loc.ScriptLocalization.Get("MysteryDeal");
                            // Cleared first so a heroic material from an earlier refresh does not
                            // stay on a non-heroic mystery card.
                            mysteryCardBG.material = null;
                            if (cardRule.Rarity == Rarity.Heroic)
                            {
                                mysteryCardBG.material = SpriteManager.instance.heroicTitanBorderMaterial;

                            }
                        }
                        else
                        {
                            rarityText.gameObject.SetActive(true);
                            rarityText.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
                            rarityText.text = I2.Loc.ScriptLocalization.Get("Rarity_" + (int)cardRule.Rarity);
                            cardContainer.SetActive(true);
                            cardUI.RefreshUI(deal.CardId, true);
                            cardUI.levelUpArrow.gameObject.SetActive(true);
                            // Universal cards show the player's count of universal cards of this
                            // rarity in place of level progress, with the arrow hidden and the
                            // slider at zero.
                            if (cardRule.CardType == CardType.Universal)
                            {
                                int universalCardCount = GameMaster.instance.pmc.player.GetUniversalCardCount(cardRule.Rarity);
                                cardUI.levelProgressText.text = universalCardCount.ToString();
                                cardUI.levelUpArrow.gameObject.SetActive(false);
                                cardUI.progresSlider.value = 0;
                            }

                        }
                        cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    }
                    break;
                    #endregion
            }

            // Resets the background to the normal color so that only the Free case below changes
            // it.
            bgImage.color = GameMaster.instance.pmc.mainMenu.Shop.normalDealColor;

            if (!deal.Purchased)
            {
                switch (deal.PurchaseType)
                {
                    case PurchaseType.Gold:
                        costSection.SetActive(true);
                        // The price is followed by a TextMesh Pro inline sprite tag at 80% size,
                        // so 1200 gold renders as "1,200" and a coin icon.
                        goldCostText.text = deal.Price.ToString("N0") + "<size=80%><sprite=\"Coin\" index=0></size>";
                        goldCostText.color = CanAfford() ? ShopUI.instance.canAffordColor : ShopUI.instance.cantAffordColor;
                        break;
                    case PurchaseType.Gems:
                        costSection.SetActive(true);
                        // Gem prices reuse goldCostText and differ only in the sprite name.
                        goldCostText.text = deal.Price.ToString("N0") + "<size=80%><sprite=\"Gem\" index=0></size>";
                        goldCostText.color = CanAfford() ? ShopUI.instance.canAffordColor : ShopUI.instance.cantAffordColor;
                        break;
                    case PurchaseType.Free:
                        freeText.SetActive(true);
                        bgImage.color = GameMaster.instance.pmc.mainMenu.Shop.freeDealColor;
                        break;
                    // No price text is set for SKU deals; only the SKU label is shown.
                    case PurchaseType.SKU:
                        skuCostText.gameObject.SetActive(true);
                        break;
                }
            }
            else
            {
                DisableButton();
                // Free deals read "Claimed" and paid ones "Purchased" once taken.
                if (deal.PurchaseType == PurchaseType.Free)
                {
                    purchasedText.text = I2.Loc.ScriptLocalization.Get("Claimed");
                }
                else
                {
                    purchasedText.text = I2.Loc.ScriptLocalization.Get("Purchased");
                }
                purchasedText.gameObject.SetActive(true);
                xpSection.SetActive(false);

            }
        }

        /// <summary>
        /// disableCard is never read, so the card container is always hidden. objectImage is not
        /// reset here.
        /// </summary>
        public void DisableUIs(bool disableCard = true)
        {
            cardContainer.SetActive(false);
            xpSection.SetActive(false);
            draftChestBadge.SetActive(false);
            objectBG.gameObject.SetActive(false);
            freeText.SetActive(false);
            skuCostText.gameObject.SetActive(false);
            costSection.SetActive(false);
            goldDiscount.SetActive(false);
            chestDisplay.SetActive(false);
            rarityText.gameObject.SetActive(false);
            mysteryCardBG.gameObject.SetActive(false);
            purchasedText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Gold and gem deals compare with &gt;=, so a player holding exactly the price can afford
        /// it: 500 gold against a price of 500 returns true. Free, SKU and any other purchase type
        /// fall through and return true.
        /// </summary>
        public bool CanAfford()
        {
            Dalvodor.Siege.SharedDataDefinitions.Player player = GameMaster.instance.pmc.player;
            switch (deal.PurchaseType)
            {
                case PurchaseType.Gold:
                    return player.PlayerProgress.Gold >= deal.Price;
                case PurchaseType.Gems:
                    return player.PlayerProgress.Gems >= deal.Price;
            }
            return true;
        }
    }
}
