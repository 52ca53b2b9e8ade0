/*
 * Drives one selectable card in a chest draft. Initialize sets the art and a quantity or "New
 * Card" label, stores the reward, its slot index and the owning popup, then hides the details.
 * ShowProgress reveals the localized name and rarity and, when the player owns the card, its level
 * and upgrade progress. OnPress reports the slot index back to the popup and hides the details
 * again. ShowProgress reads the reward stored by Initialize, so Initialize must run first.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

public class DraftChoiceUI : MonoBehaviour
{
    
    public  RectTransform       rect;
    public  Image               cardBack;
    public  Image               cardFace;
    public  Image               cardBorder;
    public  Image   titanBorder;
    public TMPro.TextMeshProUGUI quantity;
    public TMPro.TextMeshProUGUI cardName;
    public TMPro.TextMeshProUGUI cardRarity;
    public TMPro.TextMeshProUGUI levelText;
    public TMPro.TextMeshProUGUI levelProgressText;
    public GameObject progressionDisplay;
    public Slider progresSlider;
    public Image levelUpArrow;
    public Image sliderFill;
    public Image fillBG;
 


    public    Button            button;

    private ChestPopupUI     chestUI;
    private CardRewardObject _card;

    /// <summary>
    /// Slot position handed back to the popup on press so it knows which choice was picked.
    /// </summary>
    private int index;

    public void Initialize(ChestPopupUI chestPopupUI, int index, CardRewardObject card, Player player)
    {
        chestUI = chestPopupUI;
        this.index = index;
        SpriteManager.instance.SetCardArt(card.CardId, cardFace, cardBorder, titanBorder);
        if (card.NewCard)
        {
            quantity.text = I2.Loc.ScriptLocalization.Get("New Card");
        }
        else
        {
            // A quantity of 3, for example, shows "x3".
            quantity.text = "x" +  card.Quantity;
        }
        this._card = card;
        HideProgress();
    }

    public void ShowProgress(Dalvodor.Siege.SharedDataDefinitions.Player player)
    {
        cardName.gameObject.SetActive(true);
        cardRarity.gameObject.SetActive(true);
        cardName.text = I2.Loc.ScriptLocalization.Get(Names.CardNames[_card.CardId] + "_Name");
        // The rarity's integer value selects both the localization key, such as "Rarity_2", and
        // the color at that index in cardRarityColor.
        cardRarity.text = I2.Loc.ScriptLocalization.Get("Rarity_" + (int)_card.Rarity);
        cardRarity.color = SpriteManager.instance.cardRarityColor[(int)_card.Rarity];
        Dalvodor.Siege.SharedDataDefinitions.MetaRuleset ruleset =  GameMaster.instance.MetaRuleset;

        Dalvodor.Siege.SharedDataDefinitions.Card card = null;

        // A null player or a card the player does not own both leave card null, which hides the
        // progression display below.
        if (player != null)
        {
            card = player.GetCardById(_card.CardId, false);
        }

        if (card != null)
        {

            // levelText and progressionDisplay are optional and null-checked; the slider and
            // images inside the display are used unchecked once it exists.
            if(levelText != null)
            {
                levelText.text = string.Format( I2.Loc.ScriptLocalization.Get("LevelDisplay"),card.DisplayLevel());
            }

            if (progressionDisplay != null)
            {
                
                progressionDisplay.SetActive(true);

                progresSlider.value = card.ProgressBarValue(ruleset);
                levelProgressText.text = card.ProgressBarDisplayText(ruleset);

                // Both branches set the bar color, arrow and background, so no styling from an
                // earlier call is left behind.
                if (card.CanUpgrade(ruleset))
                {
                    sliderFill.color = SpriteManager.instance.XPBarUpgrade;
                    levelUpArrow.sprite = SpriteManager.instance.upgradeUpgradeArrow;
                    fillBG.sprite = SpriteManager.instance.upgradeUpgradeBG;

                }
                else
                {
                    sliderFill.color = SpriteManager.instance.XPBarNormal;
                    levelUpArrow.sprite = SpriteManager.instance.normalUpgradeArrow;
                    fillBG.sprite =SpriteManager.instance.normalUpgradeBG;

                }
            }
            




        }
        else
        {

            if (progressionDisplay != null)
            {
                progressionDisplay.SetActive(false);
            }

        }
        
    }

    /// <summary>
    /// Only the name, rarity and progression are hidden; the art and quantity stay visible.
    /// </summary>
    public void HideProgress()
    {

        cardName.gameObject.SetActive(false);
        cardRarity.gameObject.SetActive(false);
        
        if (progressionDisplay != null)
        {
            progressionDisplay.SetActive(false);
        }


    }

    public void OnPress()
    {
        chestUI.OnCardDraftChoiceClick(index);
        HideProgress();
    }
}
