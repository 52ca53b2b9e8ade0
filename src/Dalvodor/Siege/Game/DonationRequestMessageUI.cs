using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A clan member's request for cards in the clan chat: the card asked for, how many of the
    /// allowed copies are in, and the donate button (DonateButtonUI) that gives one copy a press.
    /// </summary>
    public class DonationRequestMessageUI : MonoBehaviour
    {
        // Off while a donation is on its way, so a held button gives no faster than the server
        // answers.
        public static bool DonationButtonsActive = true;

        public string id;
        public TextMeshProUGUI cardNameLabel;
        public TextMeshProUGUI donatedLabel;
        public GameObject donateButton;

        private ClanMessage request;

        public void Initialize(ClanMessage message)
        {
            request = message;
            id = message.id;
            Refresh();
        }

        public void DonatePress()
        {
            if (!DonationButtonsActive || !CanDonate())
            {
                return;
            }
            DonationButtonsActive = false;
            new DonateCardWebRequest().Send(id, payload => {
                DonationButtonsActive = true;
                if (payload == null || payload.ProcessedActions == null)
                {
                    return;
                }
                foreach (ProcessedAction action in payload.ProcessedActions)
                {
                    if (action.donationRequestID == id)
                    {
                        request.TotalDonated++;
                        GameMaster.instance.pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("DonationReward"), action.donationGoldReward));
                    }
                }
                Refresh();
            });
        }

        void Refresh()
        {
            cardNameLabel.text = ScriptLocalization.Get(((CardId)request.CardRequest).ToString() + "_Name");
            donatedLabel.text = string.Format("{0}/{1}", request.TotalDonated, request.TotalAllowed);
            donateButton.SetActive(CanDonate());
        }

        /// <summary>
        /// A request still open, someone else's, for a card the player holds a copy of, and
        /// within the gold the player may earn from donations today.
        /// </summary>
        bool CanDonate()
        {
            Player player = GameMaster.instance.pmc.player;
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            Card card = player.GetCardById(request.CardRequest, false);
            return request.TotalDonated < request.TotalAllowed && request.InitiatingPlayer != player.PublicProfileID &&
                card != null && card.Quantity > 0 && player.CanDonateCard(rules, rules.GetCardRule(request.CardRequest).Rarity);
        }
    }
}
