using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Opens a chest in front of the player and reveals what it gave. A draft chest then offers
	/// its cards three at a time, one pick a round, and sends the picks to the server.
	/// </summary>
	public class ChestPopupUI : MonoBehaviour
	{
		public GameObject popupRoot;
		public TextMeshProUGUI chestNameText;
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemText;
		public TextMeshProUGUI cardCountText;
		/// <summary>
		/// Shown while the server opens a chest that the popup already shows.
		/// </summary>
		public GameObject openingIndicator;
		public GameObject craftedCardEffect;
		public GameObject draftPanel;
		/// <summary>
		/// The three cards of a draft round.
		/// </summary>
		public DraftChoiceUI[] draftChoices;

		/// <summary>
		/// Set by the crafting screen so the next reward shows the crafted card's effect.
		/// </summary>
		public bool showCraftedCardEffect;

		public ChestReward reward;
		public ChestRarity rarity;
		public Player newPlayer;

		int openingChestId;
		int cardCount;
		// One list of round picks for each pending draft of newPlayer, in order.
		List<List<int>> draftPicks;

		void Awake()
		{
			popupRoot.SetActive(false);
			draftPanel.SetActive(false);
		}

		public void Initialize(ChestReward chestReward, ChestRarity chestRarity, Player player, PlayerModelCoordinator pmc)
		{
			reward = chestReward;
			rarity = chestRarity;
			newPlayer = player;
			chestNameText.text = ChestName((int)chestRarity);
			goldText.text = chestReward.Gold.ToString();
			gemText.text = chestReward.Gems.ToString();
			cardCount = 0;
			if (chestReward.Cards != null)
			{
				foreach (var card in chestReward.Cards)
				{
					cardCount += card.Quantity;
				}
			}
			cardCountText.text = cardCount.ToString();
			openingIndicator.SetActive(false);
			craftedCardEffect.SetActive(showCraftedCardEffect);
			showCraftedCardEffect = false;
			popupRoot.SetActive(true);
			StartDraft();
		}

		/// <summary>
		/// Opens the popup on the chest before the server has answered; ReceiveChestReward fills it.
		/// </summary>
		public void Initialize(int chestId)
		{
			openingChestId = chestId;
			reward = null;
			newPlayer = null;
			draftPicks = null;
			chestNameText.text = ChestName(chestId);
			goldText.text = string.Empty;
			gemText.text = string.Empty;
			cardCountText.text = string.Empty;
			draftPanel.SetActive(false);
			openingIndicator.SetActive(true);
			popupRoot.SetActive(true);
		}

		public void ReceiveChestReward(ChestReward chestReward, Player player)
		{
			Initialize(chestReward, (ChestRarity)openingChestId, player, GameMaster.instance.pmc);
		}

		public void CloseUI()
		{
			popupRoot.SetActive(false);
			ShowNextReward();
		}

		#region REWARD QUEUE

		// Rewards given outside a chest opening, each shown when the one before is closed, and the
		// offer they came from.
		readonly Queue<Action> queuedRewards = new Queue<Action>();
		SpecialOfferUI rewardSource;

		/// <summary>
		/// Shows the rewards of an offer or a craft: the cards together first, then each chest.
		/// The offer they came from animates its reward until the last one is closed.
		/// </summary>
		public void QueueRewards(List<CardRewardObject> cards, List<ChestOpenPayload> chests, Player player, SpecialOfferUI source)
		{
			var pmc = GameMaster.instance.pmc;
			rewardSource = source;
			if (cards != null && cards.Count > 0)
			{
				queuedRewards.Enqueue(() => Initialize(new ChestReward() { Cards = cards }, ChestRarity.None, player, pmc));
			}
			foreach (var chest in chests ?? new List<ChestOpenPayload>())
			{
				queuedRewards.Enqueue(() => Initialize(chest.Reward, chest.Rarity, player, pmc));
			}
			if (!popupRoot.activeSelf)
			{
				ShowNextReward();
			}
		}

		void ShowNextReward()
		{
			if (queuedRewards.Count > 0)
			{
				queuedRewards.Dequeue()();
			}
			else if (rewardSource != null)
			{
				rewardSource.carousel.specialOfferRewardAnimating = false;
				rewardSource = null;
			}
		}

		#endregion

		static string ChestName(int chestId)
		{
			var chest = GameMaster.instance.MetaRuleset.GetChestById(chestId);
			return I2.Loc.ScriptLocalization.Get((chest != null ? chest.ChestName : ((ChestRarity)chestId).ToString()) + "_Name");
		}

		#region DRAFT

		// A draft chest leaves its cards with the player as pending drafts, three cards a round.
		void StartDraft()
		{
			draftPicks = null;
			if (newPlayer == null || newPlayer.PendingDraftRewards == null || newPlayer.PendingDraftRewards.Count == 0)
			{
				draftPanel.SetActive(false);
				return;
			}
			draftPicks = new List<List<int>>() { new List<int>() };
			ShowDraftRound();
		}

		void ShowDraftRound()
		{
			var draft = newPlayer.PendingDraftRewards[draftPicks.Count - 1];
			int first = draftPicks[draftPicks.Count - 1].Count * 3;
			for (int i = 0; i < draftChoices.Length; i++)
			{
				bool shown = first + i < draft.Cards.Count;
				draftChoices[i].gameObject.SetActive(shown);
				if (shown)
				{
					draftChoices[i].Initialize(this, i, draft.Cards[first + i], newPlayer);
					draftChoices[i].ShowProgress(newPlayer);
				}
			}
			draftPanel.SetActive(true);
		}

		/// <summary>
		/// The player picked the card at index of this round; after the last round of the last
		/// pending draft the picks go to the server.
		/// </summary>
		public void OnCardDraftChoiceClick(int index)
		{
			if (draftPicks == null)
			{
				return;
			}
			var picks = draftPicks[draftPicks.Count - 1];
			var draft = newPlayer.PendingDraftRewards[draftPicks.Count - 1];
			var picked = draft.Cards[picks.Count * 3 + index];
			picks.Add(index);
			cardCount += picked.Quantity;
			cardCountText.text = cardCount.ToString();
			if (picks.Count * 3 < draft.Cards.Count)
			{
				ShowDraftRound();
				return;
			}
			if (draftPicks.Count < newPlayer.PendingDraftRewards.Count)
			{
				draftPicks.Add(new List<int>());
				ShowDraftRound();
				return;
			}
			draftPanel.SetActive(false);
			new ApplyDraftChoices().Send(draftPicks);
			draftPicks = null;
		}

		#endregion
	}
}
